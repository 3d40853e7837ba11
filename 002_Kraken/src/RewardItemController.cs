/*
 * Shows one reward as a large icon, an amount with an "x" prefix and an optional detail text.
 * Per-type icon placement comes from style entries set in the inspector. The Setup overloads turn
 * a RewardDescription, a Reward or an int amount into the string form used by the last Setup. That
 * Setup resets the visuals, requests the icon asynchronously and applies a RewardDisplayStyle,
 * using DEFAULT when none is given. SetSize scales the whole item so that its LayoutElement
 * preferred width matches a requested size.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RewardItemController : PoolableObject
{
    /// <summary>
    /// Inspector entry that overrides the icon transform and the generic background for one reward
    /// type. Only the first entry that matches a type is applied.
    /// </summary>
    [System.Serializable]
    public class RewardTypeStyleModification
    {
        public Reward.Type rewardType;
        public bool useGenericBackground;
        public Vector3 iconPosition = Vector3.zero;
        public Vector3 iconScale = Vector3.one;
    }

    /// <summary>
    /// Options for Setup: owned picks the owned gradient for the amount, and showAmount turns the
    /// amount text on or off. amountAsDetail moves the amount into the detail line when the reward
    /// has no value text.
    /// </summary>
    public class RewardDisplayStyle
    {
        /// <summary>
        /// Shared instance; Setup does not modify the style it receives.
        /// </summary>
        public static readonly RewardDisplayStyle DEFAULT = new RewardDisplayStyle(false, true, false);

        public bool owned;
        public bool showAmount;
        public bool amountAsDetail;

        public RewardDisplayStyle(bool owned = false, bool showAmount = true, bool amountAsDetail = false)
        {
            this.owned = owned;
            this.showAmount = showAmount;
            this.amountAsDetail = amountAsDetail;
        }
    }

    [Header("Layout")]
    public Image genericBackground;
    public Image icon;
    public TMP_Text amount;
    public GameObject detailContainer;
    public TMP_Text detail;

    public RewardTypeStyleModification[] styleModifications;

    /// <summary>
    /// A negative rich-text size offset makes the "x" prefix smaller than the digits, giving for
    /// example &lt;size=-8&gt;x&lt;/size&gt;120.
    /// </summary>
    private static readonly float AMOUNT_TEXT_SIZE_DIFF = 8.0f;

    public void Setup(RewardDescription rewardDescription, RewardDisplayStyle style = null)
    {
        this.Setup(rewardDescription.rewardType, rewardDescription.rewardAssetId, rewardDescription.countText, style);
    }

    public void Setup(Reward reward, RewardDisplayStyle style = null)
    {
        this.Setup(reward.rewardType, reward.rewardId, reward.amount, style);
    }

    public void Setup(Reward.Type rewardType, int rewardId, int rewardAmount, RewardDisplayStyle style = null)
    {
        var amountText = KrakenUtility.FormatDecimal(rewardAmount);

        this.Setup(rewardType, rewardId, amountText, style);
    }

    public void Setup(Reward.Type rewardType, int rewardId, string rewardAmount, RewardDisplayStyle style = null)
    {
        if (style == null)
        {
            style = RewardDisplayStyle.DEFAULT;
        }

        // The icon stays hidden until the async callback delivers a non-null sprite, so a missing
        // asset shows no image.
        this.genericBackground.gameObject.SetActive(false);
        this.icon.transform.localScale = Vector3.one;
        this.icon.transform.localPosition = Vector3.zero;
        this.icon.gameObject.SetActive(false);

        AssetStore.Instance.GetRewardIconAssetAsync(
            gameObject,
            rewardType,
            rewardId,
            SizeVarientSprite.Size.LARGE,
            sprite => { 
                if(sprite != null)
                {
                    this.icon.sprite = sprite;
                    this.icon.gameObject.SetActive(true);
                }
            }
        );

        var rewardText = Reward.GetValue(rewardType, rewardId);
        var showAmount = style.showAmount;

        // Example: with amountAsDetail set, an empty value text and amount "5", the detail
        // container shows "5" and the amount field is cleared.
        if (style.amountAsDetail && string.IsNullOrEmpty(rewardText))
        {
            rewardText = rewardAmount;
            showAmount = false;
        }

        this.detail.text = rewardText;
        this.detailContainer.SetActive(!string.IsNullOrEmpty(rewardText));

        if (showAmount)
        {
            this.amount.text = string.Format("<size={0}>x</size>{1}", -AMOUNT_TEXT_SIZE_DIFF, rewardAmount);
        }
        else
        {
            this.amount.text = string.Empty;
        }

        if (style.owned)
        {
            this.amount.colorGradientPreset = SingletonBehaviour<AssetContainerController>.Instance.colorAsset.rewardOwned;
        }
        else
        {
            this.amount.colorGradientPreset = SingletonBehaviour<AssetContainerController>.Instance.colorAsset.blueGradient;
        }

        // Scale and position were reset above, so types with no matching entry keep the defaults.
        foreach (var mod in this.styleModifications)
        {
            if (mod.rewardType == rewardType)
            {
                if (mod.useGenericBackground)
                {
                    this.genericBackground.gameObject.SetActive(true);
                }

                this.icon.transform.localScale = mod.iconScale;
                this.icon.transform.localPosition = mod.iconPosition;

                break;
            }
        }
    }

    public override bool Destroy()
    {
        AssetStore.Instance.ClearQueriedAssets(gameObject);

        return base.Destroy();
    }

    public void SetSize(float dimension)
    {
        var layout = this.GetComponent<LayoutElement>();
        // Example: a preferredWidth of 100 and a dimension of 80 give a uniform scale of 0.8.
        var regionScale = dimension / layout.preferredWidth;

        this.transform.localScale = new Vector3(regionScale, regionScale, regionScale);
    }
}
