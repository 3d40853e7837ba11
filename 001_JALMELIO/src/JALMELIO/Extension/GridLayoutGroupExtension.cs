using UnityEngine;
using UnityEngine.UI;

namespace JALMELIO.Extension
{
    public static class GridLayoutGroupExtension
    {
        /// <summary>
        /// Height the grid needs to show itemCount cells, laid out constraintCount to a row:
        /// the rows' cell heights, the spacing between rows and the top and bottom padding.
        /// At least minRows rows are counted.
        /// </summary>
        public static float GetHeight(this GridLayoutGroup grid, int itemCount, int minRows = 0)
        {
            int columns = Mathf.Max(1, grid.constraintCount);
            int rows = Mathf.Max(minRows, (Mathf.Max(0, itemCount) + columns - 1) / columns);
            float height = grid.padding.vertical;
            if (rows > 0)
            {
                height += rows * grid.cellSize.y + (rows - 1) * grid.spacing.y;
            }
            return height;
        }
    }
}
