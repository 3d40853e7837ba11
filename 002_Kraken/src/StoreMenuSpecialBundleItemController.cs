/*
 * Full-width store row for one special bundle bought through the platform store. It shows
 * background art, an optional title and tagline, the native price, and up to maxRewardCount reward
 * items drawn from the store menu's pool. Rewards are sorted and placed in order. A shared clan
 * chest reward replaces the large reward slot with a clan gift icon and takes one slot from the
 * cap. StoreForReuse voids pending background loads and destroys the reward items before the row
 * shows another product.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO;
using JALMELIO.Utility;
using ColorUtility = JALMELIO.Utility.ColorUtility;

public class StoreMenuSpecialBundleItemController : StoreMenuRowController {

    [Header("Product")]
    public Image background;
    public TMP_Text name;
    public GameObject taglineContainer;
    public TMP_Text tagline;
    public TMP_Text cost;

    [Header("Rewards")]
    public GameObject clanGiftIcon;
    public LayoutElement largeRewardItemContainer;
    public LayoutGroup rewardLayoutGroup;
    public Sprite defaultRewardBackground;

    public TMP_Text moreLabel;

    AbstractProductDetails product;
    Prime31.IAPProduct listing;
    int backgroundLoadVersion;

    ObjectPool rewardItemPool;
    List<RewardItemController> rewardItems = new List<RewardItemController>();

    [Header("Settings")]
    public float rewardItemHeight = 84;
    public float largeRewardItemHeight = 112;
    public int maxRewardCount = 3;

    /// <summary>
    /// Fixed at 290 whatever the category or product.
    /// </summary>
    public override float GetPreferredHeight(StoreSortingCategory category, AbstractPromoProductDetails product) {
        return 290;
    }

    /// <summary>
    /// The product must be a store product with a native listing under its id, since both the cast
    /// and the lookup throw otherwise.
    /// </summary>
    public override void Setup(StoreSortingCategory category, AbstractPromoProductDetails product, StoreMenuController storeMenuController) {
        this.product = (AppStoreProductDetails)product;
        this.listing = Singleton<StoreStore>.Instance.nativeProducts[product.productId];

        this.rewardItemPool = storeMenuController.rewardItemPool;

        if(!string.IsNullOrEmpty(product.backgroundAsset)) {
            int requestVersion = backgroundLoadVersion;
            AssetStore.Instance.GetAssetAsync(
                this, 
                AssetStore.GetAssetName(AssetChannel.Store, "Tile", product.backgroundAsset),
                delegate(Sprite sprite) {
                    if(requestVersion != backgroundLoadVersion) {
                        return;
                    }
                    if(sprite != null) {
                        background.overrideSprite = sprite;
                    } else {
                        // A failed background load forces the title visible, so a product whose
                        // title normally lives in the background still shows its name.
                        UpdateTitle(forceShow: true);
                    }
                });
        }

        UpdateTitle();

        cost.text = KrakenUtility.FormatCurrency(this.listing.price);

        if(!string.IsNullOrEmpty(product.productTagline)) {
            tagline.text = product.productTagline;
            taglineContainer.SetActive(true);
        } else {
            taglineContainer.SetActive(false);
        }

        SetupRewards();
    }

    /// <summary>
    /// Builds reward items for the bundle. rewardItems is expected to be empty here, since
    /// StoreForReuse clears it.
    /// </summary>
    void SetupRewards() {
        List<RewardDescription> rewards = product.AsRewardDescriptionList();
        rewards.Sort(new RewardDescriptionComparer(true));

        bool hasClanGiftIcon = false;
        foreach(RewardDescription reward in rewards) {
            if(reward.rewardType == Reward.Type.SENDER_AND_CLAN_SHARED_CLAN_CHEST
                || reward.rewardType == Reward.Type.CLAN_ONLY_SHARED_CLAN_CHEST) {
                hasClanGiftIcon = true;
                break;
            }
        }

        clanGiftIcon.SetActive(hasClanGiftIcon);
        largeRewardItemContainer.gameObject.SetActive(!hasClanGiftIcon);

        // With the default cap of 3, a clan gift icon leaves room for 2 reward items.
        int remainingRewardCount = hasClanGiftIcon ? (maxRewardCount - 1) : maxRewardCount;
        moreLabel.gameObject.SetActive(false);

        for(int i = 0; i < rewards.Count; i++) {
            RewardDescription reward = rewards[i];
            // The shared clan chest reward is not given its own item, because the clan gift icon
            // already stands for it. The clan-only variant is still shown.
            if(reward.rewardType == Reward.Type.SENDER_AND_CLAN_SHARED_CLAN_CHEST) {
                continue;
            }

            RewardItemController rewardItem = rewardItemPool.GetObject<RewardItemController>();
            rewardItem.genericBackground.sprite = defaultRewardBackground;

            // Only the first sorted reward can take the large slot. If index 0 is skipped above,
            // no reward fills it.
            if(i == 0 && !hasClanGiftIcon) {
                rewardItem.Setup(reward, new RewardItemController.RewardDisplayStyle(
                    owned: false,
                    showAmount: true,
                    amountAsDetail: false
                ));

                rewardItem.SetSize(largeRewardItemHeight);
                rewardItem.transform.SetParent(largeRewardItemContainer.transform, false);
            } else {
                rewardItem.Setup(reward, new RewardItemController.RewardDisplayStyle(
                    owned: false,
                    showAmount: false,
                    amountAsDetail: false
                ));

                rewardItem.SetSize(rewardItemHeight);
                rewardItem.transform.SetParent(rewardLayoutGroup.transform, false);
            }

            rewardItems.Add(rewardItem);
            // Placing stops once the cap is reached, and "more" is shown then even if no rewards
            // remain. For example, 5 rewards without a clan icon give one large item, two small
            // ones, and the label.
            if(rewardItems.Count >= remainingRewardCount) {
                moreLabel.gameObject.SetActive(true);
                break;
            }
        }
    }

    /// <summary>
    /// Hidden when the product's title is drawn in its background, unless forced. The gradient
    /// preset is cleared first so the per-vertex gradient takes effect.
    /// </summary>
    public void UpdateTitle(bool forceShow = false) {
        if(!product.titleInBackground || forceShow) {
            name.text = product.productName;

            var titleTopColor = ColorUtility.CreateFromRGBInt(product.titleTopColor);
            var titleBottomColor = ColorUtility.CreateFromRGBInt(product.titleBottomColor);
            name.colorGradientPreset = null;
            name.colorGradient = new TMPro.VertexGradient(titleTopColor, titleTopColor, titleBottomColor, titleBottomColor);
            name.gameObject.SetActive(true);
        } else {
            name.gameObject.SetActive(false);
        }
    }

    public void OnViewDetails() {
        KrakenScreenController.Instance.ShowDialog<StoreItemContentsDialogController>(this.product, this.listing);
    }

    /// <summary>
    /// Bumps the load version, clears the background and cost, and destroys every reward item
    /// rather than returning it.
    /// </summary>
    public override void StoreForReuse() {
        backgroundLoadVersion++;
        background.overrideSprite = null;
        cost.text = "…";

        foreach(RewardItemController rewardItem in rewardItems) {
            rewardItem.Destroy();
        }

        rewardItems.Clear();
    }

}
