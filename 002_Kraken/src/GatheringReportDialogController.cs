/*
 * Fills a report dialog for one finished resource gathering. It shows a success or failure banner
 * with location and player name, an optional notice message, the amount gathered out of the
 * original amount, any dropped rewards and the heroes that took part. Setup takes the gathering
 * and its notice, looks up the resource node, clears rows left from an earlier report and then
 * runs each section builder. Reward and hero rows come from object pools and are tracked in two
 * lists, which Clean empties again on the next Setup and when the dialog is popped. The reward and
 * hero section heights are computed from item counts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO.Extension;
using JALMELIO.Utility;

public class GatheringReportDialogController : CombatReportDialogController
{
    #region Fields/Properties

    private List<RewardItemCellController> rewardItems = new List<RewardItemCellController>();
    private List<BattleReportDialogDragonItemController> dragonItems = new List<BattleReportDialogDragonItemController>();
    private ResourceNode resourceNode;
    /// <summary>
    /// Cached on first use; both are measured from layout values that SetupHeroes later overwrites.
    /// </summary>
    private float? _HeroRowPaddingY = null;
    private float? _HeroRowHeight = null;

    [Header("General")]
    public ScrollRect scrollRect;
    public ObjectPool rewardItemPool;
    public ObjectPool dragonItemPool;

    [Header("Sprites")]
    public Sprite bannerVictorySprite;
    public Sprite bannerDefeatSprite;

    [Header("Banner")]
    public Image bannerBackground;
    public ParticleSystem successParticles;
    public Text bannerText;
    public TMP_Text locationText;
    public TMP_Text usernameText;
    public TMP_Text locationNameText;

    [Header("Description")]
    public GameObject descContainer;
    public TMP_Text descText;

    [Header("Rewards")]
    public LayoutElement rewardContainer;
    public GridLayoutGroup rewardGridView;

    [Header("Resources Gathered")]
    public Image gatheredIcon;
    public TMP_Text gatheredCountText;

    [Header("Heroes")]
    public LayoutElement heroRow;
    public LayoutGroup heroLayout;
    public StatLayoutController heroStatLayout;
    public GameObject dragonContainerFooter;

    private ColorAssetContainer colorAsset
    {
        get { return AssetContainerController.Instance.colorAsset; }
    }

    private float HeroRowPaddingY
    {
        get
        {
            if (!_HeroRowPaddingY.HasValue)
            {
                // heroRow.minHeight still holds its authored value on the first read, so the
                // difference is the padding around a single row; 200 minus a 150 row gives 50.
                // Later reads return the cached 50 even after minHeight changes.
                _HeroRowPaddingY = heroRow.minHeight - HeroRowHeight;
            }
            return _HeroRowPaddingY.Value;
        }
    }

    private float HeroRowHeight
    {
        get
        {
            if (!_HeroRowHeight.HasValue)
            {
                // Row height comes from the pooled template's preferred height rather than from a
                // live row.
                _HeroRowHeight = dragonItemPool.pooledObject.GetComponent<LayoutElement>().preferredHeight;
            }
            return _HeroRowHeight.Value;
        }
    }

    #endregion

    #region BaseDialogController

    public override void Setup(params object[] args)
    {
        // Hidden before the argument check, so the footer is off even when Setup returns early.
        dragonContainerFooter.SetActive(false);

        if (args.Length != 2)
        {
            Logging.LogError("{0}: 2 parameters expected [(ResourceGathering) ResourceGathering, (Notice) notice], got {1}", this.GetLogPrefix(), args.Length);
            return;
        }

        // Arguments are [gathering, notice]; an argument of the wrong type becomes null through
        // as.
        notice = args[1] as Notice;
        gathering = args[0] as ResourceGathering;
        // When the node id is unknown, resourceNode stays null and the banner shows an empty
        // location name.
        Singleton<TechTreeStore>.Instance.techTree.resourceNodes.TryGetValue(gathering.resNodeId, out resourceNode);

        SetUpSite();
        // Clearing before the builders run removes rows left from a previous report shown in this
        // dialog.
        Clean();
        SetupDesc();
        SetupBanner();
        SetupGather();
        SetupRewards();
        SetupHeroes();
    }


    public override void OnPush()
    {
        base.OnPush();

        // The local flag is set right away without waiting for the reply, so pushing the dialog
        // again does not resend the viewed request.
        if (!gathering.viewed)
        {
            CombatManager.ViewGatheringResult(gathering.instanceId, null, KrakenUtility.GetDefaultFailureCallback(null, null, null, true), true);
            gathering.viewed = true;
        }

        // A normalized position of 1 scrolls to the top.
        scrollRect.verticalNormalizedPosition = 1;
    }

    public override void OnPop()
    {
        // Rows are destroyed before the base pop handling runs.
        Clean();

        base.OnPop();
    }

    public override void OnShow()
    {
        if (gathering.IsSuccess)
        {
            successParticles.Play();
        }
    }

    #endregion

    #region Setup

    void Clean()
    {
        foreach (RewardItemCellController item in rewardItems)
        {
            item.Destroy();
        }
        rewardItems.Clear();

        foreach (BattleReportDialogDragonItemController item in dragonItems)
        {
            item.Destroy();
        }
        dragonItems.Clear();
    }

    void SetupBanner()
    {
        if (gathering.IsSuccess)
        {
            bannerBackground.sprite = bannerVictorySprite;
            bannerText.text = "Success!";
        }
        else
        {
            bannerBackground.sprite = bannerDefeatSprite;
            bannerText.text = "Failure";
        }

        locationText.text = KrakenUtility.FormatCoordinate(gathering.x, gathering.y);
        locationNameText.text = resourceNode != null ? resourceNode.name : string.Empty;
        usernameText.text = KrakenUtility.FormatUserName(UserStore.Instance.gameUser.username, GroupStore.Instance.groupId, GroupStore.Instance.groupTag);
    }

    void SetupDesc()
    {
        // With no notice or an empty message the description is hidden; otherwise it is still
        // hidden if color formatting leaves an empty string.
        if (notice == null || string.IsNullOrEmpty(notice.message))
        {
            descContainer.SetActive(false);
            return;
        }

        descText.text = KrakenUtility.FormatColor(notice.message);
        descContainer.SetActive(!string.IsNullOrEmpty(descText.text));
    }

    void SetupGather()
    {
        AssetStore.Instance.GetRewardIconAssetAsync(
            gameObject,
            gathering.RewardType,
            gathering.rewardId,
            SizeVarientSprite.Size.SMALL,
            delegate (Sprite sprite)
            {
                // A null sprite leaves whatever icon was shown before.
                if (sprite != null)
                {
                    gatheredIcon.sprite = sprite;
                }
            },
            true);

        // Shows the gathered amount in the benefit color over the original amount; both are cast
        // to long, so 1234.7 gathered counts as 1234.
        gatheredCountText.text = string.Format(
            "<color=#{0}>{1}</color> / {2}",
            colorAsset.textBenefit.ToHex(),
            KrakenUtility.FormatDecimal((long)gathering.amountGathered),
            KrakenUtility.FormatDecimal((long)gathering.originalAmount));
    }

    void SetupRewards()
    {
        // drops to user
        if (gathering.DroppedRewards != null && gathering.DroppedRewards.Count > 0)
        {
            Transform rewardItemParent = rewardGridView.transform;
            RectTransform rewardGridViewRect = rewardGridView.GetComponent<RectTransform>();

            foreach (CombatLoot drop in gathering.DroppedRewards)
            {
                RewardItemCellController rewardItem = rewardItemPool.GetObject().GetComponent<RewardItemCellController>();
                rewardItem.Setup((Reward)drop, true, colorAsset.textBenefit);
                rewardItem.transform.SetParent(rewardItemParent);

                rewardItems.Add(rewardItem);
            }

            // Grid height for the cell count plus the rect's insets: offsetMax.y is negative for a
            // top inset, so a grid height of 300 with offsetMax.y of -20 and offsetMin.y of 10
            // gives 330.
            rewardContainer.minHeight = rewardGridView.GetHeight(rewardItems.Count) - rewardGridViewRect.offsetMax.y + rewardGridViewRect.offsetMin.y;
            rewardContainer.gameObject.SetActive(true);
        }
        // if empty, just hide it
        else
        {
            rewardContainer.gameObject.SetActive(false);
        }
    }

    void SetupHeroes()
    {
        foreach (CombatHero hero in gathering.heroes.Values)
        {
            BattleReportDialogDragonItemController battleReportDragonItem = dragonItemPool.GetObject().GetComponent<BattleReportDialogDragonItemController>();
            battleReportDragonItem.Setup(hero, true);
            battleReportDragonItem.transform.SetParent(heroLayout.transform);

            dragonItems.Add(battleReportDragonItem);
        }

        heroStatLayout.SetBiome(spot.BiomeName);
        // Stacked rows, spacing between them and fixed padding: three heroes with 150-high rows,
        // 50 padding and vertical padding of 10 give 3×150 + 50 + 10×2 = 520. HeroRowPaddingY is
        // read before this assignment, so the cached padding comes from the authored height.
        heroRow.minHeight = (gathering.heroes.Count * HeroRowHeight) + HeroRowPaddingY + (heroLayout.padding.vertical * (gathering.heroes.Count - 1));
        heroRow.gameObject.SetActive(true);
    }

    #endregion
}
