/*
 * Builds a sectioned table from a data source in one pass per ReloadData. Every cell currently
 * shown is first deactivated and queued in reusableCells under its reuse identifier. The data
 * source is then asked, section by section, for the header, the rows and the footer. While it
 * builds those cells it can take a queued cell back with GetReusableCell. Cell heights add up to
 * contentHeight, which bounds scrollY. Placement here is by sibling order only.
 */
using System.Collections.Generic;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

namespace JALMELIO.UI
{
    /// <summary>
    /// Table in sections: for each section its header, its rows and its footer, asked from the
    /// data source and laid out in that order under the content. Cells leaving the table on a
    /// reload are kept by reuse identifier for GetReusableCell.
    /// </summary>
    public class SectionedTableView : MonoBehaviour
    {
        public ISectionedTableViewDataSource dataSource;
        public Transform content;

        private readonly List<TableViewCell> cells = new List<TableViewCell>();
        /// <summary>
        /// Queues of stored cells per reuse identifier, oldest first. StoreForReuse fills them and
        /// GetReusableCell empties them.
        /// </summary>
        private readonly Dictionary<string, LinkedList<TableViewCell>> reusableCells = new Dictionary<string, LinkedList<TableViewCell>>();
        /// <summary>
        /// Sum of the heights of the cells added since the last reload, with negative heights
        /// counted as zero.
        /// </summary>
        private float contentHeight;
        private float _scrollY;

        private Transform Content
        {
            get { return content != null ? content : transform; }
        }

        /// <summary>
        /// Scroll position from the top, kept within the content height.
        /// </summary>
        public float scrollY
        {
            get { return _scrollY; }
            set
            {
                // Example: with a contentHeight of 300, setting 350 gives 300 and setting -20
                // gives 0.
                _scrollY = Mathf.Clamp(value, 0f, Mathf.Max(0f, contentHeight));
                ScrollRect scrollRect = GetComponent<ScrollRect>();
                if (scrollRect != null && contentHeight > 0f)
                {
                    // A normalized position of 1 is the top, so a scrollY of 75 out of 300 gives
                    // 0.75. The contentHeight > 0 check avoids dividing by zero on an empty table.
                    scrollRect.verticalNormalizedPosition = 1f - _scrollY / contentHeight;
                }
            }
        }

        public void ReloadData()
        {
            // Cells must be queued before the data source is asked, so that its calls to
            // GetReusableCell during this reload can reuse them.
            foreach (TableViewCell cell in cells)
            {
                StoreForReuse(cell);
            }
            cells.Clear();
            // With no data source the table ends up empty, with a height of 0.
            contentHeight = 0f;
            if (dataSource == null)
            {
                return;
            }

            int sections = dataSource.GetNumberOfSections(this);
            for (int section = 0; section < sections; section++)
            {
                // A null header, row or footer is skipped, and its height is not counted either.
                AddCell(dataSource.GetSectionHeader(this, section), dataSource.GetSectionHeaderHeight(this, section));
                int rows = dataSource.GetNumberOfRowsInSection(this, section);
                for (int row = 0; row < rows; row++)
                {
                    AddCell(dataSource.GetCellForRow(this, section, row), dataSource.GetHeightForRow(this, section, row));
                }
                AddCell(dataSource.GetSectionFooter(this, section), dataSource.GetSectionFooterHeight(this, section));
            }
        }

        public TableViewCell GetReusableCell(string reuseIdentifier)
        {
            LinkedList<TableViewCell> pool;
            // Looping discards destroyed cells left in the queue. A null result, from an unknown
            // identifier or an empty queue, means the caller has to create a new cell.
            while (reusableCells.TryGetValue(reuseIdentifier, out pool) && pool.Count > 0)
            {
                TableViewCell cell = pool.First.Value;
                pool.RemoveFirst();
                if (cell != null)
                {
                    return cell;
                }
            }
            return null;
        }

        private void AddCell(TableViewCell cell, float height)
        {
            if (cell == null)
            {
                return;
            }
            cell.transform.SetParent(Content, false);
            // Moving each cell to the end makes the sibling order follow the call order: header,
            // then rows, then footer, for each section in turn.
            cell.transform.SetAsLastSibling();
            cell.gameObject.SetActive(true);
            cells.Add(cell);
            contentHeight += Mathf.Max(0f, height);
        }

        private void StoreForReuse(TableViewCell cell)
        {
            if (cell == null)
            {
                return;
            }
            cell.StoreForReuse();
            cell.gameObject.SetActive(false);
            LinkedList<TableViewCell> pool;
            // A queue is created the first time an identifier is stored, and all cells with the
            // same identifier share it.
            if (!reusableCells.TryGetValue(cell.reuseIdentifier, out pool))
            {
                pool = new LinkedList<TableViewCell>();
                reusableCells[cell.reuseIdentifier] = pool;
            }
            pool.AddLast(cell);
        }
    }
}
