/*
 * Shows a store product's title, description, buy button and a scrolling table of the rewards it
 * contains, and runs the purchase. Setup must come before OnPush: it stores the product details
 * and the optional store listing, builds the sorted and filtered reward list, and makes the dialog
 * the table's data source. OnPush fills the visuals for either a points-priced product or an
 * app-store product. It then starts observing the jewel balance and this product's store entry,
 * polls the buy button state once a second, and reloads the table. OnPop undoes the polling, the
 * observations and the asset queries. UpdateBuyButtonState and OnBuyClicked apply the same cost
 * and promotion checks, one to enable the button and the other to explain a refusal with an alert.
 */
using System.Linq;
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.IAP;
using JALMELIO.Observation;
using JALMELIO.Utility;
using Prime31;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Tacticsoft;

public class StoreItemContentsDialogController : KrakenDialogController, ITableViewDataSource
{
    /// <summary>
    /// Row 0 always returns this same cell; it is never taken from the reuse pool.
    /// </summary>
    public TableViewCell listHeader;
    public StoreItemContentsItemController listItemPrefab;
    public TableView tableView;
    public ButtonStyleController pointsBuyButton;
    public TMP_Text pointsBuyButtonText;
    public Image pointsBuyButtonIcon;
    public ButtonStyleController iapBuyButton;
    public TMP_Text iapBuyButtonText;

    [Header("Title images")]
    public Image titleImage;

    [Header("Title text")]
    public TMP_Text title;
    public TMP_Text subtitle;
    public TMP_Text header;
    public float pointsProductItemScale = 1.0f;
    public float iapProductItemScale = 0.9f;

    [Header("Value badge")]
    public GameObject valueBadgeContainer;
    public TMP_Text valueBadgeText;

    /// <summary>
    /// Replaced when the observed store entry changes. If it becomes null, OnBuyClicked shows the
    /// expired-promotion alert.
    /// </summary>
    private AbstractProductDetails productDetails;
    /// <summary>
    /// Set only when Setup gets two arguments. OnPush reads its price for app-store products.
    /// </summary>
    private IAPProduct productListing;
    private List<RewardDescription> productRewardDescriptions;
    /// <summary>
    /// The button UpdateBuyButtonState enables or disables. It is chosen in OnPush by product kind.
    /// </summary>
    private ButtonStyleController activeBuyButton;

    [Header("Settings")]
    public float maxHeaderHeight = 999;
    public float headerPadding = 6;

    public override void Setup(params object[] args)
    {
        // On a wrong argument count this logs and returns, leaving productDetails unset.
        if (args.Length != 1 && args.Length != 2)
        {
            Logging.LogError("{0}: 1 or 2 parameters expected [(LocalStoreProductDetails) details, [(IAPProduct) listing]], got {1}", Logging.GetLogPrefix(this), args.Length);
            return;
        }
        // Because of the as-cast, an argument of another type yields null rather than throwing.
        productDetails = args[0] as AbstractProductDetails;
        if (args.Length > 1)
        {
            productListing = args[1] as IAPProduct;
        }

        // collect and setup our prize data
        productRewardDescriptions = productDetails.AsRewardDescriptionList();
        // Sorted before filtering. The filter drops both shared-clan-chest reward kinds, so they
        // never become table rows.
        productRewardDescriptions.Sort(new RewardDescriptionComparer(true));
        productRewardDescriptions = productRewardDescriptions.Where(rd => rd.rewardType != Reward.Type.SENDER_AND_CLAN_SHARED_CLAN_CHEST && rd.rewardType != Reward.Type.CLAN_ONLY_SHARED_CLAN_CHEST).ToList();

        // The table asks this dialog for rows; the data is loaded by ReloadData at the end of
        // OnPush.
        tableView.dataSource = this;
    }

