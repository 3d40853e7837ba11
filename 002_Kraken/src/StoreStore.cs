using System;
using System.Collections.Generic;
using System.Linq;

using JALMELIO.Observation;
using JALMELIO.Utility;
using JALMELIO.IAP;

using Prime31;

using UnityEngine;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Store store
/// </summary>
public partial class StoreStore : KrakenBaseStore<StoreStore>
{
    #region API endpoints

    /// <summary>
    /// Whether the store is refreshing
    /// </summary>
    public readonly ObservableObject<bool> isRefreshing;

    /// <summary>
    /// Store product listings
    /// </summary>
    public readonly ObservableDictionary<string, IAPProduct> nativeProducts;

    /// <summary>
    /// IAP product details from remote server
    /// </summary>
    public readonly ObservableDictionary<string, AppStoreProductDetails> iapProductDetails;

    /// <summary>
    /// Local product details from remote server
    /// </summary>
    public readonly ObservableDictionary<string, LocalStoreProductDetails> localStoreProductDetails;

    /// <summary>
    /// Store sorting categories
    /// </summary>
    public readonly ObservableDictionary<int, StoreSortingCategory> sortingCategories;

    /// <summary>
    /// Allows for faster lookup of product details
    /// </summary>
    public readonly Dictionary<string, AbstractProductDetails> allProductDetailsCache;

    /// <summary>
    /// Badges to be displayed for IAP tabs
    /// </summary>
    public readonly ObservableDictionary<StoreProductType, int> iapProductBadges;

    /// <summary>
    /// Badges to be displayed for local tabs
    /// </summary>
    public readonly ObservableDictionary<StoreProductType, int> localStoreProductBadges;

    /// <summary>
    /// Constructor
    /// </summary>
    public StoreStore()
    {
        // isRefreshing joins the store transaction like the product collections, so listeners see
        // its change together with them.
        storeTrx.Add(isRefreshing = new ObservableObject<bool>());
        storeTrx.Add(nativeProducts = new ObservableDictionary<string, IAPProduct>());
        storeTrx.Add(iapProductDetails = new ObservableDictionary<string, AppStoreProductDetails>());
        storeTrx.Add(localStoreProductDetails = new ObservableDictionary<string, LocalStoreProductDetails>());
        storeTrx.Add(sortingCategories = new ObservableDictionary<int, StoreSortingCategory>());
        storeTrx.Add(iapProductBadges = new ObservableDictionary<StoreProductType, int>());
        storeTrx.Add(localStoreProductBadges = new ObservableDictionary<StoreProductType, int>());
        // The cache is a plain dictionary outside the transaction; it is never cleared, so
        // products dropped by the server stay findable by id.
        allProductDetailsCache = new Dictionary<string, AbstractProductDetails>();

        // Add response hook for IAP product details updates
        KrakenApplication.Instance.remoteClient.AddResponseHook<List<AppStoreProductDetails>>("iap_products", this, UpdateIAPProductDetails);

        // Add response hook for local product details updates
        KrakenApplication.Instance.remoteClient.AddResponseHook<List<LocalStoreProductDetails>>("local_products", this, UpdateLocalStoreProductDetails);

        // Add response hook for sorting_categories
        KrakenApplication.Instance.remoteClient.AddResponseHook<List<StoreSortingCategory>>("sorting_categories", this, UpdateSortingCategories);

        // The promo badge counts start at 0 so readers find these keys before any product data has
        // arrived.
        iapProductBadges[StoreProductType.PROMO] = 0;
        localStoreProductBadges[StoreProductType.PROMO] = 0;
        localStoreProductBadges[StoreProductType.PROMO_GIFT] = 0;
    }

    /// <summary>
    /// Update native product listing
    /// </summary>
    /// <param name="products">Updated product listing</param>
    public void UpdateNativeProductInfo(List<IAPProduct> products)
    {
        bool completeTransaction = nativeProducts.BeginTransaction();

        // The list is replaced, not merged; a null list, as when the native request fails, leaves
        // the store empty.
        nativeProducts.Clear();
        if (products != null)
        {
            for (int i = 0; i < products.Count; i++)
            {
                IAPProduct prod = products[i];
                // A repeated productId overwrites the earlier entry, so the last one in the list
                // wins.
                nativeProducts[prod.productId] = prod; 
            }
        }

        if (completeTransaction)
        {
            nativeProducts.CommitTransaction();
        }
    }

    /// <summary>
    /// Update product details listing
    /// </summary>
    /// <param name="products">Product details listing</param>
    public void UpdateIAPProductDetails(List<AppStoreProductDetails> products)
    {
        bool completeTransaction = iapProductDetails.BeginTransaction();

        iapProductDetails.Clear();
        // Unlike the native list, a null payload here throws; the server must send an empty list
        // instead.
        for (int i = 0; i < products.Count; i++)
        {
            AppStoreProductDetails prod = products[i];
            iapProductDetails[prod.productId] = prod;
            // The shared cache holds IAP and local details under one key space, so matching ids in
            // both lists overwrite each other.
            allProductDetailsCache[prod.productId] = prod;
        }

        if (completeTransaction)
        {
            iapProductDetails.CommitTransaction();
        }

        // Badges are recounted after the commit so they match the new details.
        UpdateIAPBadges();
    }

