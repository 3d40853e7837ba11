/*
 * Store category that sorts the higher categoryType first, then by ascending sortingCategory.
 */
using System;

public class StoreSortingCategory : IComparable<StoreSortingCategory>
{
    public enum CategoryType
    {
        BASIC = 0,
        LIMITED = 100,
    }

    // StoreSortingCategory
    public int sortingCategory;
    public string categoryName;
    public string categoryDescription;
    public int categoryType;
    public string bannerAsset;
    public int titleTopColor;
    public int titleBottomColor;

    public int CompareTo(StoreSortingCategory other)
    {
        if (other == null)
        {
            // A null other sorts after this instance.
            return -1;
        }
        StoreSortingCategory otherUnity = other;

        int ineqType = this.categoryType.CompareTo(otherUnity.categoryType);
        if (ineqType!=0)
        {
            // Negated so that larger types come first; example: LIMITED (100) against BASIC (0)
            // gives 1, returned as -1, so LIMITED sorts first.
            return -ineqType;
        }
        return sortingCategory.CompareTo(otherUnity.sortingCategory);
    }
}
