using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JALMELIO.UI
{
    /// <summary>
    /// Grid of items asked from a data source, each taken from the pool named by its reuse
    /// identifier and laid out in order under the content. A press on an item's button tells the
    /// data source which item was selected. Rebuilt whole on OnDataSetChanged.
    /// </summary>
    public class CollectionView : MonoBehaviour
    {
        public ScrollRect scrollArea;
        public Transform content;
        public List<CollectionViewReusePool> reuseSources = new List<CollectionViewReusePool>();

        private ICollectionViewDataSource dataSource;
        private RectTransform clippingArea;
        private readonly List<BasePoolableObject> items = new List<BasePoolableObject>();
        private readonly Dictionary<BasePoolableObject, int> itemIndices = new Dictionary<BasePoolableObject, int>();
        private readonly HashSet<BasePoolableObject> wiredItems = new HashSet<BasePoolableObject>();

        private Transform Content
        {
            get { return content != null ? content : transform; }
        }

        public void SetDataSource(ICollectionViewDataSource dataSource)
        {
            this.dataSource = dataSource;
        }

        public void AddReuseSource(CollectionViewReusePool reuseSource)
        {
            if (reuseSource != null && !reuseSources.Contains(reuseSource))
            {
                reuseSources.Add(reuseSource);
            }
        }

        /// <summary>
        /// The area outside which items are clipped (the scroll view holding this view).
        /// </summary>
        public void SetClippingAreaTransform(RectTransform area)
        {
            clippingArea = area;
        }

        /// <summary>
        /// An item from the pool of the reuse identifier, placed as the view's item at index.
        /// </summary>
        public GameObject GetItemInstance(int index, string reuseIdentifier)
        {
            CollectionViewReusePool source = reuseSources.Find(pool => pool != null && pool.reuseName == reuseIdentifier);
            if (source == null || source.objectPool == null)
            {
                Debug.LogError(string.Format("{0}: no reuse pool named {1}", name, reuseIdentifier));
                return null;
            }
            GameObject instance = source.objectPool.GetObject();
            if (instance != null)
            {
                instance.transform.SetParent(Content, false);
                instance.transform.SetSiblingIndex(Mathf.Min(index, Content.childCount - 1));
                instance.SetActive(true);
            }
            return instance;
        }

        /// <summary>
        /// Returns every item to its pool and asks the data source for all of them again.
        /// </summary>
        public void OnDataSetChanged()
        {
            Clean();
            if (dataSource == null)
            {
                return;
            }
            int count = dataSource.GetItemCount();
            for (int i = 0; i < count; i++)
            {
                BasePoolableObject item = dataSource.GetItemAt(i);
                if (item == null)
                {
                    continue;
                }
                items.Add(item);
                itemIndices[item] = i;
                WireSelection(item);
            }
        }

        /// <summary>
        /// Tells the data source that the item at index was pressed.
        /// </summary>
        public void SelectItem(int index)
        {
            if (dataSource != null && index >= 0 && index < items.Count)
            {
                dataSource.OnItemSelected(index);
            }
        }

        public void Clean()
        {
            foreach (BasePoolableObject item in items)
            {
                if (item != null)
                {
                    if (item.pool != null)
                    {
                        item.pool.ReturnObject(item);
                    }
                    else
                    {
                        item.gameObject.SetActive(false);
                    }
                }
            }
            items.Clear();
            itemIndices.Clear();
        }

        private void WireSelection(BasePoolableObject item)
        {
            if (wiredItems.Contains(item))
            {
                return;
            }
            Button button = item.GetComponent<Button>();
            if (button == null)
            {
                return;
            }
            wiredItems.Add(item);
            button.onClick.AddListener(() =>
            {
                int index;
                if (itemIndices.TryGetValue(item, out index))
                {
                    SelectItem(index);
                }
            });
        }
    }
}
