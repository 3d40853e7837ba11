/*
 * Drives one city land tile. It turns the user's land record and the construction, exploration and
 * city-combat timers from LandStore into a single OwnedState, then rebuilds the tile's building
 * prefab, progress bar, context bubble, particles and pathing blocker to match. The four keyed
 * LandStore observers registered in OnEnable all funnel into OnLandUpdated, which picks a state
 * and calls SetState. SetState tears down and sets up visuals while _state still holds the
 * previous value, and only then notifies land-state observers. Awake registers the tile,
 * Initialize must run once before a re-enable refreshes visuals, and selection changes feed
 * SetSelectionState, which relocks the bubble and darkens accumulations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// CityLayoutLandController manages a single land tile in the city.
/// Its primary responsibility is updating the art on a particular land
/// based on the state of the land.
/// </summary>
[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(CityLandResourceTracker))]
public class CityLayoutLandController : MonoBehaviour
{
  #region OwnedState bitmask constants
  /// <summary>
  /// Each member is a single bit, so states can be ORed into masks such as
  /// UNEXPLORED_STATES_BITMASK. SetState rejects any value with more than one bit set, so the tile
  /// holds one flag at a time.
  /// </summary>
  [System.Flags]
  public enum OwnedState
  {
    UNKNOWN = 1,
    UNAVAILABLE = 1 << 1,
    UNEXPLORED = 1 << 2,
    EXPLORING = 1 << 3,
    COLLECTABLE = 1 << 4,
    AVAILABLE = 1 << 5,
    CONSTRUCTING = 1 << 6,
    CONSTRUCTED = 1 << 7,
    PVE_YES_HIDEOUT = 1 << 8,
    PVE_NO_HIDEOUT = 1 << 9,
    PVE_DYING = 1 << 10,
    PVE_WON = 1 << 11,
    PVE_FIGHTING = 1 << 12,
  }
  /// <summary>
  /// The union of UNAVAILABLE, UNEXPLORED, EXPLORING and the five PVE states. A state belongs to
  /// the group when ANDing it with the mask is non-zero: for example, PVE_WON (2048) &amp; mask =
  /// 2048, while CONSTRUCTED (128) &amp; mask = 0.
  /// </summary>
  public static OwnedState UNEXPLORED_STATES_BITMASK = OwnedState.UNAVAILABLE | OwnedState.UNEXPLORED | OwnedState.EXPLORING
    | OwnedState.PVE_YES_HIDEOUT | OwnedState.PVE_NO_HIDEOUT | OwnedState.PVE_DYING | OwnedState.PVE_WON | OwnedState.PVE_FIGHTING;
  #endregion
  /// <summary>
  /// Key for every LandStore lookup and keyed observation made here, and the id handed to
  /// observers, the progress bar and the context bubble.
  /// </summary>
  [Header( "Data Mapping" )] public int landId;

  /// <summary>
  /// Enabled and registered with PolyNav2D only through SetupPathingBlocker. CleanPathingBlocker
  /// takes it out when the land becomes collectable, available, constructing or constructed.
  /// </summary>
  [Header( "Exploration Mapping" )] public PolyNavObstacle unexploredPathingBlocker;

  /// <summary>
  /// Parent of the instantiated building, progress bar, upgrade particles and reward effects. Awake
  /// falls back to this object's transform when unset.
  /// </summary>
  [Header( "Art Mapping" )] public Transform buildingLocation;
  /// <summary>
  /// Parent of the context bubble and the default attach point for menus. Awake falls back to
  /// buildingLocation when unset.
  /// </summary>
  public Transform contextLocation;
  public MeshRenderer meshRenderer;

  /// <summary>
  /// Land-state observers receive the old and new state before _state is assigned, so reading State
  /// inside the callback still returns the old value.
  /// </summary>
  public delegate void LandStateObserver( int landId, OwnedState oldState, OwnedState newState );

  /// <summary>
  /// The private setter routes through SetState, so any assignment gets the same single-bit check,
  /// visual changes and notifications.
  /// </summary>
  public OwnedState State
  {
    get { return _state; }
    private set { SetState( value ); }
  }

  private CityLandResourceTracker resourceTracker;

  /// <summary>
  /// Null when no building is displayed; otherwise the level of the displayed prefab, which during
  /// construction is one below the level being built.
  /// </summary>
  public int? currentBuildingLevel
  {
    get { return currentBuilding == null ? (int?)null : currentBuilding.level; }
  }

  /// <summary>
  /// Set by Initialize. It lets OnEnable replay the land record after a re-enable and lets
  /// OnDisable release assets.
  /// </summary>
  private bool initialized;
  /// <summary>
  /// Assigned at the end of SetState after observers are notified, or directly by two PVE_WON
  /// branches of OnLandUpdated that skip SetState entirely.
  /// </summary>
  private OwnedState _state;
  /// <summary>
  /// These two flags keep the resource and requirement observers from being registered twice and
  /// tell OnDisable which ones to remove.
  /// </summary>
  private bool observingResources;
  private bool observingUserRequirements;
  /// <summary>
  /// Id and level of the prefab currently requested. SetState compares it with the new value to
  /// decide whether the building must be rebuilt.
  /// </summary>
  private Building currentBuilding;
  /// <summary>
  /// Instance under buildingLocation. OnBuildingPrefabUpdate replaces it and CleanBuildingAssets
  /// destroys it.
  /// </summary>
  private GameObject buildingObject;
  /// <summary>
  /// Taken from the layout controller's pool while CONSTRUCTING. It is returned via Destroy when a
  /// rebuild happens in any other state.
  /// </summary>
  private ConstructionParticleController constructionParticles;
  private CityStructureController structureController;
  /// <summary>
  /// The same component as structureController when the structure is a BuildingController; it
  /// receives level, lock and upgradability updates.
  /// </summary>
  private BuildingController buildingController;
  private BuildingProgressBarController buildingProgressBar;
  private LandContextBubble landContextBubble;
  /// <summary>
  /// The float.MinValue vector is a sentinel meaning "not yet captured". SetupContextBubble records
  /// the bubble's first local position here so it can restore it when no structure is present.
  /// </summary>
  private Vector3 originalLandContextBubblePos;
  /// <summary>
  /// A HashSet, so adding the same delegate twice registers it only once.
  /// </summary>
  private HashSet<LandStateObserver> landStateObservers = new HashSet<LandStateObserver>();
  private SelectionState selectionState = SelectionState.NOSELECTION;
  /// <summary>
  /// Forces the next pass through SetState's building block to rebuild even when the Building
  /// values match. It is set by OnEnable and by the CONSTRUCTING and CONSTRUCTED cases, and cleared
  /// once the rebuild runs.
  /// </summary>
  private bool forceUpdateBuilding = false;
  /// <summary>
  /// Troops whose death animations PlayPveTargetDeathAnimation starts and then waits on.
  /// </summary>
  private IList<RealmTroopController> pveTargetTroops = new List<RealmTroopController>();


  public delegate void SelectionStateObserver( int landId, SelectionState landState );

  /// <summary>
  /// NOSELECTION means no land is selected, SELECTED means this land is, and NOTSELECTED means a
  /// different land is.
  /// </summary>
  public enum SelectionState
  {
    NOSELECTION,
    SELECTED,
    NOTSELECTED
  }

  private HashSet<SelectionStateObserver> selectionStateObservers = new HashSet<SelectionStateObserver>();

  /// <summary>
  /// This controller is the owner key for its asset queries, so ClearQueriedAssets(this) drops
  /// every load the tile has requested at once.
  /// </summary>
  protected AssetStore assetStore
  {
    get { return AssetStore.Instance; }
  }

  public void Awake()
  {
    // Sentinel for "original bubble position not recorded yet"; see SetupContextBubble.
    originalLandContextBubblePos = new Vector3( float.MinValue, float.MinValue, float.MinValue );
    resourceTracker = this.GetComponent<CityLandResourceTracker>();
    if ( buildingLocation == null )
    {
      buildingLocation = transform;
    }
    if ( contextLocation == null )
    {
      contextLocation = buildingLocation;
    }
    // UNKNOWN matches no case in SetState and builds no Building. Because _state starts at 0,
    // which is no named flag, this still counts as a change and notifies observers.
    SetState( OwnedState.UNKNOWN );
    // Registration happens in Awake, so the layout controller knows the tile before its OnEnable
    // or Initialize runs.
    CityLayoutController.Instance.RegisterLandController( landId, this );
  }

  public void OnEnable()
  {
    // Each of these keyed callbacks ignores its arguments and re-derives the state through
    // OnLandUpdated.
    Singleton<LandStore>.Instance.userLandStates.ObserveKey( landId, OnLandStateUpdate );
    Singleton<LandStore>.Instance.userConstructions.ObserveKey( landId, OnConstructionTimerUpdate );
    Singleton<LandStore>.Instance.userExplorations.ObserveKey( landId, OnExplorationTimerUpdate );
    Singleton<LandStore>.Instance.userCityCombats.ObserveKey( landId, OnCityCombatTimerUpdate );
    // On the first enable State is still UNKNOWN, so these observers are added later by SetState;
    // this branch restores them on a re-enable.
    if ( State == OwnedState.CONSTRUCTED && !observingResources )
    {
      Singleton<ResourceStore>.Instance.displayedResources.Observe( OnResourceUpdate );
      observingResources = true;
    }
    if ( State == OwnedState.CONSTRUCTED || State == OwnedState.AVAILABLE )
    {
      if ( !observingUserRequirements )
      {
        Singleton<RequirementStore>.Instance.userRequirements.Observe( OnUserRequirementUpdate );
        observingUserRequirements = true;
      }
    }
    // OnDisable destroyed the building, so a re-enable forces a rebuild and replays the current
    // record. The first enable skips this because Initialize does the first evaluation.
    if ( initialized )
    {
      forceUpdateBuilding = true;
      OnLandStateUpdate( null, Singleton<LandStore>.Instance.userLandStates.GetValueOrDefault( landId ) );
    }

    // Subscribe first, then apply the current vignette once so the tile matches it immediately.
    CityLayoutController.Instance.vignetteController.Observe( OnVignetteUpdate );
    OnVignetteUpdate( CityLayoutController.Instance.vignetteController.Active,
      CityLayoutController.Instance.vignetteController.Color );
  }

  /// <summary>
  /// The first full evaluation of the land record. initialized is set only after it, and selection
  /// observation starts last.
  /// </summary>
  public void Initialize()
  {
    OnLandStateUpdate( null, Singleton<LandStore>.Instance.userLandStates.GetValueOrDefault( landId ) );
    initialized = true;
    CityLayoutController.Instance.ObserveLandSelections( OnLandSelected );
  }

  public void OnDisable()
  {
    Singleton<LandStore>.Instance.userLandStates.RemoveObservationOnKey( landId, OnLandStateUpdate );
    Singleton<LandStore>.Instance.userConstructions.RemoveObservationOnKey( landId, OnConstructionTimerUpdate );
    Singleton<LandStore>.Instance.userExplorations.RemoveObservationOnKey( landId, OnExplorationTimerUpdate );
    Singleton<LandStore>.Instance.userCityCombats.RemoveObservationOnKey( landId, OnCityCombatTimerUpdate );

    if ( observingResources )
    {
      Singleton<ResourceStore>.Instance.displayedResources.RemoveObservation( OnResourceUpdate );
      observingResources = false;
    }
    if ( observingUserRequirements )
    {
      Singleton<RequirementStore>.Instance.userRequirements.RemoveObservation( OnUserRequirementUpdate );
      observingUserRequirements = false;
    }

    // Assets are only released after Initialize, which is what loaded them.
    if ( initialized )
    {
      // Free up any asset references.
      assetStore.ClearQueriedAssets( this );
      CleanBuildingAssets();
    }

    // Removes every context-bubble observation UpdateLandContextBubble may have added, for all
    // building types, because the shown code does not track which ones were registered.
    Singleton<TroopStore>.Instance.troopTrainings.RemoveObservation( UpdateTrainingPitContextBubble );
    Singleton<TroopStore>.Instance.cityInjuredTroops.RemoveObservation( UpdateHospitalContextBubble );
    Singleton<TroopStore>.Instance.troopHealings.RemoveObservation( UpdateHospitalContextBubble );
    Singleton<ResourceStore>.Instance.userEnergy.RemoveObservationOnKey( 2,
      UpdateHospitalContextBubble );
    Singleton<RequirementStore>.Instance.researches.RemoveObservation( UpdateUniversityContextBubble );
    AllyStore.Instance.allyStatsInfo.RemoveObservation( UpdateWarritoriumContextBubble );
    Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey( AttributeKey.ALLY_SLOTS_ADDITION,
      UpdateWarritoriumContextBubble );
    Singleton<NoticeStore>.Instance.notices.RemoveObservation( UpdateWarritoriumContextBubble );
    Singleton<NoticeStore>.Instance.RemoveNoticeViewedCallback( UpdateWarritoriumContextBubble );
    Singleton<HeroStore>.Instance.userHeroes.RemoveObservation( UpdateDragonSpireContextBubble );
    Singleton<HeroStore>.Instance.heroTierTimers.RemoveObservation( UpdateDragonSpireContextBubble );
    Singleton<HeroStore>.Instance.heroRankTimers.RemoveObservation( UpdateDragonSpireContextBubble );
    Singleton<ClanRewardStore>.Instance.chests.RemoveObservation( UpdateClanTavernContextBubble );
    Singleton<DurationQuestStore>.Instance.observableQuestInfo.RemoveObservation( UpdateTownHallContextBubble );
    Singleton<RequirementStore>.Instance.userRequirements.RemoveObservation( UpdateRubbleContextBubble );

    CityLayoutController.Instance.vignetteController.RemoveObservation( OnVignetteUpdate );
  }

  /// <summary>
  /// Reads all four records for this land and maps them to one OwnedState, checking timers through
  /// TimeSyncStore.TimeRemained.
  /// </summary>
  public void OnLandUpdated()
  {
    Construction userConstructionInfo = Singleton<LandStore>.Instance.userConstructions.GetValueOrNull( landId );
    Exploration userExplorationInfo = Singleton<LandStore>.Instance.userExplorations.GetValueOrNull( landId );
    CityCombat userCityCombatInfo = Singleton<LandStore>.Instance.userCityCombats.GetValueOrNull( landId );
    UserLandState userLandInfo = Singleton<LandStore>.Instance.userLandStates.GetValueOrNull( landId );
    // The resource observation is dropped on every evaluation; only the BUILT branch re-adds it.
    Singleton<ResourceStore>.Instance.displayedResources.RemoveObservation( OnResourceUpdate );

    // A land with no user record is shown as UNAVAILABLE.
    if ( userLandInfo == null )
    {
      SetState( OwnedState.UNAVAILABLE, userLandInfo );
    }
    else
    {
      switch ( userLandInfo.state )
      {
        case LandState.PVE:
          // Show fighting when the user is targeted during an enemy attack.
          if ( userCityCombatInfo != null
               && Singleton<TimeSyncStore>.Instance.TimeRemained( userCityCombatInfo.completionDate ).TotalSeconds > 0 )
          {
            // While the combat timer runs, the state passes through PVE_YES_HIDEOUT, which loads
            // the hideout sprite, and then PVE_FIGHTING, which swaps the bubble for a progress
            // bar. Observers see both transitions.
            SetState( OwnedState.PVE_YES_HIDEOUT, userLandInfo );
            SetState( OwnedState.PVE_FIGHTING, userLandInfo );
          }
          else if ( State == OwnedState.PVE_FIGHTING )
          {
            // Once the combat record is gone or its timer has reached zero while the state is
            // still FIGHTING, the land is marked won.
            SetState( OwnedState.PVE_WON, userLandInfo );
          }
          else if ( Singleton<TechTreeStore>.Instance.GetLandPveByLandId( userLandInfo.landId,
                      userLandInfo.landPveIndex.Value ).displayedAsset != null )
          {
            // Coming from PVE_WON, _state is assigned directly and only the bubble is refreshed,
            // so no observer notification, sprite load or sort-order change happens.
            if ( _state == OwnedState.PVE_WON )
            {
              _state = OwnedState.PVE_YES_HIDEOUT;
              SetupContextBubble();
            }
            else
            {
              SetState( OwnedState.PVE_YES_HIDEOUT, userLandInfo );
            }
          }
          else
          {
            // When no pve monster visualization is available, set State directly.
            if ( _state == OwnedState.PVE_WON )
            {
              // The same direct assignment as above, without even a bubble refresh.
              _state = OwnedState.PVE_NO_HIDEOUT;
            }
            else
            {
              SetState( OwnedState.PVE_NO_HIDEOUT, userLandInfo );
            }
          }
          break;
        case LandState.COLLECTABLE:
          SetState( OwnedState.COLLECTABLE, userLandInfo );
          break;
        case LandState.UNEXPLORED:
          if ( userExplorationInfo != null
               && Singleton<TimeSyncStore>.Instance.TimeRemained( userExplorationInfo.completionDate ).TotalSeconds >
               0 )
          {
            // An exploration timer with time left, for example 30 seconds, shows EXPLORING; a
            // timer at or past zero falls through.
            SetState( OwnedState.EXPLORING, userLandInfo );
          }
          else if ( State == OwnedState.PVE_FIGHTING )
          {
            // The land turned UNEXPLORED while still fighting, so the tile plays the troop deaths
            // first. PlayPveTargetDeathAnimation later sets UNEXPLORED itself.
            SetState( OwnedState.PVE_DYING, userLandInfo );
          }
          else
          {
            SetState( OwnedState.UNEXPLORED, userLandInfo );
          }
          break;
        case LandState.UNBUILT:
          if ( userConstructionInfo != null
               && Singleton<TimeSyncStore>.Instance.TimeRemained( userConstructionInfo.completionDate ).TotalSeconds >
               0.0f )
          {
            // A construction with time remaining means a first build is in progress; with none,
            // the tile is free to build on.
            SetState( OwnedState.CONSTRUCTING, userLandInfo );
          }
          else
          {
            SetState( OwnedState.AVAILABLE, userLandInfo );
          }
          break;
        case LandState.BUILT:
          // Re-observes resources and refreshes upgradability immediately, before the state is
          // applied.
          Singleton<ResourceStore>.Instance.displayedResources.Observe( OnResourceUpdate );
          OnResourceUpdate();
          if ( userConstructionInfo != null
               && Singleton<TimeSyncStore>.Instance.TimeRemained( userConstructionInfo.completionDate ).TotalSeconds >
               0.0f )
          {
            // A BUILT land with a running construction timer is being upgraded, so it shows
            // CONSTRUCTING.
            SetState( OwnedState.CONSTRUCTING, userLandInfo );
          }
          else
          {
            SetState( OwnedState.CONSTRUCTED, userLandInfo );
          }
          break;
        default:
          SetState( OwnedState.UNAVAILABLE, userLandInfo );
          break;
      }
    }
    // Tracking is reset for every outcome, including a null record.
    resourceTracker.SetupTracking( userLandInfo );
  }

  /// <summary>
  /// This and the three timer callbacks below ignore their old and new values and rebuild
  /// everything from the current store contents.
  /// </summary>
  public void OnLandStateUpdate( UserLandState oldLandState, UserLandState newLandState )
  {
    OnLandUpdated();
  }

  public void OnConstructionTimerUpdate( Construction oldTimerState, Construction newTimerState )
  {
    OnLandUpdated();
  }

  public void OnExplorationTimerUpdate( Exploration oldTimerState, Exploration newTimerState )
  {
    OnLandUpdated();
  }

  public void OnCityCombatTimerUpdate( CityCombat oldTimerState, CityCombat newTimerState )
  {
    OnLandUpdated();
  }

  /// <summary>
  /// Reapplying the same AVAILABLE state re-evaluates whether ConstructionDisplayedByLand shows the
  /// bubble. Because the state is unchanged, observers are not notified.
  /// </summary>
  public void OnUserRequirementUpdate()
  {
    if ( State == OwnedState.AVAILABLE )
    {
      SetState( State, Singleton<LandStore>.Instance.userLandStates.GetValueOrNull( landId ) );
      OnResourceUpdate();
    }
  }

  /// <summary>
  /// The whole body runs with _state still holding the previous state, which the transition checks
  /// below rely on. landState must be non-null for PVE_YES_HIDEOUT and CONSTRUCTED.
  /// </summary>
  public void SetState( OwnedState newState, UserLandState landState = null )
  {
    // Badbit check: newState can only be one single state.
    if ( ( newState & ( newState - 1 ) ) != 0 )
    {
      JALMELIO.Utility.Logging.LogError( "CityLayoutLandController: {0} attempted to set state to multiple values! {1}",
        landId, (int)newState );
      return;
    }

    // Only CONSTRUCTING and CONSTRUCTED fill this in. Left null, the building block below removes
    // any displayed building.
    Building newBuilding = null;
    switch ( newState )
    {
      case OwnedState.UNAVAILABLE:
        CleanProgressBar();
        HideContextBubble();
        CleanContextBubble();
        break;
      case OwnedState.UNEXPLORED:
        CleanProgressBar();
        SetupContextBubble();
        break;
      case OwnedState.PVE_YES_HIDEOUT:
        CleanProgressBar();
        SetupContextBubble();
        // Raises the bubble 10 sorting orders above its current value so the hideout bubble draws
        // over neighbouring overlays.
        landContextBubble.GetComponent<Canvas>().sortingOrder += 10;
        string animationPrefabName = AssetStore.GetChannelName( AssetChannel.CityBuilding ) + "_"
                                     + Singleton<TechTreeStore>.Instance.GetLandPveByLandId( landState.landId,
                                       landState.landPveIndex.Value ).displayedAsset;
        // Clears the tile's earlier queries before requesting the hideout sprite named from the
        // channel and the PVE's displayedAsset.
        assetStore.ClearQueriedAssets( this );
        assetStore.GetAssetAsync<Sprite>( this, animationPrefabName, ( sprite ) =>
        {
        } );
        break;

      case OwnedState.PVE_NO_HIDEOUT:
        CleanProgressBar();
        SetupContextBubble();
        landContextBubble.GetComponent<Canvas>().sortingOrder += 10;
        break;

      case OwnedState.EXPLORING:
      // Exploration and combat share the timer progress bar in place of the bubble.
      case OwnedState.PVE_FIGHTING:
        SetupProgressBar( this.landId );
        CleanContextBubble();
        break;

      case OwnedState.PVE_DYING:
        CleanProgressBar();
        CleanContextBubble();
        // StartCoroutine runs the routine up to its first yield at once, so death animations start
        // before _state becomes PVE_DYING at the end of this call.
        StartCoroutine( PlayPveTargetDeathAnimation( landState ) );
        break;

      case OwnedState.PVE_WON:
        CleanProgressBar();
        SetupContextBubble();
        break;

      case OwnedState.COLLECTABLE:
        CleanProgressBar();
        // Cleaning and then setting up creates a fresh bubble. A selected tile is deselected
        // through OnLandClicked(-1).
        CleanContextBubble();
        SetupContextBubble();
        CleanPathingBlocker();
        CleanBuildingAssets();
        if ( selectionState == SelectionState.SELECTED )
        {
          CityLayoutController.Instance.OnLandClicked( -1 );
        }
        break;
      case OwnedState.AVAILABLE:
        CleanProgressBar();
        CleanBuildingAssets();
        if ( LandService.ConstructionDisplayedByLand( landId ) )
        {
          SetupContextBubble();
        }
        else
        {
          HideContextBubble();
        }
        CleanPathingBlocker();
        // _state is still the previous state here, so deselection only happens when exploration
        // has just finished.
        if ( selectionState == SelectionState.SELECTED
             && ( _state == OwnedState.EXPLORING ) )
        {
          CityLayoutController.Instance.OnLandClicked( -1 );
        }
        if ( !observingUserRequirements )
        {
          Singleton<RequirementStore>.Instance.userRequirements.Observe( OnUserRequirementUpdate );
          observingUserRequirements = true;
        }
        break;
      case OwnedState.CONSTRUCTING:
        SetupProgressBar( landId );
        CleanContextBubble();
        this.forceUpdateBuilding = true;
        CleanPathingBlocker();

        // set the current building
        Construction construction = Singleton<LandStore>.Instance.userConstructions.GetValueOrNull( landId );
        // The prefab shown is one level below the level under construction. Construction level 3
        // shows level 2, and a first build at level 1 shows level 0. A missing construction record
        // leaves newBuilding null, so the building is removed.
        if ( construction != null )
        {
          newBuilding = new Building( construction.levelRegenUnitId, construction.level - 1 );
        }
        break;
      case OwnedState.CONSTRUCTED:
        CleanProgressBar();
        CleanBuildingAssets();
        this.forceUpdateBuilding = true;
        CleanPathingBlocker();

        if ( !observingResources )
        {
          Singleton<ResourceStore>.Instance.displayedResources.Observe( OnResourceUpdate );
          observingResources = true;
        }

        if ( !observingUserRequirements )
        {
          Singleton<RequirementStore>.Instance.userRequirements.Observe( OnUserRequirementUpdate );
          observingUserRequirements = true;
        }

        // set the current building
        newBuilding = new Building( landState.buildingId.Value, landState.buildingLevel.Value );
        break;
    }

    // The building block runs for UNKNOWN, UNAVAILABLE, PVE_FIGHTING, PVE_WON, COLLECTABLE,
    // AVAILABLE, CONSTRUCTING and CONSTRUCTED. Exploration, hideout and dying states keep what is
    // shown or are handled by the rubble block below.
    if ( newState != OwnedState.UNEXPLORED
         && newState != OwnedState.EXPLORING
         && newState != OwnedState.PVE_NO_HIDEOUT
         && newState != OwnedState.PVE_YES_HIDEOUT
         && newState != OwnedState.PVE_DYING )
    {
      // With newBuilding null and a building displayed, this clears it once; later null-state
      // calls skip because both values are null.
      if ( !Building.Equals( newBuilding, currentBuilding ) || forceUpdateBuilding )
      {
        assetStore.ClearQueriedAssets( this );
        CleanBuildingAssets();
        forceUpdateBuilding = false;

        // Computed now because _state changes only at the end. A CONSTRUCTING to CONSTRUCTED
        // transition plays the upgrade burst once the new prefab arrives.
        bool shouldPlayUpgradeParticles = ( _state == OwnedState.CONSTRUCTING && newState == OwnedState.CONSTRUCTED );
        bool shouldShowConstructionParticles = ( newState == OwnedState.CONSTRUCTING );
        currentBuilding = newBuilding;
        if ( currentBuilding != null )
        {
          // Particles come from the pool only once and are reused across repeated CONSTRUCTING
          // passes.
          if ( shouldShowConstructionParticles && constructionParticles == null )
          {
            constructionParticles =
              CityLayoutController.Instance.constructionParticlePool.GetObject<ConstructionParticleController>();
          }
          // The callback runs after the asynchronous load and uses the newState and landState
          // captured from this call.
          assetStore.GetCityBuildingPrefabAsync( this, currentBuilding.id, currentBuilding.level,
            ( buildingPrefab ) =>
            {
              this.OnBuildingPrefabUpdate( buildingPrefab, landState );
              // A first build in progress, at level 0 while CONSTRUCTING, gets no
              // building-specific bubble.
              if ( newState != OwnedState.CONSTRUCTING || currentBuilding.level > 0 )
              {
                UpdateLandContextBubble();
              }
              if ( shouldPlayUpgradeParticles )
              {
                ParticleSystem upgradeParticle = Instantiate( CityLayoutController.Instance.buildingUpgradeParticlePrefab,
                  buildingLocation ) as ParticleSystem;
                upgradeParticle.transform.localPosition = Vector3.zero;
              }
            }, true );
        }

        // Any rebuild outside CONSTRUCTING returns the particles to the pool.
        if ( !shouldShowConstructionParticles && constructionParticles != null )
        {
          constructionParticles.Destroy();
          constructionParticles = null;
        }

        // Reopens the city menu so it attaches to the rebuilt structure.
        if ( selectionState == SelectionState.SELECTED )
        {
          ShowContextMenu();
        }
      }
    }
    // EXPLORING always reloads the rubble. UNEXPLORED loads it only when nothing is shown, so an
    // existing object is kept. The asset is PVE index 0's corpse, or "GoblinRubble1" when there is
    // no PVE, and the default building prefab is passed as the last argument.
    if ( newState == OwnedState.EXPLORING
         || ( newState == OwnedState.UNEXPLORED
              && buildingObject == null ) )
    {
      assetStore.ClearQueriedAssets( this );
      CleanBuildingAssets();
      var currentPve = Singleton<TechTreeStore>.Instance.GetLandPveByLandId( this.landId, 0 );
      GameObject defaultBuildingPrefab = AssetStore.Instance.GetDefaultCityBuildingPrefab( this );
      string rubblePrefabName =
        AssetStore.GetAssetName( AssetChannel.CityBuilding, currentPve != null ? currentPve.GetCorpseAssetName() : "GoblinRubble1" );
      AssetStore.Instance.GetAssetAsync<GameObject>( this, rubblePrefabName, ( buildingPrefab ) =>
      {
        this.OnBuildingPrefabUpdate( buildingPrefab, landState );
        UpdateLandContextBubble();
      }, defaultBuildingPrefab );
    }

    // Replace locked overlay with collect particles on collect:
    if ( ( newState == OwnedState.AVAILABLE || newState == OwnedState.COLLECTABLE )
         && _state == OwnedState.EXPLORING )
    {
      ParticleSystem upgradeParticle = Instantiate( CityLayoutController.Instance.buildingUpgradeParticlePrefab,
        buildingLocation ) as ParticleSystem;
      upgradeParticle.transform.localPosition = Vector3.zero;
    }

    // Observers fire only on a real change and before assignment; same-state calls such as
    // OnUserRequirementUpdate stay silent.
    if ( _state != newState )
    {
      NotifyLandStateObservers( _state, newState );
      _state = newState;
    }
    // Reapplied after _state is updated so the bubble lock rules follow the new state.
    SetSelectionState( selectionState );
  }

  private void UpdateLandContextBubble()
  {
    // Id 0 or no building means there is nothing type-specific to show.
    if ( currentBuilding == null || currentBuilding.id == 0 )
    {
      return;
    }

    // A level 0 building is rubble; its bubble follows whether level 1 can be built. Rubble
    // observation is dropped once the building has a real level.
    if ( currentBuilding.level <= 0 )
    {
      UpdateRubbleContextBubble();
      Singleton<RequirementStore>.Instance.userRequirements.Observe( UpdateRubbleContextBubble );
    }
    else
    {
      Singleton<RequirementStore>.Instance.userRequirements.RemoveObservation( UpdateRubbleContextBubble );
      // Each building type sets its bubble from current data and then subscribes to the stores
      // that can change it. COMMUNITY gets neither.
      switch ( Singleton<TechTreeStore>.Instance.techTree.buildings[currentBuilding.id].type )
      {
        case BuildingType.TOWN_HALL:
          UpdateTownHallContextBubble();
          Singleton<DurationQuestStore>.Instance.observableQuestInfo.Observe( UpdateTownHallContextBubble );
          break;
        case BuildingType.DRAGON:
          UpdateDragonSpireContextBubble();
          Singleton<HeroStore>.Instance.userHeroes.Observe( UpdateDragonSpireContextBubble );
          Singleton<HeroStore>.Instance.heroTierTimers.Observe( UpdateDragonSpireContextBubble );
          Singleton<HeroStore>.Instance.heroRankTimers.Observe( UpdateDragonSpireContextBubble );

          break;
        case BuildingType.LAB:
          UpdateUniversityContextBubble();
          Singleton<RequirementStore>.Instance.researches.Observe( UpdateUniversityContextBubble );
          break;
        case BuildingType.COMMUNITY:
          break;
        case BuildingType.TRAIN_OFFICE:
          UpdateTrainingPitContextBubble();
          Singleton<TroopStore>.Instance.troopTrainings.Observe( UpdateTrainingPitContextBubble );
          break;
        case BuildingType.HOSPITAL:
          UpdateHospitalContextBubble();
          Singleton<TroopStore>.Instance.cityInjuredTroops.Observe( UpdateHospitalContextBubble );
          Singleton<TroopStore>.Instance.troopHealings.Observe( UpdateHospitalContextBubble );
          Singleton<ResourceStore>.Instance.userEnergy.ObserveKey( 2,
            UpdateHospitalContextBubble );
          break;
        case BuildingType.TAVERN:
          UpdateClanTavernContextBubble();
          Singleton<ClanRewardStore>.Instance.chests.Observe( UpdateClanTavernContextBubble );
          break;
        case BuildingType.WARHALL:
          UpdateWarritoriumContextBubble();
          AllyStore.Instance.allyStatsInfo.Observe( UpdateWarritoriumContextBubble );
          Singleton<AttributeStore>.Instance.attributes.ObserveKey( AttributeKey.ALLY_SLOTS_ADDITION,
            UpdateWarritoriumContextBubble );
          Singleton<NoticeStore>.Instance.notices.Observe( UpdateWarritoriumContextBubble );
          Singleton<NoticeStore>.Instance.AddNoticeViewedCallback( UpdateWarritoriumContextBubble );
          break;
        case BuildingType.WALL:
          UpdateWallContextBubble();
          break;
      }
    }
  }

  private void UpdateTrainingPitContextBubble()
  {
    // The bubble shows only when no training is running.
    if ( Singleton<TroopStore>.Instance.troopTrainings.Count == 0 )
    {
      SetupContextBubble();
    }
    else
    {
      CleanContextBubble();
    }
  }

  private void UpdateHospitalContextBubble()
  {
    ulong cityInjuredTroopsCount = Singleton<TroopStore>.Instance.GetCityInjuredTroopCount();
    // The bubble shows when injured troops exist and no healing is running; for example, 5 injured
    // with 1 healing hides it.
    if ( cityInjuredTroopsCount > 0 && Singleton<TroopStore>.Instance.troopHealings.Count == 0 )
    {
      SetupContextBubble();
    }
    else
    {
      CleanContextBubble();
    }
  }

  /// <summary>
  /// Adapter for keyed and value observers that pass old and new values; both are ignored.
  /// </summary>
  private void UpdateHospitalContextBubble( object oldValue, object newValue )
  {
    UpdateHospitalContextBubble();
  }


  private void UpdateUniversityContextBubble()
  {
    // The bubble shows only when no research is running.
    if ( Singleton<RequirementStore>.Instance.researches.Count == 0 )
    {
      SetupContextBubble();
    }
    else
    {
      CleanContextBubble();
    }
  }

  private void UpdateWarritoriumContextBubble()
  {
    var allyStats = AllyStore.Instance.Stats;
    var slots = (int)Singleton<AttributeStore>.Instance.GetValueForAttributeKey( AttributeKey.ALLY_SLOTS_ADDITION );
    // The bubble needs a free ally slot and either a pending ally notice or no allies at all. With
    // 3 slots, 1 ally and no notices it hides; with 3 slots and 0 allies it shows.
    if ( slots - allyStats.count > 0
         && ( Singleton<NoticeStore>.Instance.GetAllyNoticeCount() > 0 || AllyStore.Instance.Stats.count == 0 ) )
    {
      SetupContextBubble();
    }
    else
    {
      CleanContextBubble();
    }
  }

  private void UpdateWarritoriumContextBubble( object oldAllySlots, object newAllySlots )
  {
    UpdateWarritoriumContextBubble();
  }

  private void UpdateDragonSpireContextBubble()
  {
    if ( HeroService.DragonUpdateAvailable() )
    {
      SetupContextBubble();
    }
    else
    {
      CleanContextBubble();
    }
  }

  private void UpdateClanTavernContextBubble()
  {
    if ( Singleton<ClanRewardStore>.Instance.chests.Count > 0 )
    {
      SetupContextBubble();
    }
    else
    {
      CleanContextBubble();
    }
  }

  private void UpdateTownHallContextBubble()
  {
    // City quest badges always show the bubble; clan quest badges count only once unfolding step
    // GROUP 1 is reached.
    if ( Singleton<DurationQuestStore>.Instance.CityQuestBadgeCount > 0
         || ( Singleton<DurationQuestStore>.Instance.ClanQuestBadgeCount > 0
              && UnfoldingService.IsUnfolded( UnfoldingStep.GROUP, 1 ) ) )
    {
      SetupContextBubble();
    }
    else
    {
      CleanContextBubble();
    }
  }

  private void UpdateRubbleContextBubble()
  {
    // Checks the next level, so level 0 rubble asks about level 1, and also locks the building
    // when it is unavailable.
    var constructability = BuildingConstructability.Get( landId, currentBuilding.id, currentBuilding.level + 1, false, false );
    if ( constructability.available )
    {
      SetupContextBubble();
    }
    else
    {
      CleanContextBubble();
    }

    if ( buildingController != null )
    {
      buildingController.SetLocked( !constructability.available );
    }
  }

  private void UpdateWallContextBubble()
  {
    // Walls always show their bubble.
    SetupContextBubble();
  }

  private IEnumerator PlayPveTargetDeathAnimation( UserLandState landState )
  {
    foreach ( RealmTroopController troop in pveTargetTroops )
    {
      troop.animator.PlayDeathAnimation();
    }

    // Waits one frame so the death animations have started before their state is polled.
    yield return null;

    while ( true )
    {
      bool isAnimPlaying = false;
      foreach ( RealmTroopController troop in pveTargetTroops )
      {
        if ( troop == null )
        {
          continue;
        }
        Animator troopAnimator = troop.GetComponent<AnimatorParameterController>().animator;
        // A troop still transitioning, or with normalizedTime below 1 on layer 0, keeps the loop
        // waiting. Null troops are skipped, and an empty list ends the loop after that one frame.
        if ( troopAnimator.IsInTransition( 0 ) )
        {
          isAnimPlaying = true;
          break;
        }
        AnimatorStateInfo curAnimStateInfo = troopAnimator.GetCurrentAnimatorStateInfo( 0 );
        if ( curAnimStateInfo.normalizedTime < 1.0f )
        {
          isAnimPlaying = true;
          break;
        }
      }

      if ( !isAnimPlaying )
      {
        break;
      }
      yield return null;
    }

    // After the animations finish, the tile shows UNEXPLORED and then re-derives its state from
    // the store through OnLandStateUpdate.
    SetState( OwnedState.UNEXPLORED, landState );
    if ( landState != null )
    {
      OnLandStateUpdate( null, landState );
    }
  }

  protected void OnBuildingPrefabUpdate( GameObject buildingPrefab, UserLandState landState )
  {
    // Destroys any previous building so only one instance sits under buildingLocation.
    CleanBuildingAssets();
    buildingObject = Instantiate( buildingPrefab, buildingLocation, false ) as GameObject;
    buildingObject.transform.localPosition = Vector3.zero;
    structureController = buildingObject.GetComponent<CityStructureController>();
    if ( structureController )
    {
      structureController.Setup();
      structureController.FixHighlightMaterials( CityLayoutController.Instance.spriteHighlight );
      buildingController = structureController as BuildingController;
      if ( buildingController != null )
      {
        // A land without buildingLevel is shown at level 0.
        buildingController.SetLevel( landState.buildingLevel == null ? 0 : landState.buildingLevel.Value );
      }
    }

    if ( constructionParticles != null )
    {
      // Moves the construction particles onto the newly created structure.
      constructionParticles.AttachToBuilding( structureController );
    }
    // A new object needs the menu position, selection highlight and vignette colour reapplied.
    if ( selectionState == SelectionState.SELECTED )
    {
      ShowContextMenu();
    }
    SetSelectionState( selectionState );
    OnVignetteUpdate( CityLayoutController.Instance.vignetteController.Active,
      CityLayoutController.Instance.vignetteController.Color );
  }

  private void CleanBuildingAssets()
  {
    if ( buildingObject != null )
    {
      Destroy( buildingObject );
      buildingObject = null;
    }
  }

  protected void SetupProgressBar( int landId )
  {
    // The bar is created once and reused; Setup rebinds it to the land on every call.
    if ( buildingProgressBar == null )
    {
      var newObject =
        Instantiate( CityLayoutController.Instance.progressBarPrefab, buildingLocation, false ) as GameObject;
      buildingProgressBar = newObject.GetComponent<BuildingProgressBarController>();
      newObject.GetComponent<Canvas>().sortingOrder = KrakenUtility.CityOverlayTransformToSortingOrder( newObject.transform );
    }
    buildingProgressBar.Setup( landId );
  }

  protected void CleanProgressBar()
  {
    if ( buildingProgressBar != null )
    {
      Destroy( buildingProgressBar.gameObject );
      buildingProgressBar = null;
    }
  }

  /// <summary>
  /// Precedence: the structure's contextBubbleAttachPoint, then its pivot, then contextLocation.
  /// </summary>
  public Vector3 GetContextPoint()
  {
    var result = contextLocation.position;
    if ( structureController != null )
    {
      result = structureController.contextBubbleAttachPoint != null
        ? structureController.contextBubbleAttachPoint.position
        : structureController.pivot.position;
    }
    return result;
  }

  protected void SetupContextBubble()
  {
    // make a context bubble if one does not exist
    if ( landContextBubble == null || landContextBubble.gameObject == null )
    {
      landContextBubble =
        ( Instantiate( CityLayoutController.Instance.contextBubblePrefab, contextLocation, false ) as GameObject ).
          GetComponent<LandContextBubble>();
      // The sorting order is set only on creation, from the structure pivot when one exists.
      landContextBubble.GetComponent<Canvas>().sortingOrder =
        KrakenUtility.CityOverlayTransformToSortingOrder( structureController != null ? structureController.pivot : contextLocation );
    }

    // setup the context bubble at the proper transform
    landContextBubble.Setup( landId );
    landContextBubble.transform.SetParent( contextLocation, false );
    // This initial lock is refined by SetSelectionState according to the state.
    landContextBubble.Locked = ( selectionState != SelectionState.NOSELECTION );

    // save the original context bubble position
    if ( originalLandContextBubblePos == new Vector3( float.MinValue, float.MinValue, float.MinValue ) )
    {
      originalLandContextBubblePos = landContextBubble.transform.localPosition;
    }

    // position the local transform to the new contextBubbleAttachPoint
    if ( structureController != null )
    {
      // With a structure, the bubble moves to its attach point, or to its pivot, in world space.
      Transform attachTransfrom =
        structureController.contextBubbleAttachPoint != null ? structureController.contextBubbleAttachPoint : structureController.pivot;
      landContextBubble.transform.position = attachTransfrom.position;
      landContextBubble.transform.rotation = attachTransfrom.rotation;
    }
    // position it at the original context bubble position
    else
    {
      landContextBubble.transform.localPosition = originalLandContextBubblePos;
    }
  }

  /// <summary>
  /// Keeps the bubble object for reuse and only unbinds it with id -1; CleanContextBubble below
  /// also destroys it.
  /// </summary>
  protected void HideContextBubble()
  {
    if ( landContextBubble != null )
    {
      landContextBubble.Setup( -1 );
    }
  }

  protected void CleanContextBubble()
  {
    if ( landContextBubble != null )
    {
      landContextBubble.Setup( -1 );
      landContextBubble.Clean();
      Destroy( landContextBubble.gameObject );
      landContextBubble = null;
    }
  }

  protected void SetupPathingBlocker()
  {
    // The enabled flag is the guard, so repeated calls never add or remove the obstacle twice.
    if ( unexploredPathingBlocker != null && !unexploredPathingBlocker.enabled )
    {
      unexploredPathingBlocker.enabled = true;
      PolyNav2D.current.AddObstacle( unexploredPathingBlocker );
    }
  }

  protected void CleanPathingBlocker()
  {
    if ( unexploredPathingBlocker != null && unexploredPathingBlocker.enabled )
    {
      PolyNav2D.current.RemoveObstacle( unexploredPathingBlocker );
      unexploredPathingBlocker.enabled = false;
    }
  }

  public void OnResourceUpdate()
  {
    Land land = null;
    // Applies only when the land has a user building and a BuildingController is present.
    if ( Singleton<LandStore>.Instance.lands.TryGetValue( landId, out land ) && land.userBuilding != null
         && buildingController != null )
    {
      // While any land is under construction, no building is shown as upgradable.
      if ( Singleton<LandStore>.Instance.GetConstructionLandID() > 0 )
      {
        buildingController.SetUpgradable( false, false );
      }
      else
      {
        // Checks the next level: a level 4 building is tested for level 5, and the result sets
        // both availability and affordability.
        var constructability = BuildingConstructability.Get( landId, land.userBuilding.levelRegenUnitId,
          land.userBuilding.level + 1, true, false );
        buildingController.SetUpgradable( constructability.available, constructability.canAfford );
      }
    }
  }

  public void ObserveLandState( LandStateObserver callback )
  {
    landStateObservers.Add( callback );
  }

  public void RemoveLandStateObservation( LandStateObserver callback )
  {
    landStateObservers.Remove( callback );
  }

  public void NotifyLandStateObservers( OwnedState oldState, OwnedState newState )
  {
    if ( landStateObservers.Count > 0 )
    {
      // Iterates a copy so a callback may add or remove observers without invalidating the HashSet
      // enumeration.
      var tmpArray = new LandStateObserver[landStateObservers.Count];
      landStateObservers.CopyTo( tmpArray, 0 );
      for ( int i = 0; i < tmpArray.Length; ++i )
      {
        tmpArray[i]( landId, oldState, newState );
      }
    }
  }

  /// <summary>
  /// Returns false for UNAVAILABLE, PVE_DYING, COLLECTABLE and an already selected land; other
  /// states open a dialog or the city menu and return true.
  /// </summary>
  public bool PerformTouchAction()
  {
    if ( State == OwnedState.UNAVAILABLE || State == OwnedState.PVE_DYING )
    {
      return false;
    }

    if ( State == OwnedState.PVE_YES_HIDEOUT
         || State == OwnedState.PVE_NO_HIDEOUT )
    {
      StartCoroutine( ShowPvePreviewDialog() );
      return true;
    }

    if ( State == OwnedState.COLLECTABLE )
    {
      // The first drop is read before the request so the completion callback shows the reward as
      // it was at tap time.
      var firstDrop =
        Singleton<LandStore>.Instance.lands[landId].drops != null &&
        Singleton<LandStore>.Instance.lands[landId].drops.Count > 0
          ? Singleton<LandStore>.Instance.lands[landId].drops[0]
          : null;
      JALMELIO.Tuple<Reward.Type, int> storedReward = null;
      if ( firstDrop != null )
      {
        storedReward = new JALMELIO.Tuple<Reward.Type, int>( firstDrop.rewardType, firstDrop.amount );
      }

      LandService.ExplorationRewardCollect( gameObject, landId, () =>
      {
        AudioController.Instance.PlayInterfaceCityTileCollect();
        ActivityIndicatorController.StopActivityIndicator( gameObject );
        if ( storedReward != null )
        {
          var rewardPrefab = CityLayoutController.Instance.GetRewardAccumulationPrefab( storedReward.First );
          if ( rewardPrefab != null )
          {
            var rewardObject =
              Instantiate( rewardPrefab, Vector3.zero, Quaternion.identity ) as RewardAccumulationController;
            rewardObject.transform.SetParent( buildingLocation, false );
            rewardObject.Accumulate( storedReward.Second );
          }
        }
      } );

      // The burst animation plays right away without waiting for the server callback; the bubble
      // exists because COLLECTABLE set one up.
      if ( storedReward != null )
      {
        landContextBubble.rewardBurstingDriver.PlayBurstingCollectingAnimation(
          Singleton<LandStore>.Instance.lands[landId].drops );
        AudioController.Instance.PlayInterfaceCityTileCollectClick();
      }

      return false;
    }

    if ( State == OwnedState.AVAILABLE )
    {
      StartCoroutine( ShowBuildingListDialog() );
      ShowContextMenu();
      return true;
    }

    if ( selectionState == SelectionState.SELECTED )
    {
      return false;
    }
    else
    {
      ShowContextMenu();
    }
    return true;
  }

  // Create a hard coded resource to simulate Exploration
  public void CreateResource()
  {
    // Delegates straight to the resource tracker.
    resourceTracker.CreateResource();
  }

  public IEnumerator ShowPvePreviewDialog()
  {
    // Waits out the camera zoom, then shows the dialog only when no other dialog is open.
    yield return new WaitForSeconds( NavigationController.Instance.cityCameraController.zoomTransitionDuration );
    if ( KrakenScreenController.Instance.DialogCount <= 0 )
    {
      KrakenScreenController.Instance.ShowDialog<PvePreviewDialogController>(
        PvePreviewDialogController.Mode.LAND,
        Singleton<LandStore>.Instance.lands[landId].landPve
      );
    }
  }

  public IEnumerator ShowBuildingListDialog()
  {
    // The same zoom wait and open-dialog check as ShowPvePreviewDialog.
    yield return new WaitForSeconds( NavigationController.Instance.cityCameraController.zoomTransitionDuration );
    if ( KrakenScreenController.Instance.DialogCount <= 0 )
    {
      KrakenScreenController.Instance.ShowDialog<BuildingListDialogController>( landId );
    }
  }

  public void ShowContextMenu()
  {
    // Precedence: the structure's contextBubbleAttachPoint, then its pivot, then contextLocation.
    Transform attachmentPoint = contextLocation;
    if ( structureController )
    {
      attachmentPoint = structureController.contextBubbleAttachPoint != null
        ? structureController.contextBubbleAttachPoint
        : structureController.pivot;
    }
    KrakenScreenController.Instance.UpdateCityMenu( landId, attachmentPoint );
  }

  public void OnVignetteUpdate( bool active, Color color )
  {
    // The passed active and color are ignored; each object asks the vignette controller for its
    // own colour.
    if ( structureController != null )
    {
      structureController.SetColor( CityLayoutController.Instance.vignetteController.GetObjectColor( structureController ) );
    }
    else if ( buildingObject != null )
    {
      var spriteRenderer = buildingObject.GetComponentInChildren<SpriteRenderer>();
      if ( spriteRenderer != null )
      {
        spriteRenderer.color = CityLayoutController.Instance.vignetteController.GetObjectColor( spriteRenderer );
      }
    }

    if ( buildingProgressBar != null )
    {
      buildingProgressBar.SetColor( CityLayoutController.Instance.vignetteController.GetObjectColor( buildingProgressBar ) );
    }
  }

  public void OnLandSelected( int landId )
  {
    SelectionState oldSelectionState = this.selectionState;
    // -1 means nothing is selected. With this.landId 7, an event for 7 gives SELECTED and an event
    // for 5 gives NOTSELECTED.
    SetSelectionState( landId == -1
      ? SelectionState.NOSELECTION
      : ( landId == this.landId ? SelectionState.SELECTED : SelectionState.NOTSELECTED ) );

    // Changing the state of the overlays requires the constructingResourceController to hid all particles
    // and then respawn them all.
    // Check if we need to update all resources on any grid selection state change.

    // We don't want to affect this selection state because we will recalculate the position of
    // all resources.
    if ( oldSelectionState == SelectionState.SELECTED
         && this.selectionState != SelectionState.SELECTED
         && ResourceUpdateController.Instance != null )
    {
      ResourceUpdateController.Instance.SyncCreatedResources( null, null, true );
    }
  }

  public void AddToVignetteController()
  {
    // Registers the structure, or else the building's first SpriteRenderer, plus the progress bar,
    // as vignette targets.
    if ( structureController != null )
    {
      CityLayoutController.Instance.vignetteController.AddVignetteTarget( structureController );
    }
    else if ( buildingObject != null )
    {
      var spriteRenderer = buildingObject.GetComponentInChildren<SpriteRenderer>();
      if ( spriteRenderer != null )
      {
        CityLayoutController.Instance.vignetteController.AddVignetteTarget( spriteRenderer );
      }
    }

    if ( buildingProgressBar != null )
    {
      CityLayoutController.Instance.vignetteController.AddVignetteTarget( buildingProgressBar );
    }
  }

  protected void SetSelectionState( SelectionState newSelectionState )
  {
    if ( structureController != null )
    {
      structureController.OnSelected( newSelectionState == SelectionState.SELECTED );
    }

    if ( newSelectionState == SelectionState.SELECTED )
    {
      AddToVignetteController();
      // Centers the vignette on this tile when it becomes selected.
      CityLayoutController.Instance.vignetteController.Center = contextLocation.position;
    }

    if ( landContextBubble != null )
    {
      // AVAILABLE and COLLECTABLE bubbles lock only when another land is selected; every other
      // bubble locks whenever any land is selected.
      switch ( State )
      {
        case OwnedState.AVAILABLE:
          landContextBubble.Locked = ( newSelectionState == SelectionState.NOTSELECTED );
          break;

        case OwnedState.COLLECTABLE:
          landContextBubble.Locked = ( newSelectionState == SelectionState.NOTSELECTED );
          break;

        default:
          landContextBubble.Locked = ( newSelectionState != SelectionState.NOSELECTION );
          break;
      }
    }

    // Accumulations darken only when another land is selected.
    resourceTracker.SetAccumulationDarkened( newSelectionState == SelectionState.NOTSELECTED );

    // The field is stored after the visuals are applied, so observers read the new selection.
    selectionState = newSelectionState;
    NotifySelectionStateObservers();
  }

  public void ObserveSelectionState( SelectionStateObserver callback )
  {
    selectionStateObservers.Add( callback );
  }

  public void RemoveSelectionStateObservation( SelectionStateObserver callback )
  {
    selectionStateObservers.Remove( callback );
  }

  public void NotifySelectionStateObservers()
  {
    if ( selectionStateObservers.Count > 0 )
    {
      var tmpArray = new SelectionStateObserver[selectionStateObservers.Count];
      selectionStateObservers.CopyTo( tmpArray, 0 );
      for ( int i = 0; i < tmpArray.Length; ++i )
      {
        tmpArray[i]( landId, selectionState );
      }
    }
  }

  /// <summary>
  /// A value pair of building id and level used to detect when the displayed prefab must change.
  /// </summary>
  private class Building
  {
    public int id;
    public int level;

    public Building( int id, int level )
    {
      this.id = id;
      this.level = level;
    }

    /// <summary>
    /// For two Building arguments this static overload is picked over object.Equals(object,
    /// object). It returns true when both are null or when both id and level match.
    /// </summary>
    public static bool Equals( Building one, Building another )
    {
      if ( one == null && another == null )
      {
        return true;
      }
      if ( one == null || another == null )
      {
        return false;
      }
      if ( one.id != another.id || one.level != another.level )
      {
        return false;
      }

      return true;
    }
  }
}