    public override void OnPush()
    {
        base.OnPush();

        if (!string.IsNullOrEmpty(productDetails.titleAsset))
        {
            AssetStore.Instance.GetAssetAsync<Sprite>(this, AssetStore.GetAssetName(AssetChannel.Store, "Detail", productDetails.titleAsset), (Sprite s) =>
            {
                // The sprite arrives asynchronously, so the callback checks both the result and
                // the image before assigning.
                if (s != null && titleImage != null)
                {
                    titleImage.sprite = s;
                }
            });

            //hack for ship titles
            if (productDetails is LocalStoreProductDetails)
            {
                // Points products use pointsProductItemScale (default 1.0) and other products use
                // iapProductItemScale (default 0.9).
                titleImage.rectTransform.localScale = new Vector3(pointsProductItemScale, pointsProductItemScale, pointsProductItemScale);
            }
            else
            {
                titleImage.rectTransform.localScale = new Vector3(iapProductItemScale, iapProductItemScale, iapProductItemScale);
            }
        }


        // Both colours come from packed RGB integers. The top colour fills both top vertices and
        // the bottom colour both bottom ones, which gives a vertical gradient.
        Color topColor = JALMELIO.Utility.ColorUtility.CreateFromRGBInt(productDetails.titleTopColor);
        Color bottomColor = JALMELIO.Utility.ColorUtility.CreateFromRGBInt(productDetails.titleBottomColor);

        // Remove Preset to work with Custom gradients
        title.colorGradientPreset = null;

        // Use Custom gradients for color and applying opacity
        title.colorGradient = new VertexGradient(topColor, topColor, bottomColor, bottomColor);

        // Both buttons start hidden and only the one for the product's kind is shown.
        pointsBuyButton.gameObject.SetActive(false);
        iapBuyButton.gameObject.SetActive(false);

        if (productDetails is LocalStoreProductDetails)
        {
            LocalStoreProductDetails product = (LocalStoreProductDetails)productDetails;
            title.text = productDetails.productName + " Chest";
            activeBuyButton = pointsBuyButton;
            pointsBuyButton.gameObject.SetActive(true);
            // Only the first cost is displayed. With no costs, the button text and icon keep
            // whatever they held before.
            if (product.costs != null && product.costs.Count > 0)
            {
                LocalStoreProductDetails.Cost cost = product.costs[0];
                pointsBuyButtonText.text = KrakenUtility.FormatDecimal(cost.amount);
                AssetStore.Instance.GetRewardIconAssetAsync(this, cost.costType, cost.costId, SizeVarientSprite.Size.SMALL, (Sprite sprite) =>
                {
                    pointsBuyButtonIcon.overrideSprite = sprite;
                }, true);
            }

            //if no badge is present, explicitly disable it since they are sometimes reused
            if (product.valueBadge != null)
            {
                valueBadgeContainer.SetActive(true);
                // A badge value of 3 is shown as "3×".
                valueBadgeText.text = string.Format("{0}{1}", product.valueBadge.Value, "×");
            }
            else
            {
                valueBadgeContainer.SetActive(false);
            }

            // set up our contents header
            if (!string.IsNullOrEmpty(productDetails.contentTitle))
            {
                header.text = productDetails.contentTitle;
            }
            else
            {
                header.text = "This chest contains:";
            }

            // When the store replaces this product's entry, OnLocalStoreProductDetailsUpdated
            // swaps in the new details.
            Singleton<StoreStore>.Instance.localStoreProductDetails.ObserveKey(productDetails.productId, OnLocalStoreProductDetailsUpdated);
        }
        else if (productDetails is AppStoreProductDetails)
        {
            title.text = productDetails.productName;
            activeBuyButton = iapBuyButton;
            iapBuyButton.gameObject.SetActive(true);
            // App-store products take their displayed price from the listing passed as the second
            // Setup argument.
            iapBuyButtonText.text = KrakenUtility.FormatCurrency(productListing.price);
            // hide the value badge
            valueBadgeContainer.SetActive(false);

            // set up our contents header
            if(!string.IsNullOrEmpty(productDetails.contentTitle))
            {
                header.text = productDetails.contentTitle;
            }
            else
            {
                header.text = "This chest contains:";
            }

            Singleton<StoreStore>.Instance.iapProductDetails.ObserveKey(productDetails.productId, OnIAPProductDetailsUpdated);
        }

        subtitle.gameObject.SetActive(false);
        if (!string.IsNullOrEmpty(productDetails.productDescription))
        {
            subtitle.gameObject.SetActive(true);
            subtitle.text = productDetails.productDescription;
        }

        // Both buttons are given OnBuyClicked as their unactionable action, and OnBuyClicked
        // answers each failing check with an alert.
        pointsBuyButton.SetUnactionableAction(OnBuyClicked);
        iapBuyButton.SetUnactionableAction(OnBuyClicked);

        StartBankObservation();
        StartProductObservation();
        // A delay of 0 and a repeat of 1 second runs the check at once and then every second. This
        // catches changes that no observation reports, such as a promotion end time passing or a
        // resource balance changing.
        InvokeRepeating("UpdateBuyButtonState", 0, 1); // fail safe checking for updates

        tableView.ReloadData();
    }

