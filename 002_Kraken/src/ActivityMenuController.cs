/*
 * Builds and keeps current a sliding HUD menu that lists the player's ongoing or available
 * activities: construction, corpse clearing, research, troop training, healing, city and clan
 * timed adventures and dragon upgrades. Each activity type has an ActivityDatum in activityItemMap
 * that a per-feature handler fills and marks active from the stores it observes. UpdateMenuContent
 * then rebuilds pooled ActivityMenuItem views for the active data and reports the new total to the
 * count observers. Observation starts only once Initialize has supplied the badge callback and the
 * component is enabled, and it stops on disable. A feature whose unfolding step is not yet reached
 * is watched through its unfolding key and switches to its data stores once unfolded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JALMELIO.Observation;

public class ActivityMenuController : BaseMovingHUDController
{
  /// <summary>
  /// Callback type for listeners that want the number of visible menu items; it receives
  /// activityMenuItems.Count after each rebuild.
  /// </summary>
  public delegate void MenuItemCountObserver(int totalItemCount);

  /// <summary>
  /// Holds one ActivityDatum for every ActivityMenuItemType, filled in Awake, so the handlers can
  /// index it without checking for missing keys; a datum's active flag decides whether it gets a
  /// view.
  /// </summary>
  private Dictionary<ActivityMenuItemType, ActivityDatum> activityItemMap = new Dictionary<ActivityMenuItemType, ActivityDatum>();

  public ActivityMenuItem activityMenuItemPrefab;
  public GameObject menuContentContainer;
  public ObjectPool ActivityMenuItemPool;

  /// <summary>
  /// Holds only the views currently shown, keyed by type; it is emptied and refilled on every full
  /// rebuild, so its Count is the visible item count.
  /// </summary>
  private Dictionary<ActivityMenuItemType, ActivityMenuItem> activityMenuItems = new Dictionary<ActivityMenuItemType, ActivityMenuItem>();
  /// <summary>
  /// A HashSet, so registering the same callback twice keeps a single entry and it is notified once
  /// per rebuild.
  /// </summary>
  private HashSet<MenuItemCountObserver> menuItemCountObservers = new HashSet<MenuItemCountObserver>();

  /// <summary>
  /// True between a completed StartObserving and StopObserving; the data handlers check it to
  /// decide whether to rebuild the menu right away.
  /// </summary>
  private bool observing;
  private UICollider uiCollider;
  private bool isInitialized;
  /// <summary>
  /// Badge callback passed to every datum's Populate call; it is null until Initialize runs.
  /// </summary>
  private BasicBadgeController.BadgeStateObserver onMenuItemBadgeUpdate;

  private void Awake()
  {
    this.observing = false;
    this.isInitialized = false;
    this.uiCollider = this.GetComponent<UICollider>();
    // The collider starts non-interactable; nothing in this class sets it back, it only asks for a
    // refresh after rebuilds.
    this.uiCollider.Interactable = false;
    // Creating a datum for every enum value lets UpdateMenuContent walk the enum in declaration
    // order and look up each type, which fixes the display order of the items.
    foreach (ActivityMenuItemType itemType in
      Enum.GetValues(typeof(ActivityMenuItemType)))
    {
      this.activityItemMap[itemType] =
        new ActivityDatum(itemType);
    }
  }

  private void StartObserving()
  {
    // OnEnable calls this before Initialize has run and again after it, so the guard turns early
    // calls into no-ops and stops double subscription when the component is enabled again.
    if (
      this.observing ||
      !this.isInitialized
    )
    {
      return;
    }

    LandStore.Instance.userLandStates.Observe(this.OnLandUpdate);
    RequirementStore.Instance.userRequirements.Observe(this.OnUserRequirementsUpdate);

    // For each gated feature, either wait on its unfolding key or, if it is already unfolded,
    // subscribe to its data store and run its handler once so its datum reflects the current
    // state.
    if (!UnfoldingService.IsUnfolded(UnfoldingStep.RESEARCH))
    {
      UnfoldingStore.Instance.userUnfoldings.ObserveKey(
        UnfoldingStep.RESEARCH,
        this.OnResearchUnfoldingUpdate
      );
    }
    else
    {
      // The handler is called right after subscribing because observing is still false, so it only
      // fills the datum and skips the rebuild; the single rebuild happens at the end of this
      // method.
      RequirementStore.Instance.researches.Observe(
        this.OnResearchUpdate
      );
      this.OnResearchUpdate();
    }

    if (!UnfoldingService.IsUnfolded(UnfoldingStep.TRAINING))
    {
      UnfoldingStore.Instance.userUnfoldings.ObserveKey(
        UnfoldingStep.TRAINING,
        this.OnTrainingUnfoldingUpdate
      );
    }
    else
    {
      TroopStore.Instance.troopTrainings.Observe(
        this.OnTroopTrainingUpdate
      );
      this.OnTroopTrainingUpdate();
    }

    if (!UnfoldingService.IsUnfolded(UnfoldingStep.HEALING))
    {
      UnfoldingStore.Instance.userUnfoldings.ObserveKey(
        UnfoldingStep.HEALING,
        this.OnHealingUnfoldingUpdate
      );
    }
    else
    {
      // Healing listens to both in-progress healings and the city's injured troops, because either
      // one can make the healing item appear.
      TroopStore.Instance.troopHealings.Observe(
        this.OnTroopHealingUpdate
      );
      TroopStore.Instance.cityInjuredTroops.Observe(
        this.OnTroopHealingUpdate
      );
      this.OnTroopHealingUpdate();
    }

    if (!UnfoldingService.IsUnfolded(UnfoldingStep.TIMER_QUEST))
    {
      UnfoldingStore.Instance.userUnfoldings.ObserveKey(
        UnfoldingStep.TIMER_QUEST,
        this.OnTimerQuestUnfoldingUpdate
      );
    }
    else
    {
      DurationQuestStore.Instance.observableQuestInfo.Observe(
        this.OnCityTimerQuestUpdate
      );
      this.OnCityTimerQuestUpdate();
    }

    // The clan adventure item needs both GROUP and TIMER_QUEST unfolded. If GROUP is unfolded but
    // TIMER_QUEST is not, OnTimerQuestUnfoldingUpdate subscribes the clan handler later; if GROUP
    // is not unfolded, OnGroupUnfoldingUpdate does so once it unfolds.
    if (!UnfoldingService.IsUnfolded(UnfoldingStep.GROUP))
    {
      UnfoldingStore.Instance.userUnfoldings.ObserveKey(
        UnfoldingStep.GROUP,
        this.OnGroupUnfoldingUpdate
      );
    }
    else if (UnfoldingService.IsUnfolded(UnfoldingStep.TIMER_QUEST))
    {
      DurationQuestStore.Instance.observableQuestInfo.Observe(
        this.OnGroupTimerQuestUpdate
      );
      this.OnGroupTimerQuestUpdate();
    }

    // Hero gating goes through HeroService.HeroUnfolded rather than UnfoldingService, but the
    // pending wait is still registered on the HERO unfolding key.
    if (!HeroService.HeroUnfolded())
    {
      UnfoldingStore.Instance.userUnfoldings.ObserveKey(
        UnfoldingStep.HERO,
        this.OnHeroUnfoldingUpdate
      );
    }
    else
    {
      HeroStore.Instance.userHeroes.Observe(
        this.OnHeroUpdate
      );
      HeroStore.Instance.heroRankTimers.Observe(
        this.OnHeroUpdate
      );
      HeroStore.Instance.heroTierTimers.Observe(
        this.OnHeroUpdate
      );
      this.OnHeroUpdate();
    }

    // Land data is refreshed unconditionally, since construction and exploration have no unfolding
    // gate.
    this.OnLandUpdate();
    // Full rebuild with reuse off, so any views left from an earlier observing period are
    // destroyed and recreated from the current data.
    this.UpdateMenuContent(false);

    // Set last, so the handler calls above do not each trigger their own rebuild.
    this.observing = true;
  }

  private void StopObserving()
  {
    if (!this.observing)
    {
      return;
    }

    // Each store instance is checked for null because this runs from OnDisable, which can happen
    // while the singleton stores are already gone.
    if (LandStore.Instance != null)
    {
      LandStore.Instance.userLandStates.RemoveObservation(this.OnLandUpdate);
    }
    if (RequirementStore.Instance != null)
    {
      RequirementStore.Instance.userRequirements.RemoveObservation(
        this.OnUserRequirementsUpdate
      );
      RequirementStore.Instance.researches.RemoveObservation(
        this.OnResearchUpdate
      );
    }
    if (QuestStore.Instance != null)
    {
      QuestStore.Instance.observableQuestInfo.RemoveObservation(
        this.OnGroupTimerQuestUpdate
      );
      QuestStore.Instance.observableQuestInfo.RemoveObservation(
        this.OnCityTimerQuestUpdate
      );
    }
    if (TroopStore.Instance != null)
    {
      TroopStore.Instance.troopTrainings.RemoveObservation(
        this.OnTroopTrainingUpdate
      );
      TroopStore.Instance.troopHealings.RemoveObservation(
        this.OnTroopHealingUpdate
      );
      TroopStore.Instance.cityInjuredTroops.RemoveObservation(
        this.OnTroopHealingUpdate
      );
    }
    if (HeroStore.Instance != null)
    {
      HeroStore.Instance.userHeroes.RemoveObservation(
        this.OnHeroUpdate
      );
      HeroStore.Instance.heroRankTimers.RemoveObservation(
        this.OnHeroUpdate
      );
      HeroStore.Instance.heroTierTimers.RemoveObservation(
        this.OnHeroUpdate
      );
    }
    if (UnfoldingStore.Instance != null)
    {
      UnfoldingStore.Instance.userUnfoldings.RemoveObservationOnKey(
        UnfoldingStep.RESEARCH,
        this.OnResearchUnfoldingUpdate
      );
      UnfoldingStore.Instance.userUnfoldings.RemoveObservationOnKey(
        UnfoldingStep.TRAINING,
        this.OnTrainingUnfoldingUpdate
      );
      UnfoldingStore.Instance.userUnfoldings.RemoveObservationOnKey(
        UnfoldingStep.HEALING,
        this.OnHealingUnfoldingUpdate
      );
      UnfoldingStore.Instance.userUnfoldings.RemoveObservationOnKey(
        UnfoldingStep.TIMER_QUEST,
        this.OnTimerQuestUnfoldingUpdate
      );
    }

    this.observing = false;
  }

  /// <summary>
  /// Runs once; later calls are ignored and keep the first badge callback. Observation begins here
  /// if the component is already enabled, otherwise on the next OnEnable.
  /// </summary>
  public void Initialize(
      BasicBadgeController.BadgeStateObserver onMenuItemBadgeUpdate
  )
  {
    if (
      this.isInitialized
    )
    {
      return;
    }

    this.isInitialized = true;
    this.onMenuItemBadgeUpdate = onMenuItemBadgeUpdate;
    this.StartObserving();
  }

  public override void OnEnable()
  {
    base.OnEnable();

    this.StartObserving();
  }

  public override void OnDisable()
  {
    base.OnDisable();

    this.StopObserving();
  }

  /// <summary>
  /// Title cross-fading runs only while the menu is open. Every item is started or stopped before
  /// the base class applies the state and returns the result.
  /// </summary>
  public override BaseMovingHUDController.State UpdateState(
      BaseMovingHUDController.State newState
  )
  {
    if (
      newState == BaseMovingHUDController.State.OPEN
    )
    {
      foreach (ActivityMenuItem activityMenuItem in
        this.activityMenuItems.Values
      )
      {
        activityMenuItem.StartCrossFadeTitle();
      }
    }
    else
    {
      foreach (ActivityMenuItem activityMenuItem in
        this.activityMenuItems.Values
      )
      {
        activityMenuItem.StopCrossFadeTitle();
      }
    }

    return base.UpdateState(newState);
  }

  /// <summary>
  /// Fires on every change to the RESEARCH unfolding key, but acts only once the step counts as
  /// unfolded: it drops the key watch so it cannot fire again, subscribes to the research store and
  /// fills the datum at once. Because observing is already true, that call also rebuilds the menu.
  /// </summary>
  public void OnResearchUnfoldingUpdate(
      int oldValue,
      int newValue
  )
  {
    if (UnfoldingService.IsUnfolded(UnfoldingStep.RESEARCH))
    {
      UnfoldingStore.Instance.userUnfoldings.RemoveObservationOnKey(
        UnfoldingStep.RESEARCH,
        this.OnResearchUnfoldingUpdate
      );
      RequirementStore.Instance.researches.Observe(
        this.OnResearchUpdate
      );
      this.OnResearchUpdate();
    }
  }

  /// <summary>
  /// Same one-shot switch as the research case, moving from the TRAINING unfolding key to the troop
  /// training store.
  /// </summary>
  public void OnTrainingUnfoldingUpdate(
      int oldValue,
      int newValue
  )
  {
    if (UnfoldingService.IsUnfolded(UnfoldingStep.TRAINING))
    {
      UnfoldingStore.Instance.userUnfoldings.RemoveObservationOnKey(
        UnfoldingStep.TRAINING,
        this.OnTrainingUnfoldingUpdate
      );
      TroopStore.Instance.troopTrainings.Observe(
        this.OnTroopTrainingUpdate
      );
      this.OnTroopTrainingUpdate();
    }
  }

  /// <summary>
  /// Same one-shot switch for HEALING, subscribing to both healing sources that feed the healing
  /// item.
  /// </summary>
  public void OnHealingUnfoldingUpdate(
      int oldValue,
      int newValue
  )
  {
    if (UnfoldingService.IsUnfolded(UnfoldingStep.HEALING))
    {
      UnfoldingStore.Instance.userUnfoldings.RemoveObservationOnKey(
        UnfoldingStep.HEALING,
        this.OnHealingUnfoldingUpdate
      );
      TroopStore.Instance.troopHealings.Observe(
        this.OnTroopHealingUpdate
      );
      TroopStore.Instance.cityInjuredTroops.Observe(
        this.OnTroopHealingUpdate
      );
      this.OnTroopHealingUpdate();
    }
  }

  /// <summary>
  /// Unfolding the timer quests always enables the city adventure item. The clan item follows only
  /// if GROUP is already unfolded; otherwise OnGroupUnfoldingUpdate adds it later.
  /// </summary>
  public void OnTimerQuestUnfoldingUpdate(
      int oldValue,
      int newValue
  )
  {
    if (UnfoldingService.IsUnfolded(UnfoldingStep.TIMER_QUEST))
    {
      UnfoldingStore.Instance.userUnfoldings.RemoveObservationOnKey(
        UnfoldingStep.TIMER_QUEST,
        this.OnTimerQuestUnfoldingUpdate
      );

      QuestStore.Instance.observableQuestInfo.Observe(
        this.OnCityTimerQuestUpdate
      );
      this.OnCityTimerQuestUpdate();

      if (UnfoldingService.IsUnfolded(UnfoldingStep.GROUP))
      {
        QuestStore.Instance.observableQuestInfo.Observe(
          this.OnGroupTimerQuestUpdate
        );
        this.OnGroupTimerQuestUpdate();
      }
    }
  }

  /// <summary>
  /// Counterpart of the timer quest handler: the clan item is subscribed here only if TIMER_QUEST
  /// is already unfolded. Whichever of the two steps unfolds last does the subscription.
  /// </summary>
  public void OnGroupUnfoldingUpdate(
      int oldValue,
      int newValue
  )
  {
    if (UnfoldingService.IsUnfolded(UnfoldingStep.GROUP))
    {
      UnfoldingStore.Instance.userUnfoldings.RemoveObservationOnKey(
        UnfoldingStep.GROUP,
        this.OnGroupUnfoldingUpdate
      );
      if (UnfoldingService.IsUnfolded(UnfoldingStep.TIMER_QUEST))
      {
        QuestStore.Instance.observableQuestInfo.Observe(
          this.OnGroupTimerQuestUpdate
        );
        this.OnGroupTimerQuestUpdate();
      }
    }
  }

  /// <summary>
  /// Same one-shot switch for heroes, subscribing one handler to the hero list and to both the rank
  /// and tier timer collections.
  /// </summary>
  public void OnHeroUnfoldingUpdate(
      int oldValue,
      int newValue
  )
  {
    if (HeroService.HeroUnfolded())
    {
      UnfoldingStore.Instance.userUnfoldings.RemoveObservationOnKey(
        UnfoldingStep.HERO,
        this.OnHeroUnfoldingUpdate
      );
      HeroStore.Instance.userHeroes.Observe(
        this.OnHeroUpdate
      );
      HeroStore.Instance.heroRankTimers.Observe(
        this.OnHeroUpdate
      );
      HeroStore.Instance.heroTierTimers.Observe(
        this.OnHeroUpdate
      );
      this.OnHeroUpdate();
    }
  }

  public void ObserveMenuItemCount(
      MenuItemCountObserver callback
  )
  {
    this.menuItemCountObservers.Add(callback);
  }

  public void RemoveMenuItemCountObservation(
      MenuItemCountObserver callback
  )
  {
    this.menuItemCountObservers.Remove(callback);
  }

  /// <summary>
  /// The observers are copied to an array first, so a callback that adds or removes an observer
  /// does not change the HashSet while it is being enumerated, which would throw. The count is read
  /// once and the same value is passed to every observer.
  /// </summary>
  private void NotifyMenuItemCountObservers()
  {
    if (this.menuItemCountObservers.Count > 0)
    {
      MenuItemCountObserver[] callbacks = new MenuItemCountObserver[
        this.menuItemCountObservers.Count
      ];
      this.menuItemCountObservers.CopyTo(callbacks);
      int count = this.GetTotalItemCount();
      for (int i = 0; i < callbacks.Length; i++)
      {
        callbacks[i](count);
      }
    }
  }

  /// <summary>
  /// With reusePoolableObjects false, every view is destroyed and a fresh pooled view is made for
  /// each active datum. With true, the existing view for each active type is looked up and set up
  /// again, so that path relies on a view already existing for every active type.
  /// </summary>
  private void UpdateMenuContent(bool reusePoolableObjects = false)
  {
    if (!reusePoolableObjects)
    {
      foreach (ActivityMenuItem activityMenuItem in
        this.activityMenuItems.Values
      )
      {
        activityMenuItem.Destroy();
      }
      this.activityMenuItems.Clear();
    }

    foreach (ActivityMenuItemType itemType in
      Enum.GetValues(typeof(ActivityMenuItemType))
    )
    {
      if (this.activityItemMap[itemType].active)
      {
        ActivityDatum itemDatum = this.activityItemMap[itemType];

        ActivityMenuItem menuItem = null;

        if (!reusePoolableObjects)
        {
          menuItem = this.ActivityMenuItemPool.GetObject<ActivityMenuItem>();
          // Passing false for worldPositionStays keeps the pooled item's local layout under the
          // content container instead of keeping its world position.
          menuItem.transform.SetParent(this.menuContentContainer.transform, false);
          this.activityMenuItems.Add(itemType, menuItem);
        }
        else
        {
          this.activityMenuItems.TryGetValue(itemType, out menuItem);
        }

        menuItem.Setup(
          itemDatum
        );

        // New views miss the cross-fade start that UpdateState gives to existing items, so an open
        // menu starts it for each one here.
        if (this._state == State.OPEN)
        {
          menuItem.StartCrossFadeTitle();
        }
      }
    }

    this.NotifyMenuItemCountObservers();

    // An open menu with nothing left to show is toggled, so the HUD does not stay open and empty.
    if (
      this.activityMenuItems.Count == 0 &&
      this._state == State.OPEN
    )
    {
      this.ToggleState();
    }

    // The menu's size changes with the item count, so the collider is refreshed a frame later,
    // after layout has had a chance to run.
    this.uiCollider.RefreshColliderOnNextFrame();
  }

  public int GetTotalItemCount()
  {
    return
      this.activityMenuItems.Count;
  }

  /// <summary>
  /// Sums the badge counts of the visible items and treats a missing count as zero; for example,
  /// badges of 2, none and 3 give 5.
  /// </summary>
  public int GetBadgedItemCount()
  {
    int badged = 0;

    foreach (ActivityMenuItem activityMenuItem in
      this.activityMenuItems.Values
    )
    {
      badged +=
        activityMenuItem.badge.BadgeCount.HasValue ?
          activityMenuItem.badge.BadgeCount.Value :
          0;
    }

    return badged;
  }

  /// <summary>
  /// Both land items are reset to inactive first and then switched on by whichever of the checks
  /// below applies. An in-progress construction or exploration found in the loop overwrites the
  /// idle "Build", "Upgrade" or "Clear Corpses" entry.
  /// </summary>
  public void OnLandUpdate()
  {
    this.activityItemMap[ActivityMenuItemType.ACTIVITY_CONSTRUCTION].SetActive(false);
    this.activityItemMap[ActivityMenuItemType.ACTIVITY_EXPLORATION].SetActive(false);

    int constructableLandId =
      LandStore.Instance.GetConstructableLandId();

    // A positive id means a land can be built on; "Upgrade" is shown if that land already holds a
    // building above level 0, otherwise "Build". The entry has no timer, and ConstructionLink is
    // passed in both link slots.
    if (constructableLandId > 0)
    {
      
      Land target;
      LandStore.Instance.lands.TryGetValue(constructableLandId, out target);
      string landActionStr = (target.userBuilding != null && target.userBuilding.level > 0) ? "Upgrade" : "Build";

      this.activityItemMap[ActivityMenuItemType.ACTIVITY_CONSTRUCTION].SetActive(
        true
      );     

      this.activityItemMap[ActivityMenuItemType.ACTIVITY_CONSTRUCTION].Populate(
        SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.build,
        landActionStr,
        string.Empty,
        null,
        this.ConstructionLink,
        null,
        this.ConstructionLink,
        null,
        null,
        null,
        null,
        this.onMenuItemBadgeUpdate
      );
    }

    if (LandService.ExplorationAvailable())
    {
      this.activityItemMap[ActivityMenuItemType.ACTIVITY_EXPLORATION].SetActive(
        true
      );

      this.activityItemMap[ActivityMenuItemType.ACTIVITY_EXPLORATION].Populate(
        SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.clearCorpse,
        "Clear Corpses",
        string.Empty,
        null,
        this.ClaimingLandLink,
        null,
        this.ClaimingLandLink,
        null,
        null,
        null,
        null,
        this.onMenuItemBadgeUpdate
      );
    }

    if (
      LandStore.Instance.constructionCount > 0 ||
      LandStore.Instance.explorationCount > 0
    )
    {
      // Each flag starts true when the store reports no activity of that kind, so there is nothing
      // to look for. For example, with constructionCount 1 and explorationCount 0, exploration
      // starts true and the loop stops at the first land that has a construction.
      bool exploration =
        LandStore.Instance.explorationCount <= 0;
      bool construction =
        LandStore.Instance.constructionCount <= 0;

      // Until both flags are true, a later land with a construction or exploration repopulates the
      // same datum, so the entry shows the last such land visited before the loop breaks.
      foreach (KeyValuePair<int, Land> userLandEntry in
        LandStore.Instance.lands
      )
      {
        if (userLandEntry.Value.construction != null)
        {
          Building building =
            TechTreeStore.Instance.techTree.buildings[
              userLandEntry.Value.construction.levelRegenUnitId
            ];
          // A construction level above 1 reads "Upgrading" and any other level reads "Building";
          // for example, level 3 gives "Upgrading" with subtext "Lv. 3" plus the building name.
          string actionStr =
            userLandEntry.Value.construction.level > 1 ?
              "Upgrading" : "Building";
          string constructionString =
            string.Format(
              "Lv. {0} {1}",
              userLandEntry.Value.construction.level,
              building.name
            );

          // A target level of 0 is shown as destruction, and the subtext uses the current
          // building's level instead of the target level.
          if (userLandEntry.Value.construction.level == 0)
          {
            constructionString =
              string.Format(
                "Destroying Lv. {0} {1}",
                userLandEntry.Value.userBuilding.level,
                building.name
              );
          }

          // The tracker is keyed by the land id; the speedup lambdas below capture this tracker
          // for the land being handled.
          ConstructionTimerTracker tracker =
            (ConstructionTimerTracker)
            SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(
              TimerType.CONSTRUCTION,
              userLandEntry.Key
            );

          this.activityItemMap[ActivityMenuItemType.ACTIVITY_CONSTRUCTION].SetActive(
            true
          );
          this.activityItemMap[ActivityMenuItemType.ACTIVITY_CONSTRUCTION].Populate(
            SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.build,
            actionStr,
            constructionString,
            tracker,
            this.ConstructionLink,
            null,
            null,
            null,
            () => {
              InventoryService.ConstructionSpeedupLink(tracker);
            },
            () => {
              LandService.ConstructionSpeedup(
                this.gameObject,
                tracker
              );
            },
            null,
            this.onMenuItemBadgeUpdate
          );

          construction = true;
        }

        if (userLandEntry.Value.exploration != null)
        {
          ExplorationTimerTracker tracker =
            (ExplorationTimerTracker)
            SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(
              TimerType.EXPLORATION,
              userLandEntry.Key
            );

          this.activityItemMap[ActivityMenuItemType.ACTIVITY_EXPLORATION].SetActive(
            true
          );
          this.activityItemMap[ActivityMenuItemType.ACTIVITY_EXPLORATION].Populate(
            SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.clearCorpse,
            "Clearing Corpses",
            string.Format(
              "{0} Land", LandStore.Instance.GetFormattedExplorationLandID()
            ),
            tracker,
            this.ClaimingLandLink,
            null,
            null,
            null,
            () => {
              InventoryService.ExplorationSpeedupLink(tracker);
            },
            () => {
              LandService.ExplorationSpeedup(
                this.gameObject,
                tracker
              );
            },
            null,
            this.onMenuItemBadgeUpdate
          );

          exploration = true;
        }

        if (
          construction &&
          exploration
        )
        {
          break;
        }
      }
    }

    // Rebuilds only while observing, so calls made from StartObserving just fill the data and
    // leave the rebuild to it.
    if (this.observing)
    {
      this.UpdateMenuContent(false);
    }
  }

  /// <summary>
  /// Closes the menu before navigating, so the construction screen is not left behind the open HUD.
  /// </summary>
  public void ConstructionLink()
  {
    this.Close();

    LandService.ConstructionLink();
  }

  public void ClaimingLandLink()
  {
    this.Close();

    LandService.ExplorationLink();
  }

  /// <summary>
  /// Requirement changes can change which land is constructable, so they rerun the full land
  /// refresh.
  /// </summary>
  public void OnUserRequirementsUpdate()
  {
    this.OnLandUpdate();
  }

  /// <summary>
  /// The clan item shows whenever clan quests exist. The first started quest, in list order,
  /// supplies the timer and the quest title as subtext; if none has started, the item shows without
  /// a timer or subtext.
  /// </summary>
  public void OnGroupTimerQuestUpdate()
  {
    this.activityItemMap[ActivityMenuItemType.ACTIVITY_CLAN_TIMER_QUEST].SetActive(
      false
    );

    AbstractTimerTracker timerTracker = null;
    string quest =
      "(Clan) Adventures";
    string titleSubtext =
      string.Empty;

    if (
      DurationQuestStore.Instance.QuestInfo.clanQuests != null &&
      DurationQuestStore.Instance.QuestInfo.clanQuests.Count > 0
    )
    {
      this.activityItemMap[ActivityMenuItemType.ACTIVITY_CLAN_TIMER_QUEST].SetActive(
        true
      );

      DurationQuest questActive =
        null;

      foreach (DurationQuest clanQuest in
        DurationQuestStore.Instance.QuestInfo.clanQuests
      )
      {
        if (clanQuest.Started)
        {
          questActive = clanQuest;
          break;
        }
      }

      if (questActive != null)
      {
        timerTracker =
          SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(
            TimerType.QUESTING_CLAN_DURATION_QUEST_ACTIVE,
            questActive.id
          );

        titleSubtext =
          questActive.quest.title;
      }

      // ClanTimerQuestLink is passed in all three link slots, so every tap opens the clan quest
      // view.
      this.activityItemMap[ActivityMenuItemType.ACTIVITY_CLAN_TIMER_QUEST].Populate(
        SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.quest,
        quest,
        titleSubtext,
        timerTracker,
        this.ClanTimerQuestLink,
        this.ClanTimerQuestLink,
        this.ClanTimerQuestLink,
        null,
        null,
        null,
        null,
        this.onMenuItemBadgeUpdate
      );
    }

    if (this.observing)
    {
      this.UpdateMenuContent(false);
    }
  }

  /// <summary>
  /// Opens the timer quest dialog directly on the clan quests view; CityTimerQuestLink uses the
  /// call's default view instead.
  /// </summary>
  public void ClanTimerQuestLink()
  {
    QuestService.TimerQuestLink(
      TimerQuestDialogController.ViewState.ClanTimerQuests
    );
  }

  /// <summary>
  /// Mirrors the clan handler for city quests: hidden when the list is null or empty, otherwise
  /// timed by the first started quest.
  /// </summary>
  public void OnCityTimerQuestUpdate()
  {
    this.activityItemMap[ActivityMenuItemType.ACTIVITY_CITY_TIMER_QUEST].SetActive(
      false
    );

    AbstractTimerTracker timerTracker = null;
    string quest =
      "(City) Adventures";
    string titleSubtext =
      string.Empty;

    if (
      DurationQuestStore.Instance.QuestInfo.cityQuests != null &&
      DurationQuestStore.Instance.QuestInfo.cityQuests.Count > 0
    )
    {
      this.activityItemMap[ActivityMenuItemType.ACTIVITY_CITY_TIMER_QUEST].SetActive(
        true
      );

      DurationQuest questActive =
        null;

      foreach (DurationQuest cityQuest in
        DurationQuestStore.Instance.QuestInfo.cityQuests
      )
      {
        if (cityQuest.Started)
        {
          questActive = cityQuest;
          break;
        }
      }

      if (questActive != null)
      {
        timerTracker =
          SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(
            TimerType.QUESTING_CITY_DURATION_QUEST_ACTIVE,
            questActive.id
          );

        titleSubtext =
          questActive.quest.title;
      }

      this.activityItemMap[ActivityMenuItemType.ACTIVITY_CITY_TIMER_QUEST].Populate(
        SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.quest,
        quest,
        titleSubtext,
        timerTracker,
        this.CityTimerQuestLink,
        this.CityTimerQuestLink,
        this.CityTimerQuestLink,
        null,
        null,
        null,
        null,
        this.onMenuItemBadgeUpdate
      );
    }

    if (this.observing)
    {
      this.UpdateMenuContent(false);
    }
  }

  public void CityTimerQuestLink()
  {
    QuestService.TimerQuestLink();
  }

  /// <summary>
  /// Research stays visible even when idle, showing "Research" with no timer. When researches
  /// exist, the entry follows the first one the collection enumerates, with a tracker keyed by its
  /// researchId.
  /// </summary>
  public void OnResearchUpdate()
  {
    this.activityItemMap[ActivityMenuItemType.ACTIVITY_RESEARCH].SetActive(
      true
    );

    ResearchTimerTracker tracker =
      null;
    string research =
      "Research";
    string titleSubtext =
      string.Empty;

    if (
      RequirementStore.Instance.researches.Count > 0
    )
    {
      Research activeResearch =
        null;

      foreach (Research activeResearches in
        RequirementStore.Instance.researches.Values
      )
      {
        activeResearch =
          activeResearches;

        break;
      }

      tracker =
        (ResearchTimerTracker)
        SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(
          TimerType.RESEARCH,
          activeResearch.researchId
        );

      research =
        "Researching";

      titleSubtext =
        string.Format(
          "{0} Lv. {1}",
          activeResearch.Requirement.name,
          activeResearch.level
        );
    }

    this.activityItemMap[ActivityMenuItemType.ACTIVITY_RESEARCH].Populate(
      SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.research,
      research,
      titleSubtext,
      tracker,
      () =>
      {
        ResearchService.ResearchLink(
          openOngoingResearch: true
        );
      },
      ResearchService.ResearchLink,
      ResearchService.ResearchLink,
      null,
      () =>
      {
        InventoryService.ResearchSpeedupLink(
          tracker
        );
      },
      () =>
      {
        ResearchService.ResearchSpeedup(
          this.gameObject,
          tracker
        );
      },
      null,
      this.onMenuItemBadgeUpdate
    );

    if (this.observing)
    {
      this.UpdateMenuContent(false);
    }
  }

  /// <summary>
  /// Training is always visible. With trainings present, the first entry in enumeration order
  /// supplies the amount, troop id and the dictionary key that the timer tracker is looked up by.
  /// </summary>
  public void OnTroopTrainingUpdate()
  {
    this.activityItemMap[ActivityMenuItemType.ACTIVITY_TROOP_TRAINING].SetActive(
      true
    );

    TrainingTimerTracker tracker =
      null;
    string training =
      "Train";
    string titleSubtext =
      string.Empty;
    TroopTraining activeTraining =
      null;
    int activeTrainingKey = -1;

    if (
      TroopStore.Instance.troopTrainings.Count > 0
    )
    {
      foreach (KeyValuePair<int, TroopTraining> troopTraining in
        TroopStore.Instance.troopTrainings
      )
      {
        activeTraining =
          troopTraining.Value;
        activeTrainingKey =
          troopTraining.Key;

        break;
      }

      // The unlocked level attribute for this troop picks which stats entry names it, clamped to
      // at least 1; for example, an attribute of 0 gives index 1 and an attribute of 3 gives index
      // 3.
      int troopStatIndex =
        Math.Max(
          1,
          (int)
          AttributeStore.Instance.QuerySingleIndexed(
            AttributeType.LEVEL_UNLOCK,
            0.0f,
            AttributeContext.NONE,
            AttributeTarget.TROOPS,
            AttributeModifier.ALL,
            AttributeTarget.PER_TROOP,
            activeTraining.troopId
          )
        );

      tracker =
        (TrainingTimerTracker)
        SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(
          TimerType.TRAINING,
          activeTrainingKey
        );

      training =
        "Training";

      // The subtext appends "s" to the stat name, so an amount of 50 reads as "50" followed by the
      // pluralised name.
      titleSubtext =
        string.Format(
          "{0} {1}s",
          activeTraining.amount,
          TechTreeStore.Instance.techTree.troops[
            activeTraining.troopId
          ].stats[
            troopStatIndex
          ].name
        );
    }

    this.activityItemMap[ActivityMenuItemType.ACTIVITY_TROOP_TRAINING].Populate(
      SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.train,
      training,
      titleSubtext,
      tracker,
      () =>
      {
        TroopService.TrainingLink(
          true
        );
      },
      TroopService.TrainingLink,
      TroopService.TrainingLink,
      null,
      () =>
      {
        InventoryService.TroopTrainingSpeedupLink(
          tracker
        );
      },
      null,
      null,
      this.onMenuItemBadgeUpdate
    );

    if (this.observing)
    {
      this.UpdateMenuContent(false);
    }
  }

  /// <summary>
  /// Healing starts hidden and appears when troops are injured or a healing is in progress. With
  /// only injured troops it shows "Heal" with no timer; with a healing it uses the first entry's
  /// amount and tracker.
  /// </summary>
  public void OnTroopHealingUpdate()
  {
    this.activityItemMap[ActivityMenuItemType.ACTIVITY_TROOP_HEALING].SetActive(
      false
    );

    HealingTimerTracker tracker =
      null;
    string healing =
      "Heal";
    string titleSubtext =
      string.Empty;

    if (
      TroopStore.Instance.troopHealings.Count > 0
    )
    {
      TroopHealing activeTroopHealing =
        null;
      int activeMappingId =
        -1;

      foreach (KeyValuePair<int, TroopHealing> troopHealing in
        TroopStore.Instance.troopHealings
      )
      {
        activeTroopHealing =
          troopHealing.Value;
        activeMappingId =
          troopHealing.Key;

        break;
      }

      tracker =
        (HealingTimerTracker)
        SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(
          TimerType.HEALING,
          activeMappingId
        );

      healing =
        "Healing";

      titleSubtext =
        string.Format(
          "{0} troops",
          activeTroopHealing.amount
        );
    }

    if (
      TroopStore.Instance.GetCityInjuredTroopCount() > 0 ||
      TroopStore.Instance.troopHealings.Count > 0
    )
    {
      this.activityItemMap[ActivityMenuItemType.ACTIVITY_TROOP_HEALING].SetActive(
        true
      );

      this.activityItemMap[ActivityMenuItemType.ACTIVITY_TROOP_HEALING].Populate(
        SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.heal,
        healing,
        titleSubtext,
        tracker,
        () =>
        {
          TroopService.HealingLink(
            true
          );
        },
        TroopService.HealingLink,
        TroopService.HealingLink,
        null,
        () =>
        {
          InventoryService.TroopHealingSpeedupLink(
            tracker
          );
        },
        null,
        null,
        this.onMenuItemBadgeUpdate
      );
    }

    if (this.observing)
    {
      this.UpdateMenuContent(false);
    }
  }

  /// <summary>
  /// Precedence is tier timer, then rank timer, then the first hero able to tier up or rank up. If
  /// none applies, the datum stays inactive but is still populated with the default callbacks.
  /// </summary>
  public void OnHeroUpdate()
  {
    ActivityDatum dataEntry =
      this.activityItemMap[ActivityMenuItemType.ACTIVITY_HERO_UPGRADE];
    dataEntry.SetActive(false);

    AbstractTimerTracker timerTracker =
      null;
    string titleSubtext =
      string.Empty;
    string dragonAction =
      "Dragon Upgrade";
    ObserverCallback menuLinkCallback =
      HeroService.HeroDialogLink;
    ObserverCallback emptyCallback =
      HeroService.HeroDialogLink;
    ObserverCallback selectCallback =
      HeroService.HeroDialogLink;
    ObserverCallback selectCounterCallback =
      null;
    ObserverCallback speedupCallback =
      null;

    int tierTimerHeroType =
      HeroStore.Instance.GetTierTimerHeroType();
    int rankTimerHeroType =
      HeroStore.Instance.GetRankTimerHeroType();

    if (tierTimerHeroType > 0)
    {
      dataEntry.SetActive(true);

      UserHero userHero =
        HeroStore.Instance.userHeroes[tierTimerHeroType];

      timerTracker =
        SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(
          TimerType.HERO_TIER,
          tierTimerHeroType
        );
      dragonAction =
        "Dragon Tiering";

      // The displayed number is one more than the stored tier; for example, a heroTier of 2 shows
      // "Tier 3". The rank branch below does the same with heroRank.
      titleSubtext =
        string.Format(
          "{0} Tier {1}",
          userHero.HeroTier.name,
          userHero.heroTier + 1
        );

      menuLinkCallback = () =>
      {
        KrakenScreenController.Instance.ShowDialog<DragonSpireDialogController>(
          userHero,
          false,
          DragonSpireDialogController.Tab.RELICS
        );
      };

      selectCallback = () =>
      {
        KrakenScreenController.Instance.ShowDialog<DragonSpireDialogController>(
          userHero,
          false,
          DragonSpireDialogController.Tab.RELICS
        );
      };

      selectCounterCallback = () =>
      {
        KrakenScreenController.Instance.ShowDialog<DragonSpireDialogController>(
          userHero,
          false,
          DragonSpireDialogController.Tab.RELICS
        );
      };

      // The tracker is cast to the tier tracker type when the speedup runs, not when the lambda is
      // created.
      speedupCallback = () =>
      {
        HeroService.HeroTierSpeedup(
          this.gameObject,
          (HeroTierTimerTracker) timerTracker
        );
      };
    }
    else if (rankTimerHeroType > 0)
    {
      dataEntry.SetActive(true);

      UserHero userHero =
        HeroStore.Instance.userHeroes[rankTimerHeroType];

      timerTracker =
        SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(
          TimerType.HERO_RANK,
          rankTimerHeroType
        );
      dragonAction =
        "Dragon Ranking";

      titleSubtext =
        string.Format(
          "{0} Rank {1}",
          userHero.HeroRank.name,
          userHero.heroRank + 1
        );

      menuLinkCallback = () =>
      {
        KrakenScreenController.Instance.ShowDialog<DragonSpireDialogController>(
          userHero,
          false,
          DragonSpireDialogController.Tab.ABILITIES
        );
      };

      selectCallback = () =>
      {
        KrakenScreenController.Instance.ShowDialog<DragonSpireDialogController>(
          userHero,
          false,
          DragonSpireDialogController.Tab.ABILITIES
        );
      };

      selectCounterCallback = () =>
      {
        KrakenScreenController.Instance.ShowDialog<DragonSpireDialogController>(
          userHero,
          false,
          DragonSpireDialogController.Tab.ABILITIES
        );
      };

      speedupCallback = () =>
      {
        HeroService.HeroRankSpeedup(
          this.gameObject,
          (HeroRankTimerTracker) timerTracker
        );
      };
    }
    else
    {
      // With no timer running, the first hero in enumeration order that can tier up or rank up
      // picks the dialog tab. Only the menu link and empty callbacks are replaced, so the select
      // slot keeps HeroDialogLink, and no timer or subtext is set.
      foreach (UserHero userHero in
        HeroStore.Instance.userHeroes.Values
      )
      {
        if (userHero.CanTierUp())
        {
          dataEntry.SetActive(true);
          dragonAction =
            "Dragon Tiering";

          menuLinkCallback = () =>
          {
            KrakenScreenController.Instance.ShowDialog<DragonSpireDialogController>(
              userHero,
              false,
              DragonSpireDialogController.Tab.RELICS
            );
          };

          emptyCallback = () =>
          {
            KrakenScreenController.Instance.ShowDialog<DragonSpireDialogController>(
              userHero,
              false,
              DragonSpireDialogController.Tab.RELICS
            );
          };

          break;
        }
        else if (userHero.CanRankUp())
        {
          dataEntry.SetActive(true);
          dragonAction =
            "Dragon Ranking";

          menuLinkCallback = () =>
          {
            KrakenScreenController.Instance.ShowDialog<DragonSpireDialogController>(
              userHero,
              false,
              DragonSpireDialogController.Tab.ABILITIES
            );
          };

          emptyCallback = () =>
          {
            KrakenScreenController.Instance.ShowDialog<DragonSpireDialogController>(
              userHero,
              false,
              DragonSpireDialogController.Tab.ABILITIES
            );
          };

          break;
        }
      }
    }

    // Populate runs in every branch, so an inactive datum still carries fresh callbacks; only the
    // active flag decides whether UpdateMenuContent gives it a view.
    dataEntry.Populate(
      SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.dragon,
      dragonAction,
      titleSubtext,
      timerTracker,
      menuLinkCallback,
      selectCallback,
      emptyCallback,
      null,
      selectCounterCallback,
      speedupCallback,
      null,
      this.onMenuItemBadgeUpdate
    );

    if (this.observing)
    {
      this.UpdateMenuContent(false);
    }
  }
}
