namespace JALMELIO.UI
{
    /// <summary>
    /// Feeds a CollectionView: how many items, the reuse pool of each, the set-up item itself, and
    /// what a press on an item does.
    /// </summary>
    public interface ICollectionViewDataSource
    {
        int GetItemCount();

        string GetReuseIdentifier(int index);

        /// <summary>
        /// The item at index, taken from the view with GetItemInstance and set up.
        /// </summary>
        BasePoolableObject GetItemAt(int index);

        void OnItemSelected(int index);
    }
}
