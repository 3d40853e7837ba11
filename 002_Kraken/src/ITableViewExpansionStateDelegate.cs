/// <summary>
/// Keeps which rows of a table are expanded, so expandable cells survive being reused.
/// </summary>
public interface ITableViewExpansionStateDelegate
{
    bool IsExpanded(int row);

    void SetExpanded(int row, bool expanded);

    Tacticsoft.TableView GetTableView();
}
