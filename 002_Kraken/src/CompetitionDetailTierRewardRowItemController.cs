/*
 * Shows one reward tier: a threshold title colored by whether it was collected, a vertical list of
 * reward items drawn from a shared ObjectPool, and a tier icon loaded asynchronously. Setup must
 * provide the pool before UpdateFromInfo runs. UpdateFromInfo calls Clean first to release the
 * previous items and asset queries, then sizes its LayoutElement with the static GetHeight, which
 * the parent row also uses to size itself.
 */
using JALMELIO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompetitionDetailTierRewardRowItemController : MonoBehaviour
{
    /// <summary>
    /// GetHeight example: 3 rewards give 125 + 3 * 95 + 2 * -3 = 404; the negative spacing overlaps
    /// adjacent items by 3, and 0 rewards give 125 + 3 = 128.
    /// </summary>
    public const float BASE_HEIGHT = 125;
    public const float REWARD_ITEM_HEIGHT = 95;
    public const float REWARD_ITEM_SPACING = -3;

    [SerializeField] public Image icon;
    [SerializeField] public TMP_Text title;

    [SerializeField] public VerticalLayoutGroup rewardList;
    [SerializeField] public ItemCountController competitionRewardPrefab;

    [SerializeField] public Color collectedColor;
    [SerializeField] public Color uncollectedColor;

    ObjectPool rewardObjectPool;

    public void Setup(ObjectPool rewardObjectPool)
    {
        this.rewardObjectPool = rewardObjectPool;
    }

    void OnDestroy()
    {
        rewardObjectPool = null;
    }

    public void Clean()
    {
        foreach (Transform child in rewardList.transform)
        {
            var rewardController = child.gameObject.GetComponent<RewardItemController>();
            // Every child of rewardList must carry a RewardItemController; its own Destroy method
            // is called on each one.
            rewardController.Destroy();
        }

        icon.sprite = null;

        AssetStore.Instance.ClearQueriedAssets(this);
    }

    public void UpdateFromInfo(CompetitionReward reward, bool collected)
    {
        Clean();

        title.text = KrakenUtility.FormatDecimal(reward.thresholdMin) + " PTS";
        title.color = collected ? collectedColor : uncollectedColor;

        // create rewards and position in parent panel
        foreach (var r in reward.rewards)
        {
            // Items come from the pool passed to Setup, so that call has to happen before this
            // one.
            var rewardItem = rewardObjectPool.GetObject<RewardItemController>();
            rewardItem.SetSize(REWARD_ITEM_HEIGHT);

            rewardItem.Setup(r, new RewardItemController.RewardDisplayStyle(collected, true));
            rewardItem.transform.SetParent(rewardList.transform, false);
        }

        var layoutElement = GetComponent<LayoutElement>();

        layoutElement.minHeight = GetHeight(reward);
        // Setting preferred equal to min gives the parent layout a fixed height for this tier.
        layoutElement.preferredHeight = layoutElement.minHeight; // height of our sub panel

        // load the packaged tier icon
        AssetStore.Instance.GetAssetAsync<QuestRewardTierDialogAsset>(this, AssetStore.GetAssetName(AssetChannel.QuestRewardTier, "Dialog", reward.properties.assetName), (tierConfig) =>
        {
            // A missing tier config leaves the icon null, as Clean set it.
            if (tierConfig != null)
            {
                icon.sprite = tierConfig.rewardPanelDisplayIcon;
            }
        });
    }

    public static float GetHeight(CompetitionReward reward)
    {
        return BASE_HEIGHT + reward.rewards.Count * REWARD_ITEM_HEIGHT + (reward.rewards.Count - 1) * REWARD_ITEM_SPACING;
    }
}
