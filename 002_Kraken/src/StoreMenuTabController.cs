/*
 * Feeds a sectioned store table with products grouped by sorting category. Callers fill it with
 * ClearData and AddProduct, then call RefreshTableView, which orders the categories, finds each
 * one's earliest promo end time and reloads the table. The data-source methods then read
 * categories, products and promoEndDateTimes by section index. In grid mode each section has a
 * single row that receives the whole product list; otherwise each product is its own row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Tacticsoft;
using JALMELIO.UI;
using JALMELIO.Extension;

public class StoreMenuTabController : TabController, JALMELIO.UI.ISectionedTableViewDataSource
{
    [Header("Store Menu")]
    public StoreMenuController storeMenu;

    // TableView Components
    public SectionedTableView tableView;
    public TMP_Text emptyLabel;

    // Row Prefabs
    public StoreMenuHeaderController headerPrefab;
    public StoreMenuFooterController footerPrefab;
    public StoreMenuRowController rowPrefab;
    public CollectionViewReusePool[] collectionReuseSources;

    // Will use grid view if enabled
    public bool useGrid = false;

    // Cache ScrollRect
    private ScrollRect _scrollRect;

    // This table is already categorized (categories correspond to shops, e.g. dynamic/static) and we split up the table in separate sections.
    // We will want to sort categories based on its SortingCategory and products by their DisplayPriority.
    private List<int> categories = new List<int>();

    // Tracks products per category
    private Dictionary<int, List<AbstractPromoProductDetails>> products = new Dictionary<int, List<AbstractPromoProductDetails>>();

    // Tracks the promo end times per category (null means no promo; non-null is the earliest end date when multiple promos are on a shop
    private Dictionary<int, DateTime?> promoEndDateTimes = new Dictionary<int, DateTime?>();

    /// <summary>
    /// Found on the table view on first use and then cached. While the component is absent, each
    /// access looks it up again.
    /// </summary>
    private ScrollRect ScrollRect
    {
        get
        {
            if (this._scrollRect == null)
            {
                this._scrollRect = this.tableView.GetComponent<ScrollRect>();
            }
            return this._scrollRect;
        }
    }

    #region ISectionedTableViewDataSource implementation

    int ISectionedTableViewDataSource.GetNumberOfSections(SectionedTableView tableView)
    {
        return this.categories.Count;
    }

    int ISectionedTableViewDataSource.GetNumberOfRowsInSection(SectionedTableView tableView, int section)
    {
        if (useGrid)
        {
            // We will just create a collection view containing the products for the section.
            return 1;
        }

        int category = this.categories[section];
        // Every list holds at least one product, because AddProduct creates a list only at the
        // moment it adds to it.
        return this.products[category].Count;
    }

    float ISectionedTableViewDataSource.GetSectionHeaderHeight(SectionedTableView tableView, int section)
    {
        int category = this.categories[section];
        // GetCategoryInfo returns null for an id missing from the StoreStore, and that null is
        // passed on to the prefabs and cells unchanged.
        StoreSortingCategory storeSortingCategory = GetCategoryInfo(category);
        // The category counts as discounted when RefreshTableView found a promo end time for it.
        bool shopDiscountVisible = this.promoEndDateTimes[category] != null;
        return this.headerPrefab.GetPreferredHeight(storeSortingCategory, shopDiscountVisible);
    }

    float ISectionedTableViewDataSource.GetSectionFooterHeight(SectionedTableView tableView, int section)
    {
        int category = this.categories[section];
        StoreSortingCategory storeSortingCategory = GetCategoryInfo(category);
        return this.footerPrefab.GetPreferredHeight(storeSortingCategory);
    }

    float ISectionedTableViewDataSource.GetHeightForRow(SectionedTableView tableView, int section, int row)
    {
        int category = this.categories[section];
        StoreSortingCategory storeSortingCategory = GetCategoryInfo(category);
        if (useGrid)
        {
            return this.rowPrefab.GetPreferredHeight(storeSortingCategory, this.products[category]);
        }
        return this.rowPrefab.GetPreferredHeight(storeSortingCategory, this.products[category][row]);
    }

    TableViewCell ISectionedTableViewDataSource.GetSectionHeader(SectionedTableView tableView, int section)
    {
        // The as-cast gives null both when the pool is empty and when the pooled cell is of
        // another type. In either case a new header is instantiated.
        StoreMenuHeaderController cell = tableView.GetReusableCell(this.headerPrefab.reuseIdentifier) as StoreMenuHeaderController;
        if (cell == null)
        {
            cell = GameObject.Instantiate(this.headerPrefab);
        }

        int category = this.categories[section];
        StoreSortingCategory storeSortingCategory = GetCategoryInfo(category);
        cell.banner.sprite = this.storeMenu.GetCategoryBanner(storeSortingCategory);
        cell.SetStyle((StoreMenuCellController.Style)this.storeMenu.GetCategoryTypeStyle(storeSortingCategory));
        cell.Setup(storeSortingCategory, this.promoEndDateTimes[category]);
        return cell;
    }

    TableViewCell ISectionedTableViewDataSource.GetSectionFooter(SectionedTableView tableView, int section)
    {
        StoreMenuFooterController cell = tableView.GetReusableCell(this.footerPrefab.reuseIdentifier) as StoreMenuFooterController;
        if (cell == null)
        {
            cell = GameObject.Instantiate(this.footerPrefab);
        }

        int category = this.categories[section];
        StoreSortingCategory storeSortingCategory = GetCategoryInfo(category);
        cell.SetStyle((StoreMenuCellController.Style)this.storeMenu.GetCategoryTypeStyle(storeSortingCategory));
        cell.Setup(storeSortingCategory);
        return cell;
    }

    TableViewCell ISectionedTableViewDataSource.GetCellForRow(SectionedTableView tableView, int section, int row)
    {
        StoreMenuRowController cell = tableView.GetReusableCell(this.rowPrefab.reuseIdentifier) as StoreMenuRowController;
        if (cell == null)
        {
            cell = GameObject.Instantiate(this.rowPrefab);
        }

        int category = this.categories[section];
        StoreSortingCategory storeSortingCategory = GetCategoryInfo(category);
        cell.SetStyle(this.storeMenu.GetCategoryTypeStyle(storeSortingCategory));
        if (useGrid)
        {
            // Grid mode passes the whole list along with the scroll rect and reuse pools, because
            // the single row stands for every product in the section.
            cell.Setup(storeSortingCategory, this.products[category], storeMenu, this.ScrollRect, collectionReuseSources);
        }
        else
        {
            cell.Setup(storeSortingCategory, this.products[category][row], storeMenu);
        }

        return cell;
    }

    #endregion

    public void ClearData()
    {
        // promoEndDateTimes is left untouched here; RefreshTableView rebuilds it.
        this.categories.Clear();
        this.products.Clear();
    }

    public void AddProduct(AbstractPromoProductDetails product)
    {
        if (!this.products.ContainsKey(product.sortingCategory))
        {
            // Products are grouped by sortingCategory and kept in the order they were added.
            this.products[product.sortingCategory] = new List<AbstractPromoProductDetails>();
        }
        this.products[product.sortingCategory].Add(product);
    }

    public void RefreshTableView(bool scrollToTop = true)
    {
        this.categories.Clear();
        this.categories.AddRange(this.products.Keys);
        // When only the second id is known, the result is the negation of cat2.CompareTo(null), so
        // both directions agree. Two unknown ids compare equal. List.Sort is not stable, so
        // categories that compare equal have no fixed order.
        this.categories.Sort(delegate (int c1, int c2)
        {
            StoreSortingCategory cat1 = Singleton<StoreStore>.Instance.sortingCategories.GetValueOrNull(c1);
            StoreSortingCategory cat2 = Singleton<StoreStore>.Instance.sortingCategories.GetValueOrNull(c2);
            if (cat1 != null)
                return cat1.CompareTo(cat2); // 1 > 2, smaller index goes first
            else if (cat2 != null)
                return -cat2.CompareTo(cat1); // 1 < 2, bigger index goes last
            else
                return 0; // 1 = 2
        });

        // Get the minimum end date for all products per category
        this.promoEndDateTimes.Clear();
        foreach(int category in this.categories)
        {
            this.promoEndDateTimes[category] = null;
            foreach (AbstractPromoProductDetails product in this.products[category])
            {
                // Each category starts at null. While the running value is null, every product's
                // end time is copied in, even a null one. Once it is non-null, only a strictly
                // earlier time replaces it. End times of none, 5h, 2h, none and 9h from now give
                // 5h and then 2h, and the rest are skipped, so 2h is kept.
                if (this.promoEndDateTimes[category] != null && (product.promoEndDateTime == null || this.promoEndDateTimes[category] == null || product.promoEndDateTime >= this.promoEndDateTimes[category]))       // Smallest date (all promos should have a end date ultimately)
                {
                    continue;
                }
                this.promoEndDateTimes[category] = product.promoEndDateTime;
            }
        }

        this.tableView.dataSource = this;
        this.tableView.ReloadData();
        if (scrollToTop)
        {
            this.tableView.scrollY = 0;
        }
        // The empty label depends only on whether any product was added since the last ClearData.
        this.emptyLabel.gameObject.SetActive(this.products.Count == 0);
    }

    private static StoreSortingCategory GetCategoryInfo(int category)
    {
        return Singleton<StoreStore>.Instance.sortingCategories.GetValueOrNull(category);
    }
}
