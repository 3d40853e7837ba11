/*
 * Shows the player's dragons as a carousel of pages, with an abilities/stats tab, a relics tab and
 * a feeding tab for the hero on the visible page. OnShow subscribes to the hero, item and
 * attribute stores and calls ReloadDragons. ReloadDragons rebuilds the sorted hero list, reuses or
 * recreates the carousel items, picks a target page and forces OnDragonPageUpdated. That refresh
 * fills the header, rank shards, timers, tabs and badges. Every panel reads CurrentUserHero,
 * derived from _initialUserHero, visiblePageIndex and userHeroes. Hatch, rank, tier and feed
 * actions go through HeroService, and OnHide undoes the subscriptions and returns the pooled
 * items.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using JALMELIO.Utility;
using JALMELIO.Observation;
using JALMELIO.Extension;
using Kraken.AnimationExtentions;
using Newtonsoft.Json.Linq;

public class DragonSpireDialogController : KrakenDialogController
{
    /// <summary>
    /// Which content tab OnShow turns on. It is set through the third Setup argument and defaults
    /// to ABILITIES.
    /// </summary>
    public enum Tab
    {
        ABILITIES,
        RELICS,
        FEEDING
    }

    /// <summary>
    /// Queued per hero type in pendingHeroTierOrRankUpdates by ReloadDragons, and used to pick the
    /// completion sound in PlayDragonEvolveOrTierEffects. When rank and tier both rise in one
    /// reload, TIERED_UP is chosen.
    /// </summary>
    public enum HeroUpdateType
    {
        TIERED_UP = 0,
        RANKED_UP
    }

    /// <summary>
    /// Sentinel for justHatchedHeroType meaning no item should be set up in its just-hatched form;
    /// ReloadDragons resets the field to it after every rebuild.
    /// </summary>
    private const int NO_HERO_TYPE_HATCHED = -1;
    /// <summary>
    /// Sentinel for min/maxActionablePageIndex when no hero in userHeroes reports IsActionable.
    /// Both the initial page jump and the page-button badges check for it before comparing indices.
    /// </summary>
    private const int NO_ACTIONABLE_PAGE = -1;

    #region UI References
    [Header("Top")]
    public TextMeshProUGUI dragonNameText;
    public TextMeshProUGUI levelText;
    public TextMeshProUGUI experienceText;
    public TextMeshProUGUI experienceNeededText;
    public ProgressBarStyleController experienceProgressBar;
    public Image tierIcon;
    public Button defenderButton;
    public GameObject defenderAssignedLabel;

    [Header("Carousel")]
    public CanvasGroup dialogLockGroup;
    public CanvasGroup scrollRectLockGroup;
    [Space]
    public ScrollViewController carousel;
    public ObjectPool dragonItemPool;
    public Button previousButton;
    public GameObject previousButtonBadge;
    public Button nextButton;
    public GameObject nextButtonBadge;
    public Button hatchButton;
    public TextMeshProUGUI hatchText;

    [Space]
    public Transform portalCameraTransform;
    /// <summary>
    /// Evaluated at twice the absolute scroll deviation; the result scales how far the portal
    /// camera pulls back along -Z, at 70 units per unit of curve value.
    /// </summary>
    public AnimationCurve cameraMoventCurve;
    public ParticleSystem evolveParticleEffect;
    public ParticleSystem feedParticleEffect;

    [Header("Tabs")]
    public Toggle statsToggle;
    public Toggle relicToggle;
    public Toggle feedingToggle;

    [Header("Content Headers")]
    public CanvasGroup contentPanel;

    [Header("Stats Panel")]
    public GameObject statsPanel;
    public GameObject statsPanelBadge;
    public Image shardIcon;
    public TextMeshProUGUI rankText;
    public TextMeshProUGUI rankProgressText;
    public ProgressBarStyleController rankProgressBar;
    public ButtonStyleController rankButton;
    public GameObject rankBadge;
    public ProgressBarTimerDriver rankUpTimerDriver;
    public ButtonStyleTimerDriver rankSpeedupButton;
    public ObjectPool abilityItemPool;
    public LayoutGroup abilityLayout;
    public TextMeshProUGUI dragonType;
    public TextMeshProUGUI attackBonus;
    public TextMeshProUGUI maxTierText;

    [Header("Relic Panel")]
    public GameObject relicPanel;
    public ObjectPool relicItemPool;
    public LayoutGroup relicLayout;
    public GameObject relicPanelBadge;
    public ButtonStyleController evolveButton;
    public ProgressBarTimerDriver evolveProgressBar;
    public ButtonStyleTimerDriver evolveSpeedupButton;

    [Header("Feeding Panel")]
    public GameObject feedingPanel;
    public GameObject feedingPanelBadge;
    public ButtonStyleController feedButton;
    public ObjectPool foodItemPool;
    public LayoutGroup foodList;
    public TextMeshProUGUI totalFoodXpText;
    public TextMeshProUGUI noMoreFoodText;

    [Header("Tray")]
    public DialogTrayStateController trayController;
    public DragonActionContextTray contextTray;
    #endregion

    [Header("3D Dragons")]
    public Color ambientLight = new Color(253.0f / 255.0f, 214.0f / 255.0f, 50.0f / 255.0f);

    /// <summary>
    /// True while this dialog holds the conversation overlay paused. Each path that resumes the
    /// overlay clears the flag, so one pause is matched by one resume.
    /// </summary>
    private bool blockingConversations;

    #region UI Elements
    private List<DragonSpireDialogDragonItemController> dragonItems = new List<DragonSpireDialogDragonItemController>();
    private List<DragonSpireDialogRelicItemController> relicItems = new List<DragonSpireDialogRelicItemController>();
    private List<DragonSpireDialogAbilityItemController> abilityItems = new List<DragonSpireDialogAbilityItemController>();
    private List<DragonSpireDialogFoodItemController> foodItems = new List<DragonSpireDialogFoodItemController>();
    #endregion

    #region State
    /// <summary>
    /// Index into both userHeroes and dragonItems for the page on screen. It is -1 until the first
    /// page update, and an out-of-range value makes CurrentUserHero and CurrentDragonItem return
    /// null.
    /// </summary>
    private int visiblePageIndex = -1;
    /// <summary>
    /// True only inside ForceDragonPageUpdate, so that OnDragonPageUpdated refreshes everything
    /// even when the page index did not change.
    /// </summary>
    private bool forcePageUpdate;
    /// <summary>
    /// Amount of each food the player has selected. OnFoodValueChanged keeps totalFoodXp in step
    /// with it, and the whole map is passed to HeroService.FeedHero.
    /// </summary>
    private Dictionary<DragonFoodCounterUnit, int> dragonFoodAmount = new Dictionary<DragonFoodCounterUnit, int>();
    private int totalFoodXp;
    private List<UserHero> userHeroes = new List<UserHero>();
    /// <summary>
    /// Hero types whose rank or tier rose between two ReloadDragons calls. The map is cleared at
    /// the end of each reload, so only the entry for the hero shown before the reload gets its
    /// effect played.
    /// </summary>
    private Dictionary<int, HeroUpdateType> pendingHeroTierOrRankUpdates = new Dictionary<int, HeroUpdateType>();
    private Tab tabToOpenOnShow;
    private int justHatchedHeroType = NO_HERO_TYPE_HATCHED;
    /// <summary>
    /// Hero passed to Setup. It overrides the page-based hero until the first ReloadDragons, which
    /// uses it to choose the starting page and then sets it to null.
    /// </summary>
    private UserHero _initialUserHero;
    /// <summary>
    /// When true, the first reload opens on the lowest actionable page instead of the Setup hero's
    /// page; the reload clears it afterwards, so later reloads keep the current hero.
    /// </summary>
    private bool jumpToActionablePage = true;
    private int minActionablePageIndex = NO_ACTIONABLE_PAGE;
    private int maxActionablePageIndex = NO_ACTIONABLE_PAGE;
    private float heroXpBonus = 1.0f;
    #endregion

    /// <summary>
    /// Transforms of the dragon items in page order, handed to the carousel; HardResetDragonItems
    /// and CleanDragonItems keep it parallel to dragonItems.
    /// </summary>
    private readonly List<Transform> pages = new List<Transform>();

    /// <summary>
    /// Resolves the hero every panel reads. It returns the Setup hero while that is still set,
    /// otherwise the hero at visiblePageIndex. It returns null when the index is out of range, for
    /// example -1 before the first page update.
    /// </summary>
    private UserHero CurrentUserHero
    {
        get
        {
            if (_initialUserHero != null)
            {
                return _initialUserHero;
            }
            else if (visiblePageIndex >= 0 && visiblePageIndex < userHeroes.Count)
            {
                return userHeroes[visiblePageIndex];
            }
            else
            {
                return null;
            }
        }
    }

    private HeroTier CurrentHeroTier
    {
        get
        {
            if (CurrentUserHero == null)
            {
                return null;
            }
            else
            {
                return CurrentUserHero.HeroTier;
            }
        }
    }

    private HeroRank CurrentHeroRank
    {
        get
        {
            if (CurrentUserHero == null)
            {
                return null;
            }
            else
            {
                return CurrentUserHero.HeroRank;
            }
        }
    }

    /// <summary>
    /// Unlike CurrentUserHero this uses visiblePageIndex alone and ignores the Setup hero.
    /// </summary>
    private DragonSpireDialogDragonItemController CurrentDragonItem
    {
        get
        {
            if (visiblePageIndex >= 0 && visiblePageIndex < dragonItems.Count)
            {
                return dragonItems[visiblePageIndex];
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Accepts one to three arguments: the hero to open on, whether to jump to the first actionable
    /// page, and the tab to open. A wrong count is only logged, and whichever arguments are present
    /// are still read.
    /// </summary>
    public override void Setup(params object[] args)
    {
        int minExpectedArgs = 1, maxExpectedArgs = 3;
        if (args.Length < minExpectedArgs || args.Length > maxExpectedArgs)
        {
            Logging.LogError("{0}: {1} or {2} parameters expected [(UserHero) selectedUserHero, (bool) jumpToDragonEggPage = true, (Tab) tabToOpen = Tab.ABILITIES], got {3}", Logging.GetLogPrefix(this), minExpectedArgs, maxExpectedArgs, args.Length);
        }

        this._initialUserHero = (UserHero)args[0];
        // Example: Setup(hero) gives jump = true and ABILITIES, while Setup(hero, false,
        // Tab.FEEDING) opens the feeding tab on that hero's own page.
        this.jumpToActionablePage = (args.Length > 1) ? (bool)args[1] : true;
        this.tabToOpenOnShow = (args.Length > 2) ? (Tab)args[2] : Tab.ABILITIES;
    }

    /// <summary>
    /// Subscribes before the first reload so store changes during the dialog's lifetime reach it;
    /// OnHide removes the same callbacks. Rank-up and tier-up toasts are disabled while the dialog
    /// is open, and the dialog plays its own effects for those rises.
    /// </summary>
    public override void OnShow()
    {
        HeroStore.Instance.userHeroes.Observe(ReloadDragons);
        HeroStore.Instance.heroTierTimers.Observe(OnDragonTimerUpdate);
        HeroStore.Instance.heroRankTimers.Observe(OnDragonTimerUpdate);
        // Rank timers drive two handlers: the timer widgets, and the shard bar, whose end value
        // changes while a rank timer runs.
        HeroStore.Instance.heroRankTimers.Observe(UpdateRankShards);
        ItemStore.Instance.userItems.Observe(ReloadRelicItems);
        ItemStore.Instance.userItems.Observe(ReloadDragonFood);
        AttributeStore.Instance.attributes.ObserveKey(AttributeKey.HERO_EXPERIENCE_BONUS, OnHeroXpBonusUpdated);
        KrakenScreenController.Instance.toastOverlay.DisableCategory(ToastType.HeroRankedUp);
        KrakenScreenController.Instance.toastOverlay.DisableCategory(ToastType.HeroTieredUp);
        // Kills any fade left from an earlier showing and makes the content fully visible and
        // clickable. OnDragonPageUpdated fades it out later if the hero is not active.
        contentPanel.DOKill();
        contentPanel.alpha = 1;
        contentPanel.blocksRaycasts = true;

        // Turns on the requested tab's toggle; any unexpected value falls back to the abilities
        // tab.
        switch (tabToOpenOnShow)
        {
            case Tab.ABILITIES:
                statsToggle.isOn = true;
                break;
            case Tab.RELICS:
                relicToggle.isOn = true;
                break;
            case Tab.FEEDING:
                feedingToggle.isOn = true;
                break;
            default:
                statsToggle.isOn = true;
                break;
        }

        // Runs before ReloadDragons. If no food items exist yet, it only zeroes the total and
        // disables the feed button through UpdateTotalFoodXpUI.
        RefreshHeroXpBonus();
        ReloadDragons();
        base.OnShow();
    }

    /// <summary>
    /// Undoes what OnShow set up: removes each observation, re-enables the hero toasts, stops
    /// coroutines, resumes a conversation this dialog paused, and returns all pooled items and
    /// queried assets.
    /// </summary>
    public override void OnHide()
    {
        HeroStore.Instance.userHeroes.RemoveObservation(ReloadDragons);
        HeroStore.Instance.heroTierTimers.RemoveObservation(OnDragonTimerUpdate);
        HeroStore.Instance.heroRankTimers.RemoveObservation(OnDragonTimerUpdate);
        HeroStore.Instance.heroRankTimers.RemoveObservation(UpdateRankShards);
        ItemStore.Instance.userItems.RemoveObservation(ReloadRelicItems);
        ItemStore.Instance.userItems.RemoveObservation(ReloadDragonFood);
        AttributeStore.Instance.attributes.RemoveObservationOnKey(AttributeKey.HERO_EXPERIENCE_BONUS, OnHeroXpBonusUpdated);
        KrakenScreenController.Instance.toastOverlay.EnableCategory(ToastType.HeroRankedUp);
        KrakenScreenController.Instance.toastOverlay.EnableCategory(ToastType.HeroTieredUp);
        // StopAllCoroutines can cut short the hatch celebration before its delayed resume. The
        // blockingConversations check right after resumes the overlay in that case.
        StopAllCoroutines();
        if (blockingConversations)
        {
            KrakenScreenController.Instance.conversationOverlayController.ResumeConversation();
            blockingConversations = false;
        }
        trayController.Clean();
        contextTray.Clean();
        CleanRelicItems();
        CleanDragonItems();
        ClearFoodItems();
        assetStore.ClearQueriedAssets(this);
        base.OnHide();
    }

    private void OnHeroXpBonusUpdated(object oldVal, object newVal)
    {
        RefreshHeroXpBonus();
    }

    /// <summary>
    /// Rebuilds totalFoodXp from scratch. Each food item re-evaluates its XP for the current hero's
    /// biome, and the items' SelectedFoodXp values are summed. With no current tier the total stays
    /// 0. Example: two items reporting 30 and 50 selected XP give 80.
    /// </summary>
    private void RefreshHeroXpBonus()
    {
        // Update total food XP
        totalFoodXp = 0;

        if (CurrentHeroTier != null)
        {
            // Iterate over all food items and account for XP differences
            IndexedAttributeTarget[] targets = new IndexedAttributeTarget[] { new IndexedAttributeTarget() { target = AttributeTarget.PER_HERO_BIOME, index = CurrentHeroTier.biome } };
            foreach (DragonSpireDialogFoodItemController foodItem in foodItems)
            {
                foodItem.OnHeroXpBonusUpdated(targets);
                totalFoodXp += foodItem.SelectedFoodXp;
            }
        }

        UpdateTotalFoodXpUI();
    }

    /// <summary>
    /// Feeds the current hero with the whole selection map. The eating animation starts at once
    /// only if the item on the visible page shows that same hero type. The success callback clears
    /// the selection and stops the animation.
    /// </summary>
    public void OnFeedButtonClicked()
    {
        UserHero userHero = CurrentUserHero;
        if (userHero == null)
        {
            return;
        }

        // The item is captured now, so the callback stops the animation on this item even if the
        // page changes before the response arrives.
        DragonSpireDialogDragonItemController dragonItem = dragonItems[visiblePageIndex];
        if (dragonItem.UserHeroTypeId == userHero.heroType)
        {
            dragonItem.Eat(true);
        }

        HeroService.FeedHero(this.gameObject, userHero.heroType, dragonFoodAmount, () =>
        {
            dragonFoodAmount.Clear();
            dragonItem.Eat(false);
        });
    }

    /// <summary>
    /// Handles tab toggle changes and is also called from OnDragonPageUpdated with whether the hero
    /// is active. Badges always update. Panels are switched and reloaded only when active is true,
    /// so a toggle turning off, or an inactive hero, leaves the panels as they were.
    /// </summary>
    public void OnTabClicked(bool active)
    {
        UpdateTabBadging();

        if (active)
        {
            statsPanel.SetActive(statsToggle.isOn);
            relicPanel.SetActive(relicToggle.isOn);
            feedingPanel.SetActive(feedingToggle.isOn);

            if (statsToggle.isOn)
            {
                ReloadAbilityItems();
            }
            else if (relicToggle.isOn)
            {
                // Runs when the disabled evolve button is pressed. It reports the most specific
                // reason it finds: missing relics first, then another rank/tier timer running,
                // else a generic message.
                evolveButton.SetUnactionableAction(() =>
                {
                    string message = "Cannot evolve dragon right now. Please try again later.";

                    if (!CurrentUserHero.CanTierUp())
                    {
                        message = "Equip all relics to evolve.";
                    }
                    else if (HeroStore.Instance.IsProgressTimerRunning())
                    {
                        message = "Another dragon is currently ranking/evolving. You can only rank/evolve one dragon at a time.";
                    }

                    KrakenScreenController.Instance.ShowAlertModal("Cannot Evolve", message);
                });
                ReloadRelicItems();
            }
            else if (feedingToggle.isOn)
            {
                // The feed button is disabled whenever totalFoodXp is 0 (see UpdateTotalFoodXpUI),
                // which is the case this alert explains.
                feedButton.SetUnactionableAction(() =>
                {
                    KrakenScreenController.Instance.ShowAlertModal("Cannot Feed Dragon", "No food amount selected to feed the dragon.");
                });
                ReloadDragonFood();
            }
        }
    }

    /// <summary>
    /// Moves the context tray into HIGHLIGHT. Once the transition ends, the tray is filled for the
    /// current hero and the evolve button is disabled; OnTrayCancelled re-evaluates it.
    /// </summary>
    public void OnTierUpClicked()
    {
        trayController.BeginTransition(DialogTrayStateController.State.HIGHLIGHT, () =>
            {
                KrakenScreenController.Instance.toastOverlay.DismissCategory(ToastType.HeroTieredUp);
                contextTray.SetupTierUp(CurrentUserHero);
                evolveButton.Actionable = false;
            }
        );
    }

    /// <summary>
    /// Requests tier heroTier + 1 for the current hero. On success the evolve button stays disabled
    /// and the tab badges are recomputed from the new state.
    /// </summary>
    public void OnTierUpConfirmed()
    {
        UserHero userHero = CurrentUserHero;
        HeroService.HeroTierStart(this.gameObject, userHero.heroType, userHero.heroTier + 1, () =>
        {
            evolveButton.Actionable = false;
            UpdateTabBadging();
        });
    }

    /// <summary>
    /// Same flow as OnTierUpClicked, but for rank-up; the rank button's state is left to
    /// ReloadDragonTimers.
    /// </summary>
    public void OnRankUpClicked()
    {
        trayController.BeginTransition(DialogTrayStateController.State.HIGHLIGHT, () =>
            {
                KrakenScreenController.Instance.toastOverlay.DismissCategory(ToastType.HeroRankedUp);
                contextTray.SetupRankUp(CurrentUserHero);
            }
        );
    }

    public void OnRankUpConfirmed()
    {
        UserHero userHero = CurrentUserHero;
        // Requests rank heroRank + 1. The store's rank-timer observation then refreshes the timer
        // widgets and shard bar.
        HeroService.HeroRankStart(this.gameObject, userHero.heroType, userHero.heroRank + 1);
    }

    /// <summary>
    /// Evolve needs the hero's own tier-up condition and no rank or tier timer running for any
    /// dragon. With no current hero, the button keeps its previous state.
    /// </summary>
    public void UpdateEvolveButtonActionableState()
    {
        UserHero userHero = CurrentUserHero;
        if (userHero != null)
        {
            bool actionable = userHero.CanTierUp() && !HeroStore.Instance.IsProgressTimerRunning();
            evolveButton.Actionable = actionable;
        }
    }

    /// <summary>
    /// Hides the tray, cleaning it once the transition ends, and restores the evolve button that
    /// OnTierUpClicked disabled. ReloadDragonTimers also calls this to close any open tray when a
    /// timer starts.
    /// </summary>
    public void OnTrayCancelled()
    {
        trayController.BeginTransition(DialogTrayStateController.State.HIDDEN, contextTray.Clean);
        UpdateEvolveButtonActionableState();
    }

    public void OnDragonListButtonClicked()
    {
        KrakenScreenController.Instance.ShowDialog<DragonListDialogController>();
    }

    /// <summary>
    /// Blocks dialog input and raycasts to the scroll rect, so the page cannot change while a hatch
    /// is in flight. ReleaseCarousel reverses all three settings.
    /// </summary>
    public void LockCarousel()
    {
        dialogLockGroup.interactable = false;
        scrollRectLockGroup.interactable = false;
        scrollRectLockGroup.blocksRaycasts = false;
    }

    public void ReleaseCarousel()
    {
        dialogLockGroup.interactable = true;
        scrollRectLockGroup.interactable = true;
        scrollRectLockGroup.blocksRaycasts = true;
    }

    /// <summary>
    /// Fills the rank shard bar and the hatch label for the current hero. This method does not
    /// null-check it, so callers need a hero in view. Without a rank timer, the bar spans
    /// rankShardsStart to RankShardsEnd. While a rank timer runs, the next rank counts as gained,
    /// so the range runs from RankShardsEnd to the requirement for rank heroRank + 2. A null end
    /// shows MAX.
    /// </summary>
    public void UpdateRankShards()
    {
        UserHero userHero = CurrentUserHero;
        int rankStart = 0;
        int? rankEnd = null;
        bool rankTimerRunning = HeroStore.Instance.heroRankTimers.ContainsKey(userHero.heroType);
        if (!rankTimerRunning)
        {
            rankStart = userHero.rankShardsStart;
            rankEnd = userHero.RankShardsEnd;
        }
        else
        {
            rankStart = userHero.RankShardsEnd ?? 0;
            // Example: at rank 3 with a rank timer running, the bar starts at RankShardsEnd and
            // ends at the shard requirement for rank 5.
            rankEnd = HeroRank.GetShardsRequiredForRank(CurrentUserHero.heroType, userHero.heroRank + 2);
        }

        if (rankEnd != null)
        {
            // Shards collected inside the range, clamped so a count below the start shows 0.
            // Example: start 10, end 30 and 18 shards give 8/20, leaving 12 to collect.
            int remainingShards = Mathf.Max(0, userHero.shards - rankStart);
            // rankEnd is set inside this branch, so totalRankShards always has a value and the
            // .Value reads below cannot throw.
            int? totalRankShards = rankEnd == null ? null : rankEnd - rankStart;

            // Active heroes show the progress bar, and the hatch label fades out. Other heroes
            // keep the label at full opacity with a summon, locked or shards-needed message.
            if (userHero.active)
            {
                rankProgressText.text = string.Format("{0}/{1}", remainingShards, totalRankShards);
                rankProgressBar.Setup(totalRankShards.Value);
                rankProgressBar.SetProgress(remainingShards);
                hatchText.DOComplete();
                hatchText.DOFade(0, 0.15f);
            }
            else
            {
                hatchText.DOComplete();
                hatchText.alpha = 1;
                string missingShardsText = "TAP TO SUMMON!";

                // A hero that cannot hatch gets LOCKED when not unlocked, a plural count when more
                // than one shard is missing, and the singular form otherwise.
                if (!userHero.active && !userHero.CanHatch())
                {
                    int? remainingHatchShards = totalRankShards == null ? null : (int?)(totalRankShards.Value - remainingShards);
                    if (!userHero.unlocked)
                    {
                        missingShardsText = "LOCKED!";
                    }
                    else if (remainingHatchShards != null && remainingHatchShards > 1)
                    {
                        missingShardsText = string.Format("{0} MORE SHARDS TO HATCH!", remainingHatchShards);
                    }
                    else
                    {
                        missingShardsText = string.Format("{0} MORE SHARD TO HATCH!", remainingHatchShards);
                    }
                }
                hatchText.AnimateTextPop(missingShardsText);
            }

            // Shards still missing for the next rank, captured for the alert. With the example
            // above this is 12, giving "Collect 12 more shards to rank up."
            int? remainingShards2 = (totalRankShards == null) ? null : (int?)(totalRankShards.Value - remainingShards);
            rankButton.SetUnactionableAction(() =>
            {
                string message = "Cannot rank up at the moment. Please try again later.";

                if (!userHero.CanRankUp())
                {
                    message = string.Format("Collect {0} more {1} to rank up.", remainingShards2, remainingShards2 == 1 && remainingShards2.HasValue ? "shard" : "shards");
                }
                else if (HeroStore.Instance.IsProgressTimerRunning())
                {
                    message = "Another dragon is currently ranking/evolving. You can only rank/evolve one dragon at a time.";
                }

                // The alert's icon is loaded asynchronously as this hero type's rank asset.
                KrakenScreenController.Instance.ShowAlertModalAsync("Cannot Rank Up", message, (caller, OnIconUpdate) =>
                {
                    assetStore.GetHeroRankAssetAsync(this, userHero.heroType, OnIconUpdate);
                }, null);
            });
        }
        else
        {
            // A null end means no further rank, so the bar is shown full.
            rankProgressText.text = "MAX";
            rankProgressBar.Setup(1);
            rankProgressBar.SetProgress(1);
        }
    }

    /// <summary>
    /// Starts a hatch. ReloadDragons is unobserved so store changes during the request do not
    /// rebuild the carousel; the carousel is locked and conversations are paused. The first
    /// response hides the hatch button and plays the animation. The final response unlocks, resumes
    /// conversations, restores the observation and reloads.
    /// </summary>
    public void OnDragonHatchButtonClicked()
    {
        UserHero userHero = CurrentUserHero;
        // Uses the carousel's own current page rather than visiblePageIndex to pick the item that
        // animates.
        DragonSpireDialogDragonItemController dragonItem = dragonItems[carousel.currentPage];

        ObserverCallback onInitialResponse = () =>
        {
            hatchButton.gameObject.SetActive(false);
            // Play hatch animation
            dragonItem.HatchDragon();
        };

        System.Action<JObject, string> onFinalResponse = (data, message) =>
        {
            ReleaseCarousel();
            if (blockingConversations)
            {
                KrakenScreenController.Instance.conversationOverlayController.ResumeConversation();
                blockingConversations = false;
            }
            HeroStore.Instance.userHeroes.Observe(ReloadDragons);
            ReloadDragons();
        };

        HeroStore.Instance.userHeroes.RemoveObservation(ReloadDragons);
        this.LockCarousel();
        if (!blockingConversations)
        {
            KrakenScreenController.Instance.conversationOverlayController.PauseConversation();
            blockingConversations = true;
        }

        HeroService.HeroHireStart(this.gameObject, userHero.heroType, onInitialResponse, onFinalResponse);
    }

    /// <summary>
    /// Restores the observation and reloads with justHatchedHeroType set, so the hatched hero's
    /// item is set up in its just-hatched form; ReloadDragons then resets the field. Conversations
    /// resume only after the celebration delay.
    /// </summary>
    public void OnDragonHatchAnimationComplete()
    {
        ReleaseCarousel();
        HeroStore.Instance.userHeroes.Observe(ReloadDragons);
        justHatchedHeroType = CurrentUserHero.heroType;
        ReloadDragons();
        StartCoroutine(OnDragonHatchCelebrationComplete());
    }

    /// <summary>
    /// Waits 1.5 seconds of scaled game time, then resumes conversations unless another path
    /// already did.
    /// </summary>
    public IEnumerator OnDragonHatchCelebrationComplete()
    {
        yield return new WaitForSeconds(1.5f);

        if (blockingConversations)
        {
            KrakenScreenController.Instance.conversationOverlayController.ResumeConversation();
            blockingConversations = false;
        }
    }

    /// <summary>
    /// Receives a page and its fractional scroll offset. Item visibility and the camera update on
    /// every call. The full refresh runs only when the page changes or forcePageUpdate is set.
    /// </summary>
    public void OnDragonPageUpdated(int page, float deviation)
    {
        assetStore.ClearQueriedAssets(this);

        // Items within 1.5 pages of the scroll position stay visible, so the current page and its
        // neighbours render. Example: page 2 with deviation 0.3 is position 2.3, so items 1, 2 and
        // 3 show (distances 1.3, 0.3, 0.7) and item 4 (1.7) does not.
        for (int i = dragonItems.Count - 1; i >= 0; --i)
        {
            if (Mathf.Abs(page + deviation - i) < 1.5f)
            {
                dragonItems[i].SetVisibility(true);
            }
            else
            {
                dragonItems[i].SetVisibility(false);
            }
        }

        // Example: deviation 0.25 evaluates the curve at 0.5, and a curve value of 0.4 places the
        // camera at z = -28.
        float distortion = Mathf.Abs(deviation) * 2;
        float cameraMove = cameraMoventCurve.Evaluate(distortion);
        Vector3 camTransition = Vector3.forward * -70.0f * cameraMove;

        portalCameraTransform.localPosition = camTransition;

        if (page == visiblePageIndex && !forcePageUpdate)
        {
            return;
        }

        // visiblePageIndex must be set before the calls below, because each of them reads
        // CurrentUserHero.
        visiblePageIndex = page;
        trayController.BeginTransition(DialogTrayStateController.State.HIDDEN, contextTray.Clean);

        UserHero userHero = null;
        // A forced update reads CurrentUserHero, which still returns the Setup hero if it is set;
        // otherwise the page index picks the hero from userHeroes.
        if (forcePageUpdate)
        {
            userHero = CurrentUserHero;
        }
        else if (page >= 0 && page < userHeroes.Count)
        {
            userHero = userHeroes[page];
        }
        if (userHero == null)
        {
            return;
        }

        // Only active heroes show level, XP, tier icon, defender button and the content panel. For
        // other heroes the panel fades out and stops taking clicks.
        bool IsDefended = userHero.active;

        contentPanel.AnimateFade(IsDefended ? 1 : 0);
        contentPanel.blocksRaycasts = IsDefended;

        hatchButton.gameObject.SetActive(userHero.CanHatch());
        experienceProgressBar.gameObject.SetActive(IsDefended);
        tierIcon.gameObject.SetActive(IsDefended);
        defenderButton.gameObject.SetActive(IsDefended);
        defenderAssignedLabel.SetActive(userHero.defending);

        levelText.enabled = IsDefended;
        experienceText.enabled = IsDefended;
        experienceNeededText.enabled = IsDefended;

        if (IsDefended)
        {
            levelText.AnimateTextPop(string.Format("Lv {0}: ", userHero.level));

            // A null levelExperienceEnd marks the top level. Example: start 1000, end 1500 and
            // experience 1200 show 200/500.
            if (userHero.levelExperienceEnd != null)
            {
                experienceText.text = KrakenUtility.FormatDecimal(userHero.experience - userHero.levelExperienceStart, false, false);
                experienceNeededText.text = string.Format("/{0}", KrakenUtility.FormatDecimal(userHero.levelExperienceEnd.Value - userHero.levelExperienceStart, false, false));
                long? nextLevelExperience = userHero.levelExperienceEnd - userHero.levelExperienceStart;
                experienceProgressBar.Setup(nextLevelExperience.Value);
                experienceProgressBar.SetProgress(userHero.experience - userHero.levelExperienceStart);
            }
            else
            {
                experienceText.text = "MAX";
                experienceNeededText.text = string.Empty;
                experienceProgressBar.Setup(1);
                experienceProgressBar.SetProgress(1);
            }

            dragonType.AnimateTextPop(WorldService.GetBiomeName(userHero.HeroTier.biome));

            // Attack multiplier attributes scoped to this hero type, with 0 as the default, shown
            // as a percentage.
            var attackMultiplier = AttributeStore.Instance.Query(AttributeType.ATTACK_MULTIPLIER, 0f, heroTypes: new List<int>(1) { userHero.heroType });
            attackBonus.AnimateTextPop(string.Format("+{0}", AttributeDisplayRuleExtensions.ApplyRule(AttributeDisplayRule.DisplayPercent, attackMultiplier)));

            assetStore.GetHeroTierAssetAsync(this, userHero.heroTier, (sprite) =>
            {
                tierIcon.sprite = sprite;
            });

            dragonNameText.AnimateTextPop(CurrentHeroRank.name);

            assetStore.GetHeroRankAssetAsync(this, userHero.heroType, (sprite) =>
            {
                shardIcon.sprite = sprite;
            });

            rankText.AnimateTextPop(string.Format("Rank {0}", userHero.heroRank));
        }
        else
        {
            // Heroes that are not active show the name of rank 1 for their type, or UNKNOWN if
            // that rank is missing.
            HeroRank nextHeroRank = HeroRank.GetHeroRank(userHero.heroType, 1);
            dragonNameText.AnimateTextPop(nextHeroRank != null ? nextHeroRank.name : "UNKNOWN");
        }

        UpdateRankShards();
        ReloadDragonTimers();
        // Passing IsDefended means the tab panels reload only for an active hero.
        OnTabClicked(IsDefended);
        UpdatePageButtonBadging();
    }

    public void OnHelpButtonClicked()
    {
        KrakenScreenController.Instance.ShowModal<DragonInfoModalController>();
    }

    /// <summary>
    /// Entry point for the current hero's tier-up effects; the update type is fixed to TIERED_UP.
    /// </summary>
    public void PlayDragonEvolveOrTierEffects()
    {
        PlayDragonEvolveOrTierEffects(CurrentUserHero, HeroUpdateType.TIERED_UP);
    }

    /// <summary>
    /// Plays the effect only if the hero is in userHeroes, its item is visible and the item has a
    /// skinned mesh. Each failed check logs a warning and returns without effects or sound.
    /// </summary>
    private void PlayDragonEvolveOrTierEffects(UserHero userHero, HeroUpdateType updateType)
    {
        if (userHero == null)
        {
            Logging.LogWarning("No user hero provided for tier up completion.");
            return;
        }

        int tieredUpHeroIndex = userHeroes.FindIndex(obj => obj.heroType == userHero.heroType);
        if (tieredUpHeroIndex < 0)
        {
            Logging.LogWarning(string.Format("Hero of type {0} not found in current list of heroes.", userHero.heroType));
            return;
        }

        DragonSpireDialogDragonItemController dragonItem = dragonItems[tieredUpHeroIndex];
        if (!dragonItem.IsVisible())
        {
            Logging.LogWarning("Tiered up dragon is not currently visible.");
            return;
        }

        SkinnedMeshRenderer dragonMesh = dragonItem.GetComponentInChildren<SkinnedMeshRenderer>();
        if (dragonMesh == null)
        {
            Logging.LogWarning("No dragon mesh found to parent tier up particle effects to.");
            return;
        }

        ParticleSystem particleSystem = Instantiate(evolveParticleEffect);
        Transform particleSystemTransform = particleSystem.transform;
        Transform dragonItemTransform = dragonItem.transform;
        Transform dragonMeshTransform = dragonItem.dragonLocation.transform;

        // Relative position of the particle effect compared to the dragon scales
        Vector3 relativeMeshPos = (dragonMesh.transform.localPosition + dragonMesh.localBounds.center + Vector3.forward * dragonMesh.localBounds.extents.z) * dragonMeshTransform.localScale.z;

        particleSystemTransform.SetParent(dragonItemTransform);
        particleSystemTransform.localScale = dragonMeshTransform.localScale;
        particleSystemTransform.localRotation = Quaternion.identity;
        particleSystemTransform.localPosition = dragonMeshTransform.localPosition + relativeMeshPos;

        particleSystem.Play();
        // Destroyed after its duration plus start delay, so each instance lasts one play.
        Destroy(particleSystem.gameObject, particleSystem.duration + particleSystem.startDelay);

        dragonItem.Celebrate();

        if (updateType == HeroUpdateType.TIERED_UP)
        {
            AudioController.Instance.PlayInterfaceHeroTierUpCompleted();
        }
        else if (updateType == HeroUpdateType.RANKED_UP)
        {
            AudioController.Instance.PlayInterfaceHeroRankUpCompleted();
        }
    }

    /// <summary>
    /// A tier or rank timer change can alter the buttons, which pages are actionable and all three
    /// badge sets, so each is refreshed.
    /// </summary>
    private void OnDragonTimerUpdate()
    {
        ReloadDragonTimers();
        UpdateMinMaxActionablePages();
        UpdatePageButtonBadging();
        UpdateTabBadging();
    }

    /// <summary>
    /// Hides every timer widget, then shows one of three states. A tier timer shows evolve progress
    /// and speedup, with both buttons disabled. A rank timer shows its timer and speedup in place
    /// of the shard bar. No timer for this hero shows the shard bar and enables buttons by their
    /// own conditions. A tier timer wins if both run.
    /// </summary>
    private void ReloadDragonTimers()
    {
        UserHero userHero = CurrentUserHero;
        bool tierTimerRunning = HeroStore.Instance.heroTierTimers.ContainsKey(userHero.heroType);
        bool rankTimerRunning = HeroStore.Instance.heroRankTimers.ContainsKey(userHero.heroType);

        rankSpeedupButton.gameObject.SetActive(false);
        rankUpTimerDriver.gameObject.SetActive(false);
        evolveProgressBar.gameObject.SetActive(false);
        evolveSpeedupButton.gameObject.SetActive(false);
        evolveButton.gameObject.SetActive(false);

        if (tierTimerRunning)
        {
            OnTrayCancelled();

            AbstractTimerTracker tracker = TimerTrackingController.Instance.GetTracker(TimerType.HERO_TIER, userHero.heroType);
            evolveProgressBar.Setup(tracker, null);

            evolveSpeedupButton.gameObject.SetActive(true);
            // The tracker comes from the HERO_TIER lookup, which is why it is cast to the tier
            // tracker type for the speedup calls.
            evolveSpeedupButton.Setup(tracker, null, null, () => { InventoryService.HeroTierUpSpeedupLink((HeroTierTimerTracker)tracker); }, () => { HeroService.HeroTierSpeedup(this.gameObject, (HeroTierTimerTracker)tracker); }, () => { HeroService.HeroTierSpeedup(this.gameObject, (HeroTierTimerTracker)tracker); });

            evolveProgressBar.gameObject.SetActive(true);
            evolveButton.gameObject.SetActive(false);

            evolveButton.Actionable = false;
            rankButton.Actionable = false;
            rankBadge.SetActive(false);
        }
        else if (rankTimerRunning)
        {
            OnTrayCancelled();

            AbstractTimerTracker tracker = TimerTrackingController.Instance.GetTracker(TimerType.HERO_RANK, userHero.heroType);
            rankUpTimerDriver.Setup(tracker, null);

            rankSpeedupButton.gameObject.SetActive(true);
            rankSpeedupButton.Setup(tracker, null, null, () => { HeroService.HeroRankSpeedup(this.gameObject, (HeroRankTimerTracker)tracker); }, () => { HeroService.HeroRankSpeedup(this.gameObject, (HeroRankTimerTracker)tracker); }, () => { HeroService.HeroRankSpeedup(this.gameObject, (HeroRankTimerTracker)tracker); }, null, false);

            evolveButton.gameObject.SetActive(false);
            evolveButton.Actionable = false;
            rankButton.Actionable = false;
            rankProgressText.gameObject.SetActive(false);
            rankProgressBar.gameObject.SetActive(false);
            rankUpTimerDriver.gameObject.SetActive(true);
            rankBadge.SetActive(false);
        }
        else
        {
            rankProgressText.gameObject.SetActive(true);
            rankProgressBar.gameObject.SetActive(true);
            evolveButton.gameObject.SetActive(true);
            UpdateEvolveButtonActionableState();

            // Rank-up needs the hero's own condition and no rank or tier timer running for any
            // dragon; the badge mirrors the button.
            bool rankUpActionable = userHero.CanRankUp() && !HeroStore.Instance.IsProgressTimerRunning();
            rankButton.Actionable = rankUpActionable;
            rankBadge.SetActive(rankUpActionable);
        }
    }

    /// <summary>
    /// Rebuilds the shown hero list from the store and detects rank and tier rises against the
    /// previous list. It then reuses or recreates the carousel items, chooses a page and forces a
    /// full page refresh.
    /// </summary>
    private void ReloadDragons()
    {
        UserHero currentUserHero = CurrentUserHero;
        // Clearing the Setup hero here means only the first reload uses it; after that the page
        // index alone decides the current hero.
        _initialUserHero = null;

        Dictionary<int, UserHero> oldUserHeroes = new Dictionary<int, UserHero>();
        foreach (UserHero oldUserHero in userHeroes)
        {
            oldUserHeroes.Add(oldUserHero.heroType, oldUserHero);
        }

        userHeroes.Clear();

        foreach (UserHero userHero in HeroStore.Instance.userHeroes.Values)
        {
            // A hero is listed if it is active, holds shards or is unlocked. The rise check below
            // still runs for heroes left out.
            if (userHero.active || userHero.shards > 0 || userHero.unlocked)
            {
                userHeroes.Add(userHero);
            }
            UserHero oldUserHero = null;
            if (oldUserHeroes.TryGetValue(userHero.heroType, out oldUserHero))
            {
                // Rises to rank or tier 1 are ignored: rank 0 to 1 plays nothing, while 1 to 2
                // queues an effect.
                bool rankUp = oldUserHero.heroRank < userHero.heroRank && userHero.heroRank > 1;
                bool tierUp = oldUserHero.heroTier < userHero.heroTier && userHero.heroTier > 1;
                if (rankUp || tierUp)
                {
                    HeroUpdateType updateType = tierUp ? HeroUpdateType.TIERED_UP : HeroUpdateType.RANKED_UP;
                    pendingHeroTierOrRankUpdates.Add(userHero.heroType, updateType);
                }
            }
        }

        // The comparison is negated, so heroes are listed in descending DEFAULT order.
        userHeroes.Sort((UserHero a, UserHero b) => { return -UserHeroSortExtension.Compare(UserHero.Sort.DEFAULT, a, b); });

        // If the count is unchanged, the existing items are set up again in place; otherwise all
        // items are returned and recreated. Both paths return the page where the previously shown
        // hero now sits, or 0 if it is gone.
        int targetPage = userHeroes.Count == dragonItems.Count ? SoftResetDragonItems(currentUserHero) : HardResetDragonItems(currentUserHero);
        UpdateMinMaxActionablePages();

        // The actionable jump only happens on the first reload after Setup, and only if some page
        // is actionable.
        if (jumpToActionablePage && minActionablePageIndex != NO_ACTIONABLE_PAGE)
        {
            targetPage = minActionablePageIndex;
        }
        jumpToActionablePage = false;

        justHatchedHeroType = NO_HERO_TYPE_HATCHED;

        // Snaps the carousel without animation, then forces the refresh, because the page index
        // can stay the same while the hero on it changes.
        carousel.SetCurrentPage(targetPage, false);
        ForceDragonPageUpdate(targetPage, 0);

        // Only the hero shown before the reload can play an effect; rises for other heroes are
        // dropped by the Clear below.
        if (currentUserHero != null && pendingHeroTierOrRankUpdates.ContainsKey(currentUserHero.heroType))
        {
            PlayDragonEvolveOrTierEffects(currentUserHero, pendingHeroTierOrRankUpdates[currentUserHero.heroType]);
        }

        pendingHeroTierOrRankUpdates.Clear();
    }

    /// <summary>
    /// Returns every current item, then takes one pooled item per hero in sorted order and
    /// registers its transform as a page. The carousel receives the full page list at the end.
    /// </summary>
    private int HardResetDragonItems(UserHero currentUserHero)
    {
        CleanDragonItems();
        int targetPage = 0;
        for (int i = 0; i < userHeroes.Count; ++i)
        {
            UserHero userHero = userHeroes[i];
            DragonSpireDialogDragonItemController item = dragonItemPool.GetObject().GetComponent<DragonSpireDialogDragonItemController>();
            item.Setup(i, userHeroes.Count, userHero, this, userHero.heroType == justHatchedHeroType);
            dragonItems.Add(item);
            pages.Add(item.transform);
            if (currentUserHero != null && currentUserHero.heroType == userHero.heroType)
            {
                targetPage = i;
            }
        }
        carousel.UpdatePages(pages);
        return targetPage;
    }

    /// <summary>
    /// Calls Setup again on each existing item with the hero now at its index, so after sorting an
    /// item may show a different hero. The page list stays as it is.
    /// </summary>
    private int SoftResetDragonItems(UserHero currentUserHero)
    {
        int targetPage = 0;
        for (int i = 0; i < dragonItems.Count; ++i)
        {
            DragonSpireDialogDragonItemController item = dragonItems[i];
            UserHero userHero = userHeroes[i];
            item.Setup(i, userHeroes.Count, userHero, this, userHero.heroType == justHatchedHeroType);
            if (currentUserHero != null && currentUserHero.heroType == userHero.heroType)
            {
                targetPage = i;
            }
        }
        return targetPage;
    }

    /// <summary>
    /// Scans every hero for the lowest and highest actionable index; both stay at the sentinel when
    /// none is actionable.
    /// </summary>
    private void UpdateMinMaxActionablePages()
    {
        minActionablePageIndex = NO_ACTIONABLE_PAGE;
        maxActionablePageIndex = NO_ACTIONABLE_PAGE;

        for (int i = 0; i < userHeroes.Count; ++i)
        {
            UserHero userHero = userHeroes[i];

            if (userHero.IsActionable())
            {
                if (minActionablePageIndex == NO_ACTIONABLE_PAGE || i < minActionablePageIndex)
                {
                    minActionablePageIndex = i;
                }
                if (maxActionablePageIndex == NO_ACTIONABLE_PAGE || i > maxActionablePageIndex)
                {
                    maxActionablePageIndex = i;
                }
            }
        }
    }

    /// <summary>
    /// Badges the previous or next button when an actionable hero lies anywhere to that side of the
    /// current page. Example: actionable pages 1 and 5 while on page 3 show both badges; on page 5
    /// only previous shows.
    /// </summary>
    private void UpdatePageButtonBadging()
    {
        if (previousButtonBadge == null || nextButtonBadge == null)
        {
            return;
        }

        bool leftPageActionable = (minActionablePageIndex != NO_ACTIONABLE_PAGE && minActionablePageIndex < carousel.currentPage);
        bool rightPageActionable = (maxActionablePageIndex != NO_ACTIONABLE_PAGE && maxActionablePageIndex > carousel.currentPage);

        previousButtonBadge.SetActive(leftPageActionable);
        nextButtonBadge.SetActive(rightPageActionable);
    }

    /// <summary>
    /// Relic badge: a relic can be equipped or crafted, or an evolve is possible. Stats badge: a
    /// rank-up is possible. Feeding badge: there is any owned food valid for the hero. With no
    /// hero, all three are hidden.
    /// </summary>
    private void UpdateTabBadging()
    {
        UserHero userHero = CurrentUserHero;
        if (userHero == null)
        {
            relicPanelBadge.SetActive(false);
            statsPanelBadge.SetActive(false);
            feedingPanelBadge.SetActive(false);
            return;
        }

        relicPanelBadge.SetActive(userHero.HasRelicToEquipOrCraft() || (userHero.CanTierUp() && !HeroStore.Instance.IsProgressTimerRunning()));
        statsPanelBadge.SetActive(userHero.CanRankUp() && !HeroStore.Instance.IsProgressTimerRunning());
        feedingPanelBadge.SetActive(GetFoodForDragon(userHero).Count > 0);
    }

    /// <summary>
    /// Wraps OnDragonPageUpdated with forcePageUpdate set, then resets it so later scroll updates
    /// skip unchanged pages again.
    /// </summary>
    private void ForceDragonPageUpdate(int currentPage, float deviation)
    {
        forcePageUpdate = true;
        OnDragonPageUpdated(currentPage, deviation);
        forcePageUpdate = false;
    }

    /// <summary>
    /// Called from the item-store observation and on tab change. Relic rows are built only while
    /// the relic tab is on, in ascending slot-key order. The max-tier label shows when the tier has
    /// no slots. Page badges refresh in every case.
    /// </summary>
    private void ReloadRelicItems()
    {
        CleanRelicItems();

        if (relicToggle.isOn)
        {
            HeroTier heroTier = CurrentHeroTier;
            if (heroTier == null)
            {
                return;
            }

            List<KeyValuePair<int, HeroTierRelicSlot>> relicSlots = heroTier.relicSlots.ToList();
            relicSlots.Sort((KeyValuePair<int, HeroTierRelicSlot> a, KeyValuePair<int, HeroTierRelicSlot> b) => { return a.Key - b.Key; });

            foreach (KeyValuePair<int, HeroTierRelicSlot> relicKVP in relicSlots)
            {
                DragonSpireDialogRelicItemController item = relicItemPool.GetObject().GetComponent<DragonSpireDialogRelicItemController>();
                item.Setup(CurrentUserHero, relicKVP.Key, relicKVP.Value);
                item.transform.SetParent(relicLayout.transform, false);
                item.transform.SetAsLastSibling();
                relicItems.Add(item);
            }

            maxTierText.gameObject.SetActive(relicItems.Count == 0);
        }

        UpdateMinMaxActionablePages();
        UpdatePageButtonBadging();
    }

    private void CleanRelicItems()
    {
        foreach (DragonSpireDialogRelicItemController item in relicItems)
        {
            item.Clean();
            item.Destroy();
        }
        relicItems.Clear();
    }

    /// <summary>
    /// Each item is told it is returning to the pool before it is released. The page list is
    /// cleared too, so HardResetDragonItems rebuilds both lists in step.
    /// </summary>
    private void CleanDragonItems()
    {
        foreach (DragonSpireDialogDragonItemController dragonItem in dragonItems)
        {
            dragonItem.OnReturnedToPool();
            dragonItem.Destroy();
        }
        dragonItems.Clear();
        pages.Clear();
    }

    /// <summary>
    /// Replaces the ability rows with one per ability of the current rank; with no rank the list is
    /// left empty.
    /// </summary>
    private void ReloadAbilityItems()
    {
        // Clear out old items.
        foreach (DragonSpireDialogAbilityItemController item in abilityItems)
        {
            item.Destroy();
        }
        abilityItems.Clear();

        if (CurrentHeroRank != null)
        {
            // Add new ones per all applicable abilities.
            foreach (HeroAbility ability in CurrentHeroRank.Abilities)
            {
                DragonSpireDialogAbilityItemController item = abilityItemPool.GetObject().GetComponent<DragonSpireDialogAbilityItemController>();
                item.Setup(ability);
                item.transform.SetParent(abilityLayout.transform, false);
                abilityItems.Add(item);
            }
        }
    }

    /// <summary>
    /// Also drops the food selection and its XP total, so reloading the food list always starts
    /// from nothing selected.
    /// </summary>
    private void ClearFoodItems()
    {
        foreach (DragonSpireDialogFoodItemController item in foodItems)
        {
            item.Clean();
            item.Destroy();
        }
        foodItems.Clear();
        dragonFoodAmount.Clear();
        totalFoodXp = 0;
    }

    /// <summary>
    /// Owned food counters valid for this hero type. The count alone drives the feeding badge.
    /// </summary>
    private List<DragonFoodCounterUnit> GetFoodForDragon(UserHero userHero)
    {
        List<DragonFoodCounterUnit> foodItems = new List<DragonFoodCounterUnit>();

        foreach (DragonFoodCounterUnit foodCounter in ItemStore.Instance.ownedHeroFoodItems.Values)
        {
            if (!foodCounter.ValidForHero(userHero.heroType))
            {
                continue;
            }

            foodItems.Add(foodCounter);
        }

        return foodItems;
    }

    /// <summary>
    /// Builds one row per valid owned food, sorted by ascending sortType and scoped to the hero's
    /// biome. Each row reports selection changes to OnFoodValueChanged. The "no more food" text
    /// shows when no rows were built.
    /// </summary>
    private void ReloadDragonFood()
    {
        ClearFoodItems();

        UserHero userHero = CurrentUserHero;
        if (userHero == null)
        {
            return;
        }

        HeroTier heroTier = userHero.HeroTier;
        if (heroTier != null)
        {
            List<DragonFoodCounterUnit> ownedDragonFoods = GetFoodForDragon(userHero);
            ownedDragonFoods.Sort((DragonFoodCounterUnit x, DragonFoodCounterUnit y) => { return x.sortType - y.sortType; });
            IndexedAttributeTarget[] targets = new IndexedAttributeTarget[] { new IndexedAttributeTarget() { target = AttributeTarget.PER_HERO_BIOME, index = heroTier.biome } };
            foreach (DragonFoodCounterUnit food in ownedDragonFoods)
            {
                DragonSpireDialogFoodItemController item = foodItemPool.GetObject<DragonSpireDialogFoodItemController>();
                item.Setup(food, targets, OnFoodValueChanged);
                item.transform.SetParent(foodList.transform, false);
                foodItems.Add(item);
            }
        }

        noMoreFoodText.gameObject.SetActive(foodItems.Count == 0);
        UpdateTotalFoodXpUI();
    }

    /// <summary>
    /// Adds only the change from the previous amount, so totalFoodXp stays a running sum. Example:
    /// 2 to 5 at 20 XP adds 60, and 5 to 0 then removes 100.
    /// </summary>
    private void OnFoodValueChanged(DragonFoodCounterUnit dragonFood, int newAmountValue, int foodXpBaseValue)
    {
        int oldAmountValue = 0;
        dragonFoodAmount.TryGetValue(dragonFood, out oldAmountValue);

        int delta = newAmountValue - oldAmountValue;

        totalFoodXp += delta * foodXpBaseValue;
        UpdateTotalFoodXpUI();

        dragonFoodAmount[dragonFood] = newAmountValue;
    }

    /// <summary>
    /// The feed button is actionable only while the selected total is above zero.
    /// </summary>
    private void UpdateTotalFoodXpUI()
    {
        totalFoodXpText.AnimateTextPop(string.Format("{0} XP", totalFoodXp));
        feedButton.Actionable = totalFoodXp > 0;
    }

    public void OnDefenderButtonClicked()
    {
        KrakenScreenController.Instance.ShowDialog<CityDefenceDialogController>();
    }
}