    /// <summary>
    /// Update product details listing
    /// </summary>
    /// <param name="products">Product details listing</param>
    public void UpdateLocalStoreProductDetails(List<LocalStoreProductDetails> products)
    {
        bool completeTransaction = localStoreProductDetails.BeginTransaction();

        localStoreProductDetails.Clear();
        for (int i = 0; i < products.Count; i++)
        {
            LocalStoreProductDetails prod = products[i];
            localStoreProductDetails[prod.productId] = prod;
            allProductDetailsCache[prod.productId] = prod;
        }

        if (completeTransaction)
        {
            localStoreProductDetails.CommitTransaction();
        }

        // Local badges are recounted only after the new local details are committed.
        UpdateLocalStoreBadges();
    }

    /// <summary>
    /// Update sorting categories
    /// </summary>
    /// <param name="categories">Sorting categories</param>
    public void UpdateSortingCategories(List<StoreSortingCategory> categories)
    {
        bool completeTransaction = sortingCategories.BeginTransaction();

        sortingCategories.Clear();
        // Categories are keyed by sortingCategory, so duplicates keep the last entry; a null list
        // throws.
        for (int i = 0; i < categories.Count; i++)
        {
            StoreSortingCategory category = categories[i];
            sortingCategories[category.sortingCategory] = category;
        }

        if (completeTransaction)
        {
            sortingCategories.CommitTransaction();
        }
    }

    /// <summary>
    /// Gets latest product info from remote API and updates local copies accordingly
    /// </summary>
    public void Refresh()
    {
        Logging.Log("{0}: Refreshing store contents", Logging.GetLogPrefix(this));

        // Signal that we are refreshing store contents
        isRefreshing.val = true;

        // isRefreshing turns false again only in the success callback or the failure handler.
        AndroidStoreManager.GetProducts(OnGetProductsSuccess, OnGetProductsFailure, true);
    }

    /// <summary>
    /// Fires when the product list is returned
    /// </summary>
    /// <param name="packet">GetProductsPacket</param>
    private void OnGetProductsSuccess(GetProductsPacket packet)
    {
        // The native request asks only for ids the server lists as IAP products, in the server's
        // order.
        string[] idList = new string[packet.iapProducts.Count];

        int i = 0;
        foreach (AppStoreProductDetails details in packet.iapProducts)
        {
            idList[i++] = details.productId;
        }

        Logging.Log("{0}: Requesting native store IAP products ({1})", Logging.GetLogPrefix(this), idList.Length);
        SingletonBehaviour<BaseIAPController>.Instance.RequestProductData(idList, delegate(List<IAPProduct> productList) {
            if (productList != null)
            {
                Logging.Log("{0}: Received {1} IAP products: {2}", Logging.GetLogPrefix(this), productList.Count,
                    string.Join(", ", (from p in productList select p.productId).ToArray<string>()));
            }
            else
            {
                Logging.LogWarning("{0}: Error requesting IAP product data", Logging.GetLogPrefix(this));
            }
            // Runs even when productList is null, which empties nativeProducts so no stale native
            // prices remain.
            UpdateNativeProductInfo(productList);

            // Refreshing ends only after native data returns, not when the server product list
            // arrives.
            isRefreshing.val = false;
        });
    }

    /// <summary>
    /// Fires when the product list request encounters an error
    /// </summary>
    /// <param name="data">Raw json payload</param>
    private void OnGetProductsFailure(JObject data, string message)
    {
        // A failed server request ends the refresh without touching existing products.
        isRefreshing.val = false;
    }

    /// <summary>
    /// Clears given product badge and updates last seen date
    /// </summary>
    /// <param name="isLocal">Type of product to clear</param>
    /// <param name="type">Product category key</param>
    public void ClearBadges(bool isLocal, StoreProductType type)
    {
        if (!isLocal)
        {
            iapProductBadges[type] = 0;
        }
        else
        {
            localStoreProductBadges[type] = 0;
        }

        // The last-seen mark uses server time so badges compare against the same clock as promo
        // dates.
        double currentTime = Singleton<TimeSyncStore>.Instance.CurrentServerTimestamp;
        // The timestamp is cast to int, dropping its fractional part.
        PreferenceStore.Instance.SetLastSeenStorePromoStartDate(isLocal, type, (int)currentTime);
    }

    private bool IsBadgeableProduct(AbstractProductDetails baseProductDetails, double currentTime, double lastSeenStartDate)
    {
        if (baseProductDetails is AbstractPromoProductDetails)
        {
            AbstractPromoProductDetails details = (AbstractPromoProductDetails)baseProductDetails;
            // A product is badged only while its promo is running, with both dates set and now
            // between them, and only if the promo began after the last-seen mark. For example, a
            // promo starting at 1000 with last seen 900 is badged, with last seen 1000 it is not.
            return details.IsPromo && details.promoStartDate != null && details.promoStartDate <= currentTime && details.promoEndDate != null && details.promoEndDate >= currentTime && details.promoStartDate > lastSeenStartDate;
        }

        // Products without promo data never raise a badge.
        return false;
    }

    #endregion
}