    public override void OnPop()
    {
        // Stops the repeating UpdateBuyButtonState and clears the asset queries owned by this
        // dialog.
        base.CancelInvoke();
        AssetStore.Instance.ClearQueriedAssets(this);

        StopBankObservation();
        StopProductObservation();
    }

    private void StartBankObservation()
    {
        // Only the jewel balance is observed; resource and item balances are picked up by the
        // once-a-second poll.
        Singleton<BankStore>.Instance.bankAccountAmounts.ObserveKey(BanksType.CURRENT_JEWELS, OnBankAccountUpdated);
    }

    private void StopBankObservation()
    {
        Singleton<BankStore>.Instance.bankAccountAmounts.RemoveObservationOnKey(BanksType.CURRENT_JEWELS, OnBankAccountUpdated);
    }

    private void StartProductObservation()
    {
        if (productDetails != null)
        {
            if (productDetails is LocalStoreProductDetails)
            {
                Singleton<StoreStore>.Instance.localStoreProductDetails.ObserveKey(productDetails.productId, OnLocalStoreProductDetailsUpdated);
            }
            else if (productDetails is AppStoreProductDetails)
            {
                Singleton<StoreStore>.Instance.iapProductDetails.ObserveKey(productDetails.productId, OnIAPProductDetailsUpdated);
            }
        }
    }

    private void StopProductObservation()
    {
        if (productDetails != null)
        {
            // Removes the callback from both product tables, whatever kind the current product is.
            Singleton<StoreStore>.Instance.localStoreProductDetails.RemoveObservationOnKey(productDetails.productId, OnLocalStoreProductDetailsUpdated);
            Singleton<StoreStore>.Instance.iapProductDetails.RemoveObservationOnKey(productDetails.productId, OnIAPProductDetailsUpdated);
        }
    }

    private void OnLocalStoreProductDetailsUpdated(LocalStoreProductDetails oldProduct, LocalStoreProductDetails newProduct)
    {
        // Observation is stopped while productDetails still holds the old entry, because
        // StopProductObservation reads its productId. If the new entry is null, no observation
        // restarts and the button is disabled.
        StopProductObservation();
        productDetails = newProduct;
        if (productDetails != null)
        {
            StartProductObservation();
        }
        UpdateBuyButtonState();
    }

    private void OnIAPProductDetailsUpdated(AppStoreProductDetails oldProduct, AppStoreProductDetails newProduct)
    {
        StopProductObservation();
        productDetails = newProduct;
        if (productDetails != null)
        {
            StartProductObservation();
        }
        UpdateBuyButtonState();
    }

    /// <summary>
    /// Both values are ignored; any balance change simply triggers a full re-check.
    /// </summary>
    private void OnBankAccountUpdated(int unused1, int unused2)
    {
        UpdateBuyButtonState();
    }

    private void UpdateBuyButtonState()
    {
        // is the data still there?
        bool hasProduct = productDetails != null;

        // do we have the cost?
        bool hasCost = true;
        // Products that are not points-priced, and points products without costs, count as
        // affordable.
        if (productDetails is LocalStoreProductDetails)
        {
            LocalStoreProductDetails product = (LocalStoreProductDetails)productDetails;
            if (product.costs != null && product.costs.Count > 0)
            {
                LocalStoreProductDetails.Cost cost = product.costs[0];
                if (cost.costType == Reward.Type.JEWEL)
                {
                    // For a cost of 50 jewels and a balance of 49, the result is false.
                    hasCost = Singleton<BankStore>.Instance.bankAccountAmounts[BanksType.CURRENT_JEWELS] >= cost.amount;
                }
                else if (cost.costType == Reward.Type.RESOURCE)
                {
                    hasCost = Singleton<ResourceStore>.Instance.displayedResources[cost.costId].amount >= cost.amount;
                }
                else if (cost.costType == Reward.Type.ITEM)
                {
                    hasCost = Singleton<ItemStore>.Instance.GetOwnedCount(cost.costId) >= cost.amount;
                }
            }
        }

        bool isPromoTimeframeValid = true;
        bool isPromoLimitValid = true;
        // special handling for promo products
        if(productDetails is AbstractPromoProductDetails)
        {
            AbstractPromoProductDetails promoProduct = (AbstractPromoProductDetails)productDetails;
            // A null end date means the promotion never expires. Otherwise the synced server
            // timestamp must be at or before the end date.
            isPromoTimeframeValid = (promoProduct.promoEndDate == null)
                || (promoProduct.promoEndDate != null && Singleton<TimeSyncStore>.Instance.CurrentServerTimestamp <= promoProduct.promoEndDate);
            // The limit passes only when both counts are present and the count is below the
            // maximum. For example, 1 purchase of 1 allowed fails.
            isPromoLimitValid = (promoProduct.promoPurchaseCount != null && promoProduct.promoMaxPurchaseCount != null)
                && (promoProduct.promoPurchaseCount < promoProduct.promoMaxPurchaseCount);
        }
        // The button is actionable only when all four checks pass.
        activeBuyButton.Actionable = hasProduct && hasCost && isPromoTimeframeValid && isPromoLimitValid;
    }

