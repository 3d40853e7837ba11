/// <summary>
/// Loads the next page of a list when its "load more" row is pressed.
/// </summary>
public interface ILoadMoreItemDelegate
{
    void OnLoadMore();
}
