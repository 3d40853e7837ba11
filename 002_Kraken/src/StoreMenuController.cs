/*
 * Builds the store menu's four tabs and the layout pieces they use. A preload component keeps the
 * shared store data refreshed on app resume and reschedules a promotion poll whenever product
 * details change. The store menu sorts the store's product details into the chest, gift, jewel and
 * bundle tabs each time observed data changes. It also maps category types and banner names to
 * styles for the row and header cells. Observation starts in OnPush and stops in OnPop, so the
 * menu only rebuilds its tabs while it is on the screen stack.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.IAP;
using JALMELIO.UI;
using JALMELIO.Utility;

public partial class StoreDataPreloadController : MonoBehaviour {

    /// <summary>
    /// Subscribes to resume, refreshes once straight away, and then watches both product detail
    /// sets. Any later change to either set reschedules the promotion poll.
    /// </summary>
    void Start() {
        KrakenApplication.Instance.OnApplicationResumed += Refresh;
        Refresh();

        Singleton<StoreStore>.Instance.iapProductDetails.Observe(OnIAPProductsUpdated);
        Singleton<StoreStore>.Instance.localStoreProductDetails.Observe(OnLocalStoreProductsUpdated);

        ScheduleNextPromotionPoll();
    }

    /// <summary>
    /// Both singletons may already be gone during teardown, so each unsubscribe is guarded by a
    /// null check.
    /// </summary>
    void OnDestroy() {
        if(KrakenApplication.Instance != null) {
            KrakenApplication.Instance.OnApplicationResumed -= Refresh;
        }

        if(Singleton<StoreStore>.Instance != null) {
            Singleton<StoreStore>.Instance.iapProductDetails.RemoveObservation(OnIAPProductsUpdated);
            Singleton<StoreStore>.Instance.localStoreProductDetails.RemoveObservation(OnLocalStoreProductsUpdated);
        }
    }

    void Refresh() {
        Singleton<StoreStore>.Instance.Refresh();
    }

    void OnIAPProductsUpdated() {
        ScheduleNextPromotionPoll();
    }

    void OnLocalStoreProductsUpdated() {
        ScheduleNextPromotionPoll();
    }

}

/// <summary>
/// Menu screen whose four tab controllers each collect products of one kind and are rebuilt from
/// the shared store on every data change.
/// </summary>
public class StoreMenuController : KrakenMenuController {

    public enum Tab {
        Chest, Gift, Jewel, Bundle
    }

    /// <summary>
    /// Style for cells of one sorting category type. GetCategoryTypeStyle looks it up by
    /// categoryType.
    /// </summary>
    [Serializable]
    public class CategoryTypeStyle : StoreMenuCellController.Style {
        public StoreSortingCategory.CategoryType categoryType;
    }
    /// <summary>
    /// Pairs a banner asset name, as named by a category's bannerAsset, with the sprite shown for
    /// it.
    /// </summary>
    [Serializable]
    public class BannerStyle {
        public string name;
        public Sprite sprite;
    }

    [Header("Tabs")]
    public StoreMenuTabController chestTab;
    public StoreMenuTabController giftTab;
    public StoreMenuTabController jewelTab;
    public StoreMenuTabController bundleTab;

    [Header("Pools")]
    public ObjectPool rewardItemPool;

    [Header("Styles")]
    public List<CategoryTypeStyle> categoryTypeStyles;
    public List<BannerStyle> bannerStyles;
    public Sprite defaultBanner;

    /// <summary>
    /// Both maps are built in Setup from the serialized lists. A duplicate key keeps the last entry
    /// in the list.
    /// </summary>
    Dictionary<StoreSortingCategory.CategoryType, CategoryTypeStyle> categoryTypeStyleMap;
    Dictionary<string, Sprite> bannerStyleMap;

    /// <summary>
    /// Tab chosen in Setup. OnShow turns it on once and then clears it.
    /// </summary>
    StoreMenuTabController startingTab;

    /// <summary>
    /// Accepts no argument or one Tab value and opens on the bundle tab when none is given. The
    /// single argument is unboxed straight to Tab, so any other type throws. More than one argument
    /// is logged and Setup returns before the style maps are built.
    /// </summary>
    public override void Setup(params object[] args) {
        if(args.Length > 1) {
			Logging.LogError("{0}: 0 or 1 parameters expected, got {1}", Logging.GetLogPrefix(this), args.Length);
			return;
		}

        Tab tab = Tab.Bundle;
        if(args.Length == 1) {
            tab = (Tab)args[0];
        }

        switch(tab) {
            case Tab.Chest:
                startingTab = chestTab;
                break;
            case Tab.Gift:
                startingTab = giftTab;
                break;
            case Tab.Jewel:
                startingTab = jewelTab;
                break;
            // Tab.Bundle and any Tab value without its own case both land here.
            default:
                startingTab = bundleTab;
                break;
        }

        categoryTypeStyleMap = new Dictionary<StoreSortingCategory.CategoryType, CategoryTypeStyle>();
        foreach(var style in categoryTypeStyles) {
            categoryTypeStyleMap[style.categoryType] = style;
        }

        bannerStyleMap = new Dictionary<string, Sprite>();
        foreach(var style in bannerStyles) {
            bannerStyleMap[style.name] = style.sprite;
        }
    }

    public override void OnPush() {
        base.OnPush();
        AudioController.Instance.PlayInterfaceStoreShow();

        // Refresh is requested before observing, and OnProductsUpdated then fills the tabs from
        // the data already held. Later updates arrive through the observers.
        Singleton<StoreStore>.Instance.Refresh();
        StartObservation();

        var conversationOverlayController = KrakenScreenController.Instance.GetOverlay<ConversationOverlayController>();
        if(conversationOverlayController != null) {
            conversationOverlayController.AddActiveTriggerCategory(Conversation.TriggerCategory.STORE);
        }

        OnProductsUpdated();
        UpdateActivityIndicator();
    }

    /// <summary>
    /// The starting tab is cleared after use, so a later OnShow keeps whichever tab the user last
    /// chose.
    /// </summary>
    public override void OnShow() {
        base.OnShow();

        if(startingTab != null) {
            startingTab.isOn = true;
            startingTab = null;
        }
    }

    /// <summary>
    /// StopObservation must remove exactly the callbacks StartObservation added, or the popped menu
    /// would keep rebuilding its tabs.
    /// </summary>
    public override void OnPop() {
        StopObservation();

        var conversationOverlayController = KrakenScreenController.Instance.GetOverlay<ConversationOverlayController>();
        if(conversationOverlayController != null) {
            conversationOverlayController.RemoveActiveTriggerCategory(Conversation.TriggerCategory.STORE);
        }

        base.OnPop();
    }

    void StartObservation() {
        Singleton<StoreStore>.Instance.iapProductDetails.Observe(this.OnProductsUpdated);
        Singleton<StoreStore>.Instance.localStoreProductDetails.Observe(this.OnProductsUpdated);
        Singleton<StoreStore>.Instance.nativeProducts.Observe(this.OnProductsUpdated);
        Singleton<StoreStore>.Instance.sortingCategories.Observe(this.OnProductsUpdated);
        Singleton<StoreStore>.Instance.isRefreshing.Observe(this.UpdateActivityIndicator);
    }

    void StopObservation() {
        Singleton<StoreStore>.Instance.iapProductDetails.RemoveObservation(this.OnProductsUpdated);
        Singleton<StoreStore>.Instance.localStoreProductDetails.RemoveObservation(this.OnProductsUpdated);
        Singleton<StoreStore>.Instance.nativeProducts.RemoveObservation(this.OnProductsUpdated);
        Singleton<StoreStore>.Instance.sortingCategories.RemoveObservation(this.OnProductsUpdated);
        Singleton<StoreStore>.Instance.isRefreshing.RemoveObservation(this.UpdateActivityIndicator);
    }

	/// <summary>
	/// Rebuilds every tab from scratch. Store products are kept only if the store also has a native
	/// listing, with PACKAGE going to jewels and PROMO to bundles. Local products go PROMO to
	/// chests and PROMO_GIFT to gifts. Any other product type is dropped. Each list is sorted with
	/// its element type's own ordering before products are added.
	/// </summary>
	public void OnProductsUpdated() {
        jewelTab.ClearData();
        bundleTab.ClearData();
        chestTab.ClearData();
        giftTab.ClearData();

        var iapProductDetails = new List<AppStoreProductDetails>(Singleton<StoreStore>.Instance.iapProductDetails.Values);
        iapProductDetails.Sort();

        foreach(AppStoreProductDetails product in iapProductDetails) {
            if(Singleton<StoreStore>.Instance.nativeProducts.ContainsKey(product.productId)) {
                if(product.productType == StoreProductType.PACKAGE) {
                    jewelTab.AddProduct(product);
                } else if(product.productType == StoreProductType.PROMO) {
                    bundleTab.AddProduct(product);
                }
            }
        }

        var localStoreProductDetails = new List<LocalStoreProductDetails>(Singleton<StoreStore>.Instance.localStoreProductDetails.Values);
        localStoreProductDetails.Sort();

        foreach(LocalStoreProductDetails product in localStoreProductDetails) {
            if(product.productType == StoreProductType.PROMO) {
                chestTab.AddProduct(product);
            } else if(product.productType == StoreProductType.PROMO_GIFT) {
                giftTab.AddProduct(product);
            }
        }

        // Redraws the active tab without scrolling, so a data update does not move the user's
        // scroll position.
        OnTabClicked(true, scrollToTop: false);
    }

    public void OnBackButtonClick() {
         KrakenScreenController.Instance.HideMenus();
    }

    /// <summary>
    /// Toggle callback for user tab clicks, which scrolls the newly shown list to the top.
    /// </summary>
    public void OnTabClicked(bool active) {
        OnTabClicked(active, scrollToTop: true);
    }

    /// <summary>
    /// Toggles also fire when turning off; only the call with active set does work. All tabs
    /// refresh, but only the tab that is on redraws its table. Chest, gift and bundle clear badges
    /// for their product type, while jewel clears none. Chest and bundle both clear PROMO, with a
    /// different first argument.
    /// </summary>
    public void OnTabClicked(bool active, bool scrollToTop) {
        if(active) {
            chestTab.RefreshTab();
            giftTab.RefreshTab();
            jewelTab.RefreshTab();
            bundleTab.RefreshTab();

            if(chestTab.isOn) {
                chestTab.RefreshTableView(scrollToTop);
                Singleton<StoreStore>.Instance.ClearBadges(true, StoreProductType.PROMO);
            } else if(giftTab.isOn) {
                giftTab.RefreshTableView(scrollToTop);
                Singleton<StoreStore>.Instance.ClearBadges(true, StoreProductType.PROMO_GIFT);
            } else if(jewelTab.isOn) {
                jewelTab.RefreshTableView(scrollToTop);
            } else if(bundleTab.isOn) {
                bundleTab.RefreshTableView(scrollToTop);

                Singleton<StoreStore>.Instance.ClearBadges(false, StoreProductType.PROMO);
            }
        }
    }

    public void UpdateActivityIndicator() {
        
    }

    /// <summary>
    /// Falls back to the BASIC style when the category is null or its type has no configured style.
    /// categoryTypeStyles must therefore contain a BASIC entry, or the final lookup throws.
    /// </summary>
    public CategoryTypeStyle GetCategoryTypeStyle(StoreSortingCategory categoryInfo) {
        StoreSortingCategory.CategoryType categoryType = StoreSortingCategory.CategoryType.BASIC;
        if(categoryInfo != null) {
            var potentialCategoryType = (StoreSortingCategory.CategoryType)categoryInfo.categoryType;
            if(categoryTypeStyleMap.ContainsKey(potentialCategoryType)) {
                categoryType = potentialCategoryType;
            }
        }
        return categoryTypeStyleMap[categoryType];
    }

    /// <summary>
    /// Uses the default banner when the category is null or names a banner that is not configured.
    /// </summary>
    public Sprite GetCategoryBanner(StoreSortingCategory categoryInfo) {
        if(categoryInfo != null && bannerStyleMap.ContainsKey(categoryInfo.bannerAsset)) {
            return bannerStyleMap[categoryInfo.bannerAsset];
        } else {
            return defaultBanner;
        }
    }

}