    /// <summary>
    /// Four rewards give five rows.
    /// </summary>
    public int GetNumberOfRowsForTableView(TableView tableView)
    {
        // list header plus all of the items
        return productRewardDescriptions.Count + 1;
    }

    public float GetHeightForRowInTableView(TableView tableView, int row)
    {
        if (row == 0)
        {
            // The header text is measured at the content width minus horizontal padding, capped at
            // maxHeaderHeight, rounded up, and then padded. For example, a preferred height of
            // 21.3 with padding 6 gives 28.
            float maxWidth = ((RectTransform) tableView.contentLayoutGroup.transform).rect.width - tableView.contentLayoutGroup.padding.horizontal;
            return Mathf.Ceil(header.GetPreferredValues(maxWidth, maxHeaderHeight).y) + headerPadding;
        }
        // Every reward row uses the prefab's own height.
        return ((RectTransform)listItemPrefab.transform).rect.height;
    }

    public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        if (row == 0)
        {
            // return the list header
            return listHeader;
        }

        // subtract out the list header
        row--;

        // re-use cells
        StoreItemContentsItemController cell = tableView.GetReusableCell(listItemPrefab.reuseIdentifier) as StoreItemContentsItemController;
        // A new cell is instantiated only when the table has no reusable cell with the prefab's
        // identifier.
        if (cell == null)
        {
            cell = GameObject.Instantiate(listItemPrefab);
            cell.name = "StoreItemContentsDialogItemCell";
        }

