using Tacticsoft;

namespace JALMELIO.UI
{
    /// <summary>
    /// Feeds a SectionedTableView: sections, each with a header, rows and a footer, their heights
    /// and cells.
    /// </summary>
    public interface ISectionedTableViewDataSource
    {
        int GetNumberOfSections(SectionedTableView tableView);

        int GetNumberOfRowsInSection(SectionedTableView tableView, int section);

        float GetSectionHeaderHeight(SectionedTableView tableView, int section);

        float GetSectionFooterHeight(SectionedTableView tableView, int section);

        float GetHeightForRow(SectionedTableView tableView, int section, int row);

        TableViewCell GetSectionHeader(SectionedTableView tableView, int section);

        TableViewCell GetSectionFooter(SectionedTableView tableView, int section);

        TableViewCell GetCellForRow(SectionedTableView tableView, int section, int row);
    }
}