        // Row has already been shifted down by one, so row 1 shows reward 0.
        cell.Setup(productRewardDescriptions[row]);
        return cell;
    }

    /// <summary>
    /// Checks run in this order: missing product, purchase kind disabled by config, promotion limit
    /// and time, then cost. Only after all of them does the purchase start.
    /// </summary>
    public void OnBuyClicked()
    {
        if (productDetails == null)
        {
            KrakenScreenController.Instance.ShowAlertModal("Promotion Expired!", "Sorry, time ran out on this promotion.  Look for newer promotions in the store!", null, () =>
            {
                KrakenScreenController.Instance.HideDialog<StoreItemContentsDialogController>();
            });
            return;
        }
        //only if we have config setting for IAP enabled but the config still doesn't give us product information
        //should this happen, inform the player instead of the default message

        if ((productDetails is LocalStoreProductDetails && !Singleton<ConfigStore>.Instance.storePointsPurchasesEnabled) ||
            (productDetails is AppStoreProductDetails && !Singleton<ConfigStore>.Instance.storeIapPurchasesEnabled))
        {
            // The alert text depends on whether the server configuration enables in-app purchases.
            if (KrakenConfig.Instance.serverConfiguration.IAPEnabled)
            {
                KrakenScreenController.Instance.ShowAlertModal("Try Again Later!", "This product is not available right now.  Please try again later!");
                return;
            }
            else
            {
                KrakenScreenController.Instance.ShowAlertModal("Information", "Please contact us on Discord or support@game-studio.example.");
                return;
            }
        }

        // this should never happen by UX choice, but sanity check since no one expects stuff to happen on the server
        if (productDetails is AbstractPromoProductDetails)
        {
            AbstractPromoProductDetails promoProduct = (AbstractPromoProductDetails)productDetails;
            // Purchasing is blocked when both counts are present and the count has reached the
            // maximum, for example 2 of 2.
            bool purchaseLimitReached = promoProduct.promoPurchaseCount != null
                && promoProduct.promoMaxPurchaseCount != null
                && (promoProduct.promoPurchaseCount >= promoProduct.promoMaxPurchaseCount);
            if (purchaseLimitReached)
            {
                KrakenScreenController.Instance.ShowAlertModal("Already Purchased!", "You have already purchased this promotion!", null, () => {});
                return;
            }

            bool promoTimeFrameValid = (promoProduct.promoEndDate == null)
                || (promoProduct.promoEndDate != null && Singleton<TimeSyncStore>.Instance.CurrentServerTimestamp <= promoProduct.promoEndDate);
            if (!promoTimeFrameValid)
            {
                KrakenScreenController.Instance.ShowAlertModal("Promotion Expired!", "Sorry, time ran out on this promotion.  Look for newer promotions in the store!", null, () =>
                {
                    KrakenScreenController.Instance.HideDialog<StoreItemContentsDialogController>();
                });
                return;
            }
        }

        // check if a cost is needed
        if (productDetails is LocalStoreProductDetails)
        {
            LocalStoreProductDetails product = (LocalStoreProductDetails)productDetails;
            if (product.costs != null && product.costs.Count > 0)
            {
                LocalStoreProductDetails.Cost cost = product.costs[0];
                // A jewel shortfall offers to close this dialog and open the jewel tab of the
                // store. Resource and item shortfalls only show an alert.
                if (cost.costType == Reward.Type.JEWEL && Singleton<BankStore>.Instance.bankAccountAmounts[BanksType.CURRENT_JEWELS] < cost.amount)
                {
                    KrakenScreenController.Instance.ShowConfirmationModal("Not enough Jewels!", "You need " + KrakenUtility.FormatDecimal(cost.amount, false, false) + " Jewels to purchase this item.  Buy some?", null, () =>
                    {
                        KrakenScreenController.Instance.HideDialog<StoreItemContentsDialogController>();
                        StoreService.StoreLink(StoreMenuController.Tab.Jewel);
                    }, null);
                    return;
                }
                            
                if (cost.costType == Reward.Type.RESOURCE && Singleton<ResourceStore>.Instance.displayedResources[cost.costId].amount < cost.amount)
                {
                    // The cost id is cast to ResourceType to look up the resource's display name.
                    string materialName = StringContainerController.Instance.resourceStringContainer.AssetByType((ResourceType)cost.costId).title;
                    KrakenScreenController.Instance.ShowAlertModal(string.Format("Not enough {0}!", materialName), string.Format("You need {0} {1} to purchase this item.", KrakenUtility.FormatDecimal(cost.amount, false, false), materialName));
                    return;
                }
                if (cost.costType == Reward.Type.ITEM && Singleton<ItemStore>.Instance.GetOwnedCount(cost.costId) < cost.amount)
                {
                    CounterUnit item = Singleton<TechTreeStore>.Instance.techTree.items.GetValueOrNull(cost.costId);
                    // Used when the cost id has no entry in the tech tree's items.
                    string itemName = item != null ? item.name : "Unknown item";
                    KrakenScreenController.Instance.ShowAlertModal(string.Format("Not enough {0}!", itemName), string.Format("You need {0} {1} to purchase this item.", KrakenUtility.FormatDecimal(cost.amount, false, false), itemName));
                    return;
                }
            }
        }

        AudioController.Instance.PlayInterfaceStorePurchaseIap();

        // The points path stops this indicator in its success callback. The app-store path leaves
        // it running, because another screen replaces this dialog.
        ActivityIndicatorController.StartActivityIndicator(gameObject, true);
        if (productDetails is LocalStoreProductDetails)
        {
            // Captured now, because an observation callback may replace productDetails before the
            // purchase completes.
            AbstractProductDetails blockProductDetails = productDetails;
            PurchaseManager.BuyLocalStoreProduct(productDetails.productId, (RewardCollectingPacket data) =>
            {
                ActivityIndicatorController.StopActivityIndicator(gameObject);
                KrakenScreenController.Instance.HideDialog<StoreItemContentsDialogController>();
                KrakenScreenController.Instance.ShowModal<ChestRevealModalController>(blockProductDetails.revealAsset, data);
                // The reveal modal gets the captured revealAsset and the reward packet, and the
                // store data is then refreshed.
                Singleton<StoreStore>.Instance.Refresh();
            },
            KrakenUtility.GetDefaultFailureCallback(gameObject),
            true);
        }
        else if (productDetails is AppStoreProductDetails)
        {
            BaseIAPController.Instance.PurchaseConsumableProduct(gameObject, productDetails.productId, (successful, errorCode, error) =>
            {
                KrakenScreenController.Instance.HideDialog<StoreItemContentsDialogController>();
                Singleton<StoreStore>.Instance.Refresh();
                // don't turn off activity indicator - switch to other screen
            });
        }
        else
        {
            // Any product kind other than the two handled above throws.
            throw new System.NotImplementedException("Product purchase not supported");
        }
    }
}
