/*
 * Runs a dialog where the player picks troops and dragons for a march to a world site, a land PVE
 * target or an activity, and then sends it. Setup reads the mode and target from its arguments and
 * decides which panels to show. OnShow then registers store observers, works out the march cap,
 * rebuilds the troop list and auto-fills if the saved preference asks for it, so it relies on the
 * mode, site, activity and marchType that Setup stored. The selection lives in selectedTroops and
 * selectedTroopsCount plus the inherited selectedHeros. Changes to it go through
 * UpdateSelectedTroops or OnDragonSelectionUpdate, which refresh the count label, action buttons,
 * power bar, carry and march time. The class is also the troop TableView's data source, and its
 * press handlers send the march through WorldManager or CityManager and navigate on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALMELIO;
using JALMELIO.UI;
using JALMELIO.Utility;
using JALMELIO.Observation;
using JALMELIO.Extension;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Tacticsoft;
using Newtonsoft.Json.Linq;

/// <summary>
/// Implements ITableViewDataSource so that troopTableView, wired up in Awake, asks this dialog for
/// its row count, row height and cells, all built from the troops list.
/// </summary>
public class SetupMarchDialogController : DragonDioramaDialogController, ITableViewDataSource {

    [Header("Power Bar")]
    public TMP_Text powerText;
    public GameObject extraInfoIconContainer;
    public TMP_Text extraInfoText;
    /// <summary>
    /// The bar's maximum is set by SetupProgress from the target, and its fill is set by
    /// UpdateMarchStats from the current selection.
    /// </summary>
    public ProgressBarStyleController progress;
    /// <summary>
    /// SetupProgress moves this stripe's left edge to the target marker's x position, or to zero
    /// when there is no target.
    /// </summary>
    public RectTransform progressStripe;
    /// <summary>
    /// Shown only for PVE targets the march cannot yet beat; UpdateMarchStats sets its alpha from
    /// how close the march power is to the target's attack.
    /// </summary>
    public Image progressFillOverlay;
    /// <summary>
    /// Placed along the bar by SetupProgress at the point the march must reach.
    /// </summary>
    public RectTransform targetIconContainer;
    public Image lootIcon;
    public GameObject troopIconContainer;
    public Image targetIcon;

    [Header("Troops In Scene")]
    public UITroopItemController[] troopSlots;
    /// <summary>
    /// Handed to every slot once in Awake.
    /// </summary>
    public ShaderSwapMap troopShaderSwapMap;

    [Header("Info In Scene")]
    public GameObject inScenePowerContainer;
    public TMP_Text powerContainerPowerText;

    [Header("Troop Tab")]
    public Toggle troopTab;
    public GameObject troopTabRoundedRight;
    public Image troopTabArrow;
    public GameObject troopBadge;
    public StatLayoutController troopTabLayout;
    public GameObject troopContainer;
    public TMP_Text troopCountText;
    public StatLayoutController resourceLayout;
    public StatLayoutController carryLayout;
    public TableView troopTableView;
    public SetupMarchDialogTroopItemController troopPrefab;
    public GameObject loadContainer;

    [Header("Dragon Tab")]
    public Toggle dragonTab;
    public Image dragonTabArrow;
    public GameObject dragonBadge;
    public StatLayoutController dragonTabLayout;
    public GameObject dragonContainer;
    public Sprite gatherIconSprite;
    public Sprite attackIconSprite;

    [Header("Footer")]
    public GameObject marchTimeContainer;
    public TMP_Text marchTimeText;
    public StatLayoutController energyLayout;
    public ButtonStyleController attackButton;
    public ButtonStyleController gatherButton;
    public ButtonStyleController defendButton;
    public ButtonStyleController rallyJoinButton;

    [Space]
    public ToggleController autoFillToggle;

    /// <summary>
    /// Chosen by the first Setup argument; it decides which target fields (site, userLandPve,
    /// activity) are meaningful.
    /// </summary>
    private Mode mode;
    /// <summary>
    /// Which tab is open. The troop table reloads only in TROOP_SELECT, and the dragon grid updates
    /// only in HERO_SELECT.
    /// </summary>
    private State state;
    /// <summary>
    /// Passed to the offensive march request; set only when Setup receives exactly four arguments.
    /// </summary>
    private int? rallyDuration;
    private Activity activity;

    /// <summary>
    /// The target's attack, copied in SetupProgress. UpdateMarchStats compares march power with it
    /// to colour the bar and to enable the attack button; it stays at its last value outside PVE.
    /// </summary>
    private long pveAttack;
    private Site site;
    private MarchType marchType;
    private UserLandPve userLandPve;

    /// <summary>
    /// The most troops the march may carry. It is recomputed from attributes, the site's free
    /// reinforcement room or the activity's free capacity in OnMarchCapUpdate and
    /// OnDragonSelectionUpdate.
    /// </summary>
    private ulong marchCap;
    /// <summary>
    /// The march load from the latest CalculateMarchStats call; used for the gathered amount and
    /// gathering time.
    /// </summary>
    private ulong carry;
    /// <summary>
    /// The player's total troop count, used with marchCap to decide how many 3D slots each selected
    /// type fills.
    /// </summary>
    private ulong troopCount;
    /// <summary>
    /// The running sum of the values in selectedTroops. UpdateSelectedTroop adjusts it by delta,
    /// and AutoFill and OnCityTroopsUpdate rebuild it.
    /// </summary>
    private ulong selectedTroopsCount;

    /// <summary>
    /// A scratch map holding one troop of a single type, reused by AutoFill to measure one troop's
    /// power or load. Because it is static, every instance of the dialog shares it.
    /// </summary>
    private readonly static Dictionary<int, ulong> sampleTroops = new Dictionary<int, ulong>();
    /// <summary>
    /// The unlocked troops in row order; the table rows and the 3D slot order both read this list.
    /// </summary>
    private readonly List<Troop> troops = new List<Troop>();
    /// <summary>
    /// Maps troop id to the chosen count. AutoFill can leave entries whose count is zero.
    /// </summary>
    private readonly Dictionary<int, ulong> selectedTroops = new Dictionary<int, ulong>();

    private bool _shouldAutoFill;
    /// <summary>
    /// Reads as false while a tutorial hook blocks auto-fill. The stored flag is kept, so auto-fill
    /// can resume once the block lifts.
    /// </summary>
    private bool shouldAutoFill {
        get { return _shouldAutoFill && !tutorialAutoFillBlocked; }
        set { _shouldAutoFill = value; }
    }

    /// <summary>
    /// True while the tutorial has at least one PREVENT_AUTO_FILL hook active; kept up to date by
    /// OnTutorialAutoFillUpdate.
    /// </summary>
    private bool tutorialAutoFillBlocked;

    /// <summary>
    /// Requires a resource-node site and a gathering march type. Several branches test this before
    /// the PVE and defending checks, so their order matters.
    /// </summary>
    private bool IsGathering {
        get { return site != null && site.siteType == SiteType.RESOURCE_NODE && marchType == MarchType.USER_GATHERING; }
    }

    /// <summary>
    /// True for a world PVE site, and also in LAND mode, where userLandPve is set.
    /// </summary>
    private bool IsPve {
        get { return (site != null && site.siteType == SiteType.WORLD_PVE) || userLandPve != null; }
    }

    /// <summary>
    /// Depends only on the march type once a site is present; the site type is not checked.
    /// </summary>
    private bool IsDefending {
        get { return site != null && marchType == MarchType.USER_DEFENSIVE; }
    }

    private UIAssetContainer uiAsset {
        get { return AssetContainerController.Instance.uiAsset; }
    }

    private AllyStatsInfo allyStats {
        get { return AllyStore.Instance.Stats; }
    }

    StringTutorialTrigger _tabTrigger;
    /// <summary>
    /// Built lazily as a UI trigger whose parameter is the class name, the state name and "Tab".
    /// Until SetState replaces it with the camel-cased state name, it holds the raw TROOP_SELECT
    /// enum name.
    /// </summary>
    protected TutorialTrigger tabTrigger {
        get {
            if (_tabTrigger == null) {
                _tabTrigger = new StringTutorialTrigger();
                _tabTrigger.triggerType = TutorialTrigger.TriggerType.UI_TRIGGER;
                _tabTrigger.strParameter = (GetType().Name) + "-" + (State.TROOP_SELECT.ToString()) + "Tab";
            }

            return _tabTrigger;
        }
    }

    TutorialTrigger _marchReadyTrigger;
    /// <summary>
    /// Added to the tutorial while the attack button is actionable and removed otherwise (see
    /// UpdateMarchStats), and always removed in OnHide.
    /// </summary>
    protected TutorialTrigger marchReadyTrigger {
        get {
            if (_marchReadyTrigger == null) {
                _marchReadyTrigger = new TutorialTrigger();
                _marchReadyTrigger.triggerType = TutorialTrigger.TriggerType.MARCH_READY_TRIGGER;
            }

            return _marchReadyTrigger;
        }
    }

    IntTutorialTrigger _troopTrigger;
    /// <summary>
    /// Added and removed together with heroTrigger in UpdateMarchStats, depending on whether the
    /// attack button is actionable.
    /// </summary>
    protected TutorialTrigger troopTrigger {
        get {
            if (_troopTrigger == null) {
                _troopTrigger = new IntTutorialTrigger();
                _troopTrigger.triggerType = TutorialTrigger.TriggerType.TROOP_SELECTION_MAX_TRIGGER;
                _troopTrigger.intParameter = 1;
            }

            return _troopTrigger;
        }
    }

    IntTutorialTrigger _heroTrigger;
    protected IntTutorialTrigger heroTrigger {
        get {
            if (_heroTrigger == null) {
                _heroTrigger = new IntTutorialTrigger();
                _heroTrigger.triggerType = TutorialTrigger.TriggerType.HERO_SELECTION_TRIGGER;
                _heroTrigger.intParameter = 3101;
            }

            return _heroTrigger;
        }
    }

    /// <summary>
    /// Expects [Mode, target, ...]. SITE takes a Site, a MarchType and an optional rally duration;
    /// LAND takes a UserLandPve; ACTIVITY takes an Activity and a MarchType. Panel visibility is
    /// computed as local flags and applied in one block at the end.
    /// </summary>
    public override void Setup(params object[] args) {
        // These resets run before any validation, so an early return still leaves the optional
        // panels hidden and the load panel shown.
        lootIcon.gameObject.SetActive(false);
        troopIconContainer.SetActive(false);
        extraInfoIconContainer.gameObject.SetActive(false);
        inScenePowerContainer.gameObject.SetActive(false);
        loadContainer.gameObject.SetActive(true);
        marchTimeContainer.gameObject.SetActive(false);

        if (args.Length < 1) {
            Logging.LogError("{0}: must specify mode", Logging.GetLogPrefix(this));
            return;
        }

        // The first argument must be a Mode, or the cast throws.
        mode = (Mode) args[0];
        if (mode == Mode.SITE) {
            // SITE accepts three to five arguments. Outside that range it logs and stops only when
            // the second argument is non-null.
            if (args.Length < 3 || args.Length > 5) {
                if (args[1] != null) {
                    Logging.LogError("{0}: 3 to 5 parameters expected [Mode mode, Site site, MarchType marchType, Activity activity = null, int? rallyDuration = null], got {1}", Logging.GetLogPrefix(this), args.Length);
                    return;
                }
            }
        } else if (mode == Mode.LAND && args.Length != 2) {
            Logging.LogError("{0}: 2 parameters expected [Mode mode, Land land], got {1}", Logging.GetLogPrefix(this), args.Length);
            return;
        }

        bool showResource = false;
        bool showEnergy = false;
        bool showTarget = false;
        bool showLoot = false;
        bool showTroop = false;
        bool showInScene = false;
        bool showExtraInfo = false;
        bool showExtraInfoText = true;
        bool showLoad = true;
        bool showMarchTime = false;

        // Lets a press on a disabled button explain what the march still lacks, through the
        // On...NotActionable handlers.
        attackButton.SetUnactionableAction(OnAttackNotActionable);
        gatherButton.SetUnactionableAction(OnGatherNotActionable);
        defendButton.SetUnactionableAction(OnDefendNotActionable);
        rallyJoinButton.SetUnactionableAction(OnRallyJoinNotActionable);
        // Cleared on every Setup, because IsPve, GetBiome and the cap rules treat a non-null
        // userLandPve as LAND mode; without this a reused dialog would keep a stale land target.
        userLandPve = null;
        if (mode == Mode.SITE) {
            site = (Site) args[1];
            marchType = (MarchType) args[2];
            // Only a length of exactly four reads the rally duration. Three or five arguments both
            // leave it null.
            rallyDuration = args.Length == 4 ? (int?) args[3] : null;
            if (IsGathering) {
                // A gathering site without a resource node cannot be shown, so the player is asked
                // to restart and Setup returns before the visibility block runs.
                if (site.resourceNode == null) {
                    if (site.level.HasValue) {
                        Logging.LogError("{0}: Reward Node with id {1} not found in tech tree.", Logging.GetLogPrefix(this), site.level.Value);
                    } else {
                        Logging.LogError("{0}: site {1}, {2} does not have level set.", Logging.GetLogPrefix(this), site.objectType, site.objectId);
                    }

                    // The prompt key includes the node's type and id, so each missing node gets
                    // its own key.
                    string key = String.Format("reward_node_missing_{0}_{1}", site.objectType, site.objectId);
                    KrakenUtility.PromptToRestartGame(key, "Could not find information about this reward node. Please restart the game!", "Whoops!");
                    return;
                }

                showResource = true;
                showLoot = true;
                showInScene = true;
                showExtraInfo = true;
                showLoad = false;
                showTarget = true;

                // The target icon is loaded asynchronously; the callback assigns the sprite
                // whenever loading completes.
                AssetStore.Instance.GetRewardPOIAssetAsync(this, site.resourceNode.RewardType, site.resourceNode.rewardId, (sprite) => {
                    targetIcon.sprite = sprite;
                });
            } else if (site.siteType == SiteType.WORLD_PVE) {
                showEnergy = true;
                showTarget = true;

                AssetStore.Instance.GetTroopPOIAssetAsync(this, site.pve.displayedTroopId, 1, (sprite) => {
                    targetIcon.sprite = sprite;
                });

                AttributeStore attributeStore = Singleton<AttributeStore>.Instance;
                int pveLevel = site.pve.level;
                // The base energy cost is passed through the PVE energy-efficiency attribute,
                // indexed by the PVE level, and truncated to an int for display.
                int finalEnergyCost = (int) attributeStore.QuerySingleIndexed(
                    site.pve.EnergyEfficiencyAttributeType,
                    site.pve.energyCost,
                    AttributeContext.NONE,
                    AttributeTarget.GENERAL,
                    AttributeModifier.ALL,
                    AttributeTarget.PER_PVE_LEVEL, pveLevel,
                    null,
                    true
                );
                energyLayout.statText = KrakenUtility.FormatDecimal(finalEnergyCost, true, true);
            } else if (IsDefending) {
                // Reinforcing a site shows the troop icon instead of the extra-info text, and
                // hides the load panel.
                showExtraInfoText = false;
                showTroop = true;
                showTarget = true;
                showInScene = true;
                showLoad = false;

                AssetStore.Instance.GetTentPOIAssetAsync(this, (sprite) => {
                    targetIcon.sprite = sprite;
                });
            }

            // Applies to every SITE branch, including a site that matches none of the cases above.
            showMarchTime = true;
        } else if (mode == Mode.LAND) {
            userLandPve = (UserLandPve) args[1];
            showEnergy = true;
            showTarget = true;

            // Land PVE shows its raw energy cost, with no attribute modifiers applied.
            int finalEnergyCost = userLandPve.LandPve.energyCost;
            energyLayout.statText = KrakenUtility.FormatDecimal(finalEnergyCost, true, true);
            AssetStore.Instance.GetTroopPOIAssetAsync(this, userLandPve.LandPve.displayedTroopId, 1, (sprite) => {
                targetIcon.sprite = sprite;
            });
        } else if (mode == Mode.ACTIVITY) {
            activity = (Activity) args[1];
            marchType = (MarchType) args[2];
            // Activity marches are set up like site reinforcement: the troop icon, the in-scene
            // power and the march time are shown.
            showExtraInfoText = false;
            showTroop = true;
            showTarget = true;
            showInScene = true;
            showLoad = false;
            showMarchTime = true;

            AssetStore.Instance.GetTentPOIAssetAsync(this, (sprite) => {
                targetIcon.sprite = sprite;
            });
        }

        resourceLayout.gameObject.SetActive(showResource);
        energyLayout.gameObject.SetActive(showEnergy);
        targetIcon.gameObject.SetActive(showTarget);
        lootIcon.gameObject.SetActive(showLoot);
        troopIconContainer.SetActive(showTroop);
        inScenePowerContainer.SetActive(showInScene);
        extraInfoIconContainer.gameObject.SetActive(showExtraInfo);
        extraInfoText.gameObject.SetActive(showExtraInfoText);
        loadContainer.SetActive(showLoad);
        marchTimeContainer.SetActive(showMarchTime);

        // Rally joins and reinforcements carry no dragons, so the dragon tab is hidden and the
        // troop tab takes its rounded right edge.
        bool showDragons = marchType != MarchType.USER_RALLY_JOIN && marchType != MarchType.USER_DEFENSIVE;
        dragonTab.gameObject.SetActive(showDragons);
        troopTabRoundedRight.SetActive(!showDragons);

        troopCount = Singleton<TroopStore>.Instance.GetTroopCount();

        // Runs with whatever selection is still held. OnShow later rebuilds the troop list and the
        // selection.
        SetupProgress();
        UpdateMarchTime();
    }

    protected override void Awake() {
        base.Awake();

        // The dialog serves both views: the inherited dragon grid and the troop table both read
        // their data from this instance.
        dragonGridView.SetDataSource(this);
        troopTableView.dataSource = this;
        for (int i = 0; i < troopSlots.Length; i++) {
            UITroopItemController slot = troopSlots[i];
            slot.Setup(troopShaderSwapMap);
        }
    }

    /// <summary>
    /// Order matters. Observers come first, then the march cap, then OnCityTroopsUpdate, which
    /// rebuilds troops and trims the selection. Auto-fill, ally stats and the gathering time then
    /// work on that fresh data.
    /// </summary>
    public override void OnShow() {
        base.OnShow();
        RegisterObservers();
        OnMarchCapUpdate();
        OnCityTroopsUpdate();

        autoFillToggle.isOn = PreferenceStore.Instance.marchAutoFillToggle;
        // The toggle and the effective flag both come from the saved preference, so a manual
        // override from the last showing does not persist.
        shouldAutoFill = PreferenceStore.Instance.marchAutoFillToggle;
        if (shouldAutoFill) {
            AutoFill();
        }

        LoadAllyStats();
        UpdateGatheringTime();
    }

    public override void OnHide() {
        base.OnHide();
        // The troop and hero triggers are removed only when auto-fill is active, which matches the
        // removal rule in UpdateMarchStats. The tab and march-ready triggers are always removed.
        if (TutorialController.RunningInstance != null) {
            SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(tabTrigger);
            if (shouldAutoFill) {
                SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(troopTrigger);
                SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(heroTrigger);
            }
            SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(marchReadyTrigger);
        }

        // Must run before site and activity are cleared, because unregistering looks up their
        // keys.
        UnregisterObservers();
        site = null;
        activity = null;
    }

    /// <summary>
    /// Each push opens on the troop tab. Calling OnTabClicked directly makes SetState bring the
    /// containers, arrows and buttons in line with it.
    /// </summary>
    public override void OnPush() {
        base.OnPush();
        troopTab.isOn = true;
        dragonTab.isOn = false;
        OnTabClicked(true);
    }

    public override void OnPop() {
        base.OnPop();
    }

    /// <summary>
    /// All three cap attributes route to OnMarchCapUpdate. The activity and site are watched only
    /// in the modes that use their live size.
    /// </summary>
    private void RegisterObservers() {
        Singleton<AttributeStore>.Instance.attributes.ObserveKey(AttributeKey.MARCH_TROOP_CAP_ADDITION, OnMarchCapUpdate);
        Singleton<AttributeStore>.Instance.attributes.ObserveKey(AttributeKey.ATTACKER_REINFORCEMENT_MARCH_CAP_ADDITION, OnMarchCapUpdate);
        Singleton<AttributeStore>.Instance.attributes.ObserveKey(AttributeKey.DEFENDER_REINFORCEMENT_MARCH_CAP_ADDITION, OnMarchCapUpdate);
        if (mode == Mode.ACTIVITY && activity != null) {
            Singleton<RealmStore>.Instance.activities.ObserveKey(activity.key, OnActivityUpdate);
        }
        if (IsDefending && site != null) {
            Singleton<RealmStore>.Instance.sites.ObserveKey(site.key, OnSiteUpdate);
        }
        Singleton<TroopStore>.Instance.cityTroops.Observe(OnCityTroopsUpdate);
        AllyStore.Instance.allyStatsInfo.Observe(OnAllyStatsUpdate);
        if (TutorialController.RunningInstance != null) {
            // After observing the hook set, the handler is called once with the current hooks, so
            // tutorialAutoFillBlocked is correct from the moment the dialog shows.
            SingletonBehaviour<TutorialController>.Instance.activeHooksByType.ObserveKey(TutorialHook.HookType.PREVENT_AUTO_FILL, OnTutorialAutoFillUpdate);
            OnTutorialAutoFillUpdate(null, SingletonBehaviour<TutorialController>.Instance.activeHooksByType.GetValueOrNull(TutorialHook.HookType.PREVENT_AUTO_FILL));
        }
    }

    private void UnregisterObservers() {
        Singleton<TroopStore>.Instance.cityTroops.RemoveObservation(OnCityTroopsUpdate);
        Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey(AttributeKey.MARCH_TROOP_CAP_ADDITION, OnMarchCapUpdate);
        Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey(AttributeKey.ATTACKER_REINFORCEMENT_MARCH_CAP_ADDITION, OnMarchCapUpdate);
        Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey(AttributeKey.DEFENDER_REINFORCEMENT_MARCH_CAP_ADDITION, OnMarchCapUpdate);
        // Activity and site observations are removed whenever those fields are set, without
        // checking the mode they were registered under.
        if (activity != null) {
            Singleton<RealmStore>.Instance.activities.RemoveObservationOnKey(activity.key, OnActivityUpdate);
        }
        if (site != null) {
            Singleton<RealmStore>.Instance.sites.RemoveObservationOnKey(site.key, OnSiteUpdate);
        }
        AllyStore.Instance.allyStatsInfo.RemoveObservation(OnAllyStatsUpdate);
        SingletonBehaviour<TutorialController>.Instance.activeHooksByType.RemoveObservationOnKey(TutorialHook.HookType.PREVENT_AUTO_FILL, OnTutorialAutoFillUpdate);
    }

    /// <summary>
    /// Adapts the observer's (old, new) callback signature to the parameterless recompute.
    /// </summary>
    private void OnMarchCapUpdate(object oldValue, object newValue) {
        OnMarchCapUpdate();
    }

    /// <summary>
    /// Picks the cap rule by march type. Static offensive, gathering and land PVE marches use
    /// MARCH_TROOP_CAP with the selected heroes. Rally joins use the attacker reinforcement cap,
    /// and defensive marches use the defender cap limited by the site's free room.
    /// </summary>
    private void OnMarchCapUpdate() {
        if (marchType == MarchType.USER_OFFENSIVE_STATIC || marchType == MarchType.USER_GATHERING || userLandPve != null) {
            marchCap = (ulong) Singleton<AttributeStore>.Instance.Query(AttributeType.MARCH_TROOP_CAP, 0f, AttributeContext.NONE, AttributeTarget.GENERAL, AttributeModifier.ALL, selectedHeros.Keys.ToList(), null, true, true, true);
        } else if (marchType == MarchType.USER_RALLY_JOIN) {
            marchCap = (ulong) Singleton<AttributeStore>.Instance.Query(AttributeType.ATTACKER_REINFORCEMENT_MARCH_CAP);
        } else if (marchType == MarchType.USER_DEFENSIVE) {
            marchCap = (ulong) Singleton<AttributeStore>.Instance.Query(AttributeType.DEFENDER_REINFORCEMENT_MARCH_CAP);
            if (site != null) {
                ulong maxReinforcements = site.GetAccumulatedComponentSize(RealmComponentType.SITE_REINFORCEMENT_CAP);
                ulong curReinforcements = site.GetAccumulatedComponentSize(RealmComponentType.SITE_REINFORCEMENT_SIZE);
                // Values pass through float in Mathf.Min. Example: a defender cap of 5000 with a
                // site cap of 12000 and 9000 present gives min(5000, 3000) = 3000.
                marchCap = (ulong) Mathf.Min(marchCap, maxReinforcements - curReinforcements);
            }
        }
        // Activity mode further limits the cap to the activity's free capacity. Example: capacity
        // 20000 and size 18500 give at most 1500. With no activity the cap is zero.
        if (mode == Mode.ACTIVITY) {
            if (activity != null) {
                marchCap = (ulong) Mathf.Min(marchCap, (activity.capacity ?? 0) - (activity.size ?? 0));
            } else {
                marchCap = 0;
            }
        }

        // Auto-fill runs before the cells and labels refresh, so both show the refilled selection
        // under the new cap.
        if (shouldAutoFill) {
            AutoFill();
        }
        UpdateTroopCaps();
        UpdateSelectedTroops();
    }

    /// <summary>
    /// Rebuilds the row list from the tech tree, keeping only unlocked troops sorted by attack
    /// (highest first). It then carries the old selection over, clipped to the troops now in the
    /// city.
    /// </summary>
    private void OnCityTroopsUpdate() {
        // In the final branch of SetupProgress the bar's maximum depends on the city troops. The
        // PVE and gathering maxima do not, so those modes skip it.
        if (!IsPve && !IsGathering) {
            SetupProgress();
        }
        AttributeType attribute = AttributeType.ATTACK;
        AttributeContext context = GetContext(attribute);
        int biome = GetBiome();

        Dictionary<int, ulong> oldSelectedTroops = new Dictionary<int, ulong>(selectedTroops);
        selectedTroops.Clear();
        selectedTroopsCount = 0;
        troops.Clear();
        List<Troop> sorted = new List<Troop>();
        sorted.AddRange(Singleton<TechTreeStore>.Instance.techTree.troops.Values);
        // Rows always follow attack order here, even when gathering. AutoFill sorts its own copy
        // differently but leaves this list alone.
        sorted.Sort((Troop troop1, Troop troop2) => CompareTroop(troop1, troop2, attribute, context, biome, false));
        foreach (Troop troop in sorted) {
            bool isTroopUnlocked = TroopStore.IsTroopUnlocked(troop.id);
            if (isTroopUnlocked) {
                troops.Add(troop);
                if (oldSelectedTroops.ContainsKey(troop.id)) {
                    // Example: 500 previously selected with 320 now in the city keeps 320. Troop
                    // types that are no longer unlocked drop out of the selection entirely.
                    ulong selectedTroopCount = (ulong) Mathf.Min(Singleton<TroopStore>.Instance.GetCityTroopCount(troop.id), oldSelectedTroops[troop.id]);
                    selectedTroops[troop.id] = selectedTroopCount;
                    selectedTroopsCount += selectedTroopCount;
                }
            }
        }

        if (shouldAutoFill) {
            AutoFill();
        }
        if (state == State.TROOP_SELECT) {
            troopTableView.ReloadData();
        }
        UpdateSelectedTroops();
    }

    /// <summary>
    /// Shows the ally attack multiplier for the target's biome, passed through the
    /// ALLY_STATS_GAINED attribute indexed per biome. When there are no stats it shows zero.
    /// </summary>
    private void OnAllyStatsUpdate() {
        float totalAttackMultiplier = 0f;
        if (allyStats != null) {
            int biome = GetBiome();
            totalAttackMultiplier = Singleton<AttributeStore>.Instance.QuerySingleIndexed(
                AttributeType.ALLY_STATS_GAINED,
                allyStats.GetAttackMultiplier(biome),
                AttributeContext.NONE,
                AttributeTarget.GENERAL,
                AttributeModifier.ALL,
                AttributeTarget.PER_BIOME, biome,
                null,
                true
            );
        }
        // In gathering mode the UpdateMarchStats call below reaches UpdateGatheringTime, which
        // writes over this text with the gathering time.
        extraInfoText.text = string.Format("Ally Bonus: +{0}", AttributeDisplayRuleExtensions.ApplyRule(AttributeDisplayRule.DisplayPercent, totalAttackMultiplier));

        if (shouldAutoFill) {
            AutoFill();
        }
        UpdateMarchStats();
    }

    /// <summary>
    /// A null new value keeps the last known site. The bar maximum and the cap are then recomputed
    /// from the site's reinforcement sizes.
    /// </summary>
    private void OnSiteUpdate(Site oldSite, Site newSite) {
        if (newSite != null) {
            site = newSite;
        }
        SetupProgress();
        OnMarchCapUpdate();
    }

    /// <summary>
    /// As with sites: a null update keeps the last known activity, and both its free capacity and
    /// the bar are refreshed.
    /// </summary>
    private void OnActivityUpdate(Activity oldActivity, Activity newActivity) {
        if (newActivity != null) {
            activity = newActivity;
        }
        SetupProgress();
        OnMarchCapUpdate();
    }

    /// <summary>
    /// Any active PREVENT_AUTO_FILL hook blocks auto-fill, and only a change of the blocked state
    /// does anything.
    /// </summary>
    private void OnTutorialAutoFillUpdate(HashSet<TutorialHook> oldHooks, HashSet<TutorialHook> newSet) {
        bool value = newSet != null &&  newSet.Count > 0;
        if (tutorialAutoFillBlocked != value) {
            // Checked before the flag changes, while shouldAutoFill still reports the unblocked
            // state. On entering the blocked state this clears the heroes and troops that
            // auto-fill had picked.
            if (value && shouldAutoFill) {
                for (int i = 0; i < userHeroes.Count; i++) {
                    if (selectedHeros.ContainsKey(userHeroes[i].heroType)) {
                        RemoveDragon(userHeroes[i]);
                    }
                }
                selectedTroops.Clear();
                selectedTroopsCount = 0;
                if (state == State.TROOP_SELECT) {
                    troopTableView.ReloadData();
                }
                UpdateSelectedTroops();
            }

            tutorialAutoFillBlocked = value;

            // Reads true only after the block lifts and the stored flag is still set. That refills
            // the march; after entering the block it is false and nothing is filled.
            if (shouldAutoFill) {
                AutoFill();
            }
        }
    }

    /// <summary>
    /// Greedy fill. Heroes are picked first because they affect the cap and per-troop power. Troops
    /// are then taken in sorted order, each one only as many as the cap, the city stock and the
    /// remaining power need allow.
    /// </summary>
    private void AutoFill() {
        // Remove current heros
        for (int i = 0; i < userHeroes.Count; i++) {
            if (selectedHeros.ContainsKey(userHeroes[i].heroType)) {
                RemoveDragon(userHeroes[i]);
            }
        }

        // Auto select heroes
        for (int i = 0; i < userHeroes.Count; i++) {
            // Heroes are added in userHeroes order until CanSelectDragon refuses, either because
            // the hero slots are full or because the march type carries no dragons.
            if (CanSelectDragon(userHeroes[i])) {
                AddDragon(userHeroes[i]);
            } else {
                break;
            }
        }

        AttributeType attribute = IsGathering ? AttributeType.GATHERING_RATE : AttributeType.ATTACK;
        int biome = GetBiome();
        AttributeContext context = GetContext(attribute);

        // Without a PVE or gathering target the need stays at ulong.MaxValue, so troops are
        // limited only by the cap and the stock.
        ulong neededPower = ulong.MaxValue;
        ulong coveredPower = 0;

        if (IsPve) {
            if (site != null && site.siteType == SiteType.WORLD_PVE && site.pve != null) {
                // A world PVE target needs its attack times maxAttackRatio; a land PVE target
                // needs its plain attack. Gathering needs the resources remaining at the site.
                neededPower = (ulong) (site.pve.attack * site.pve.maxAttackRatio);
            } else {
                neededPower = (ulong) userLandPve.LandPve.attack;
            }
        } else if (IsGathering) {
            neededPower = site.size ?? 0;
        }

        selectedTroops.Clear();
        selectedTroopsCount = 0;

        List<Troop> sorted = new List<Troop>();
        sorted.AddRange(Singleton<TechTreeStore>.Instance.techTree.troops.Values);
        // Gathering sorts lower tiers first, then by gathering rate; attacks sort by attack. Each
        // run reorders a fresh copy.
        sorted.Sort((Troop troop1, Troop troop2) => CompareTroop(troop1, troop2, attribute, context, biome, IsGathering));

        foreach (Troop troop in sorted) {
            bool isTroopUnlocked = TroopStore.IsTroopUnlocked(troop.id);
            if (isTroopUnlocked) {
                ulong troopAvailable = Singleton<TroopStore>.Instance.GetCityTroopCount(troop.id);
                // Takes the smaller of the troops in the city and the cap still free.
                ulong potentialMarchTroopCount = troopAvailable < (marchCap - selectedTroopsCount) ? troopAvailable : (marchCap - selectedTroopsCount);
                sampleTroops.Clear();
                sampleTroops[troop.id] = 1;

                float ignoredMarchPower;
                long ignoredMarchLoad;
                // Measures one troop of this type with the chosen heroes. For gathering the load
                // is used, otherwise the power.
                CombatMath.CalculateMarchStats(sampleTroops, selectedHeros.Keys.ToList(), context, biome, site, out ignoredMarchPower, out ignoredMarchLoad);
                double powerBase = IsGathering ? ignoredMarchLoad : ignoredMarchPower;
                // A ceiling division. Example: 10000 still needed at 30 per troop gives 333, and
                // since 333 × 30 = 9990 is short, the count becomes 334.
                ulong neededTroopCount = (ulong) ((neededPower - coveredPower) / powerBase);
                if (neededTroopCount * powerBase < neededPower - coveredPower) {
                    neededTroopCount++;
                }
                // Example: 334 needed but only 200 available takes 200, covering 6000; the next
                // type in the order is asked for the remaining 4000.
                ulong selectedTroopCount = potentialMarchTroopCount < neededTroopCount ? potentialMarchTroopCount : neededTroopCount;
                coveredPower += (ulong) (selectedTroopCount * powerBase);
                selectedTroops[troop.id] = selectedTroopCount;
                selectedTroopsCount += selectedTroopCount;

                if (coveredPower >= neededPower) { // Power Covered
                    break;
                }
            }
        }

        if (state == State.TROOP_SELECT) {
            troopTableView.ReloadData();
        }
        UpdateSelectedTroops();
    }

    /// <summary>
    /// Gathering and activity marches skip the ally bonus entirely. Otherwise the stats are fetched
    /// when the store marks them stale, with a spinner shown while the request runs.
    /// </summary>
    private void LoadAllyStats() {
        if (IsGathering || mode == Mode.ACTIVITY) {
            return;
        }

        if (AllyStore.Instance.statsNeedsUpdate) {
            ActivityIndicatorController.StartActivityIndicator(gameObject, true);
            AllyManager.GetAllyStatsInfo(delegate(JObject response) {
                ActivityIndicatorController.StopActivityIndicator(gameObject);
                OnAllyStatsUpdate();
            }, KrakenUtility.GetDefaultFailureCallback(gameObject), true);
        } else {
            OnAllyStatsUpdate();
        }
    }

    /// <summary>
    /// Estimates how long the march needs to gather what it can carry. The gathered amount is the
    /// site size or the carry, whichever is smaller.
    /// </summary>
    private void UpdateGatheringTime() {
        if (!IsGathering || site.resourceNode == null) {
            return;
        }

        float marchGatheringRate;
        CombatMath.CalculateGatherRate(selectedTroops, selectedHeros.Keys.ToList(), GetContext(AttributeType.GATHERING_RATE), GetBiome(), site, out marchGatheringRate);
        extraInfoText.text = KrakenUtility.DEFAULT_TIME_STRING;
        if (marchGatheringRate > 0) {
            long gathered = (long) Mathf.Min(site.size ?? 0, carry);
            // Example: a site holding 50000 with carry 12000 at 8 per second gives ceil(12000 / 8)
            // = 1500 seconds. When the rate is zero the default time string stays.
            long secondsRequired = (long) Mathf.Ceil(gathered / marchGatheringRate);
            extraInfoText.text = "Gathering time: " + KrakenUtility.FormatAbbreviatedTimeSpan(TimeSpan.FromSeconds(secondsRequired), true, 0);
        }
    }

    /// <summary>
    /// Sets the bar maximum and places the target marker and stripe for the current mode. The
    /// usable width is the rect width minus the sprite's left and right borders, converted by the
    /// 100 / pixelsPerUnit factor.
    /// </summary>
    private void SetupProgress() {
        float border = (progress.progressBar.sprite.border.x + progress.progressBar.sprite.border.z) * 100 / progress.progressBar.sprite.pixelsPerUnit;
        float barWidth = (progress.transform as RectTransform).rect.size.x - border;
        if (IsPve) {
            float neededAttack;
            if (site != null && site.siteType == SiteType.WORLD_PVE && site.pve != null) {
                pveAttack = site.pve.attack;
                // The bar runs up to attack × maxAttackRatio, with the marker at the plain attack.
                // Example: attack 8000 with ratio 2 gives a maximum of 16000 and the marker
                // halfway across. Land PVE has no ratio, so its marker sits at the end.
                neededAttack = site.pve.attack * site.pve.maxAttackRatio;
            } else {
                pveAttack = userLandPve.LandPve.attack;
                neededAttack = userLandPve.LandPve.attack;
            }
            progress.Setup(neededAttack);

            float targetPosition = border + Mathf.Clamp(pveAttack / neededAttack, 0f, 1f) * barWidth;
            targetIconContainer.anchoredPosition = new Vector2(
                targetPosition,
                targetIconContainer.anchoredPosition.y
            );
            progressStripe.offsetMin = new Vector2(
                targetPosition,
                progressStripe.offsetMin.y
            );
        } else if (IsGathering) {
            // Gathering puts the marker at the end of the bar, whose maximum is the resources left
            // at the site.
            float targetPosition = border + barWidth;
            targetIconContainer.anchoredPosition = new Vector2(
                targetPosition,
                targetIconContainer.anchoredPosition.y
            );
            progressStripe.offsetMin = new Vector2(
                targetPosition,
                progressStripe.offsetMin.y
            );
            progress.Setup(site.size ?? 0);
        } else if (IsDefending) {
            if (site != null) {
                ulong maxReinforcements = site.GetAccumulatedComponentSize(RealmComponentType.SITE_REINFORCEMENT_CAP);
                ulong curReinforcements = site.GetAccumulatedComponentSize(RealmComponentType.SITE_REINFORCEMENT_SIZE);
                // The maximum is the site's free reinforcement room: its cap minus what it already
                // holds.
                progress.Setup(Math.Max(maxReinforcements - curReinforcements, 0));
            } else {
                progress.Setup(0);
            }
        } else if (mode == Mode.ACTIVITY) {
            // Activity marches mark the end of the bar, which runs up to the activity's available
            // size.
            float targetPosition = border + barWidth;
            targetIconContainer.anchoredPosition = new Vector2(
                targetPosition,
                targetIconContainer.anchoredPosition.y
            );
            progressStripe.offsetMin = new Vector2(
                targetPosition,
                progressStripe.offsetMin.y
            );
            if (activity != null) {
                progress.Setup((UInt64) activity.AvailableSize);
            } else {
                progress.Setup(0);
            }
        } else {
            // Other marches have no target, so the maximum is the power of every city troop with
            // every user hero. The bar then shows how much of that full potential the current
            // march uses.
            List<int> heroIds = new List<int>();
            foreach (UserHero userHero in userHeroes) {
                heroIds.Add(userHero.heroType);
            }

            float ignoredMarchPower;
            long ignoredMarchLoad;

            Dictionary<int, ulong> tts = new Dictionary<int, ulong>(Singleton<TroopStore>.Instance.cityTroops.Count);
            foreach (KeyValuePair<int, ulong> tt in Singleton<TroopStore>.Instance.cityTroops) {
                tts[tt.Key] = tt.Value;
            }
            CombatMath.CalculateMarchStats(tts, heroIds, GetContext(), GetBiome(), site, out ignoredMarchPower, out ignoredMarchLoad);
            progress.Setup(ignoredMarchPower);
            progressStripe.offsetMin = new Vector2(
                0,
                progressStripe.offsetMin.y
            );
        }
    }

    /// <summary>
    /// Speed comes from the selected troops and heroes. Only SITE and ACTIVITY have coordinates to
    /// time against; LAND hides this panel in Setup.
    /// </summary>
    private void UpdateMarchTime() {
        float marchSpeed = CombatMath.CalculateMarchSpeed(selectedTroops, selectedHeros.Keys.ToList(), GetContext());
        if (mode == Mode.SITE && site != null) {
            marchTimeText.text = KrakenUtility.GetMarchTimeToSite(site.x, site.y, marchSpeed);
        } else if (mode == Mode.ACTIVITY && activity != null) {
            marchTimeText.text = KrakenUtility.GetMarchTimeToSite(activity.x, activity.y, marchSpeed);
        }
    }

    /// <summary>
    /// Swaps the tab trigger to the new state's name, then shows the matching container, arrow and
    /// text colours. It picks the one action button for the march type and refreshes the visible
    /// list.
    /// </summary>
    private void SetState(State newState) {
        if (TutorialController.RunningInstance != null) {
            // Passing tabTrigger builds it through the getter if needed, so _tabTrigger is
            // non-null on the next line.
            SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(tabTrigger, false);
            _tabTrigger.strParameter = (GetType().Name) + "-" + (newState.ToString().ToCamelCase()) + "Tab";
            SingletonBehaviour<TutorialController>.Instance.AddTrigger(tabTrigger);
        }

        state = newState;
        bool isTroopState = state == State.TROOP_SELECT;
        dragonContainer.SetActive(!isTroopState);
        troopContainer.SetActive(isTroopState);
        dragonTabArrow.gameObject.SetActive(!isTroopState);
        troopTabArrow.gameObject.SetActive(isTroopState);
        dragonTabLayout.SetTextColor(!isTroopState ? Color.white : Color.grey);
        troopTabLayout.SetTextColor(isTroopState ? Color.white : Color.grey);

        // Exactly one of the four buttons is shown: gather, defend, rally join, or attack for
        // every other march type.
        gatherButton.gameObject.SetActive(IsGathering);
        defendButton.gameObject.SetActive(!IsGathering && marchType == MarchType.USER_DEFENSIVE);
        rallyJoinButton.gameObject.SetActive(!IsGathering && marchType == MarchType.USER_RALLY_JOIN);
        attackButton.gameObject.SetActive(!IsGathering && marchType != MarchType.USER_DEFENSIVE && marchType != MarchType.USER_RALLY_JOIN);
        if (!isTroopState) {
            dragonGridView.OnDataSetChanged();
        } else {
            troopTableView.ReloadData();
        }
    }

    /// <summary>
    /// Recomputes power and load for the selection and writes them to the labels and bar in the
    /// form the mode needs. It then recolours the bar, updates carry and resources, and decides
    /// whether the attack button is actionable.
    /// </summary>
    private void UpdateMarchStats() {
        float marchPower;
        long marchLoad;
        CombatMath.CalculateMarchStats(selectedTroops, selectedHeros.Keys.ToList(), GetContext(), GetBiome(), site, out marchPower, out marchLoad);
        carry = (ulong) marchLoad;
        if (IsGathering) {
            // The carried amount is shown capped at what the site still holds, but the bar fill
            // uses the uncapped carry.
            powerText.text = KrakenUtility.FormatDecimal((ulong) Mathf.Min(carry, site.size ?? 0));
            progress.SetProgress(carry);
            powerContainerPowerText.text = KrakenUtility.FormatDecimal((long) marchPower);

            UpdateGatheringTime();
        } else if (IsDefending) {
            if (site == null) {
                powerText.text = KrakenUtility.FormatDecimal((long) selectedTroopsCount);
            } else {
                ulong maxReinforcements = site.GetAccumulatedComponentSize(RealmComponentType.SITE_REINFORCEMENT_CAP);
                ulong curReinforcements = site.GetAccumulatedComponentSize(RealmComponentType.SITE_REINFORCEMENT_SIZE);
                ulong diffReinforcements = Math.Max(maxReinforcements - curReinforcements, 0);
                // Shows selected troops over the site's free reinforcement room, for example
                // 1200/3000.
                powerText.text = string.Format("{0}/{1}", KrakenUtility.FormatDecimal((long) selectedTroopsCount), KrakenUtility.FormatDecimalSigned(diffReinforcements));
            }
            progress.SetProgress(selectedTroopsCount);
            powerContainerPowerText.text = KrakenUtility.FormatDecimal((long) marchPower);
        } else if (mode == Mode.ACTIVITY) {
            powerText.text = String.Format("{0}/{1}", KrakenUtility.FormatDecimal((long) selectedTroopsCount), KrakenUtility.FormatDecimal((long) (activity != null ? activity.AvailableSize : 0)));
            progress.SetProgress(selectedTroopsCount);
            powerContainerPowerText.text = KrakenUtility.FormatDecimal((long) marchPower);
        } else {
            powerText.text = KrakenUtility.FormatDecimal((long) marchPower);
            progress.SetProgress(marchPower);
        }

        if (IsPve) {
            if (marchPower >= pveAttack) {
                progress.SetStyle(ProgressBarStyleEnum.PROGRESS_BAR_STYLE_GREEN, ProgressBarBackgroundEnum.PROGRESS_BAR_BACKGROUND_DARK);
                progressFillOverlay.gameObject.SetActive(false);
            } else {
                progress.SetStyle(ProgressBarStyleEnum.PROGRESS_BAR_STYLE_RED, ProgressBarBackgroundEnum.PROGRESS_BAR_BACKGROUND_DARK);
                // Overlay alpha is ratio × 3 − 1, clamped to [0, 1]. A ratio up to 1/3 gives 0, a
                // ratio of 1/2 gives 0.5, and 2/3 or more gives 1, so the overlay fades in as the
                // march approaches the target.
                progressFillOverlay.color = new Color(1f, 1f, 1f, Mathf.Clamp(marchPower / pveAttack * 3 - 1f, 0f, 1f));
                progressFillOverlay.gameObject.SetActive(true);
            }
        } else {
            progress.SetStyle(ProgressBarStyleEnum.PROGRESS_BAR_STYLE_BLUE, ProgressBarBackgroundEnum.PROGRESS_BAR_BACKGROUND_DARK);
            progressFillOverlay.gameObject.SetActive(false);
        }

        // Only a gathering site shows carry against the node's size. The reward icon is fetched
        // asynchronously into the resource layout.
        if (IsGathering && site.resourceNode != null) {
            assetStore.GetRewardIconAssetAsync(this, site.resourceNode.RewardType, site.resourceNode.rewardId, SizeVarientSprite.Size.SMALL, (sprite) => {
                resourceLayout.icon.sprite = sprite;
            });
            ulong resourceSize = site.size ?? 0;
            carryLayout.statText = string.Format("{0} /", KrakenUtility.FormatDecimal((long) Mathf.Min(carry, resourceSize)));
            resourceLayout.statText = KrakenUtility.FormatDecimal(resourceSize);
        } else {
            carryLayout.statText = KrakenUtility.FormatDecimalSigned(carry);
            resourceLayout.statText = KrakenUtility.FormatDecimal(0);
        }

        UpdateMarchTime();

        // Attack needs troops, a dragon and, for PVE only, power at least equal to the target's
        // attack (not the maxAttackRatio value the bar runs up to).
        bool hasTroops = selectedTroopsCount != 0;
        bool hasHeros = selectedHeros.Count > 0;
        bool hasEnoughPower = !IsPve || marchPower >= pveAttack;

        attackButton.Actionable = hasTroops && hasHeros && hasEnoughPower;
        if (attackButton.Actionable) {
            SingletonBehaviour<TutorialController>.Instance.AddTrigger(troopTrigger);
            SingletonBehaviour<TutorialController>.Instance.AddTrigger(heroTrigger);
            SingletonBehaviour<TutorialController>.Instance.AddTrigger(marchReadyTrigger);
        } else {
            // The troop and hero triggers are withdrawn only while auto-fill is on. The
            // march-ready trigger is always withdrawn.
            if (shouldAutoFill) {
                SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(troopTrigger);
                SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(heroTrigger);
            }
            SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(marchReadyTrigger);
        }
    }

    /// <summary>
    /// Returns true only for a PVE target the current selection matches or beats; any other target
    /// returns false. It also refreshes carry as a side effect.
    /// </summary>
    private bool WillAttackSucceed() {
        float marchPower;
        long marchLoad;
        CombatMath.CalculateMarchStats(selectedTroops, selectedHeros.Keys.ToList(), GetContext(), GetBiome(), site, out marchPower, out marchLoad);
        carry = (ulong) marchLoad;
        long? pveTargetAttack = null;
        if (site != null && site.siteType == SiteType.WORLD_PVE && site.pve != null) {
            pveTargetAttack = site.pve.attack;
        } else if (userLandPve != null) {
            pveTargetAttack = userLandPve.LandPve.attack;
        }

        return pveTargetAttack != null && marchPower >= pveTargetAttack.Value;
    }

    /// <summary>
    /// Sets the tab badges and the non-attack buttons. Reinforcing marches (defend, rally join)
    /// need troops and no dragons, while gathering needs both.
    /// </summary>
    private void UpdateActionButtons() {
        bool hasTroops = selectedTroopsCount != 0;
        bool hasHeros = selectedHeros.Count > 0;
        troopBadge.SetActive(!hasTroops);
        dragonBadge.SetActive(!hasHeros);

        gatherButton.Actionable = hasTroops && hasHeros;
        defendButton.Actionable = hasTroops && !hasHeros;
        rallyJoinButton.Actionable = hasTroops && !hasHeros;
    }

    /// <summary>
    /// Returns the wording for whatever is missing, or null when the march has both troops and
    /// dragons.
    /// </summary>
    private string GetMissingMarchComponent() {
        if (selectedTroopsCount <= 0 && selectedHeros.Count <= 0) {
            return "dragons and troops";
        }
        if (selectedTroopsCount <= 0) {
            return "troops";
        }
        if (selectedHeros.Count <= 0) {
            return "dragons";
        }

        return null;
    }

    /// <summary>
    /// Sorts descending by the given attribute, with ties broken by sortRank descending. With
    /// sortByTierFirst, different tiers are ordered ascending before scores are compared.
    /// </summary>
    private static int CompareTroop(Troop a, Troop b, AttributeType attribute, AttributeContext context, int biome, bool sortByTierFirst) {
        if (a.tier != b.tier && sortByTierFirst) {
            return a.tier.CompareTo(b.tier);
        }

        float scoreA = TroopService.GetTroopAttributeSingle(a, attribute, context: context, biome: biome);
        float scoreB = TroopService.GetTroopAttributeSingle(b, attribute, context: context, biome: biome);
        if (scoreA == scoreB) {
            return -a.sortRank.CompareTo(b.sortRank);
        }
        return -scoreA.CompareTo(scoreB);
    }

    /// <summary>
    /// Toggle callbacks fire for both on and off; only the on-event switches state, so each tab
    /// change is handled once.
    /// </summary>
    public void OnTabClicked(bool active) {
        if (active) {
            if (troopTab.isOn) {
                SetState(State.TROOP_SELECT);
            } else if (dragonTab.isOn) {
                SetState(State.HERO_SELECT);
            }
        }
    }

    /// <summary>
    /// The choice is saved as a preference. Turning auto-fill off clears its picks only while it
    /// was in effect; a selection the player already edited by hand, or one made during a tutorial
    /// block, is kept.
    /// </summary>
    public void OnAutoToggle(bool toggleValue) {
        PreferenceStore.Instance.marchAutoFillToggle = toggleValue;
        if (toggleValue) {
            shouldAutoFill = true;
            AutoFill();
        } else {
            if (shouldAutoFill) {
                // Remove current heros
                for (int i = 0; i < userHeroes.Count; i++) {
                    if (selectedHeros.ContainsKey(userHeroes[i].heroType)) {
                        RemoveDragon(userHeroes[i]);
                    }
                }

                selectedTroops.Clear();
                selectedTroopsCount = 0;
                if (state == State.TROOP_SELECT) {
                    troopTableView.ReloadData();
                }
                UpdateSelectedTroops();
            }
            shouldAutoFill = false;
        }
    }

    public void OnAttackPressed() {
        // The over-cap alert below does not stop this method; the march is still sent afterwards.
        if (selectedHeros.Count <= 0 || selectedTroopsCount <= 0) {
            return;
        }
        if (selectedTroopsCount > marchCap) {
            // Show Warning
            KrakenScreenController.Instance.ShowAlertModal("Over March Cap!", "You are trying to send too many troops");
        }

		// In SITE mode only static offensive marches are sent from here; other SITE march types
		// use the defend, gather or rally buttons.
		if (mode == Mode.SITE) {
			ActivityIndicatorController.StartActivityIndicator(gameObject, true);
			List<int> heroIds = new List<int>(selectedHeros.Keys);
			if (marchType == MarchType.USER_OFFENSIVE_STATIC) {
					WorldManager.SendUserOffensiveMarch(
						site.objectType, site.objectId, site.x, site.y,
						heroIds, selectedTroops, 0, rallyDuration,
						OnSendMarchSuccess,
						KrakenUtility.GetDefaultFailureCallback(gameObject),
						false
					);

			}

		} else if (mode == Mode.LAND) {
            ActivityIndicatorController.StartActivityIndicator(gameObject, true);
            List<int> heroIds = new List<int>(selectedHeros.Keys);
            // Land PVE attacks go through CityManager and, on success, close every screen without
            // navigating.
            CityManager.AttackLandPve(
                userLandPve.landId,
                heroIds, selectedTroops,
                OnAttackLandPveSuccess,
                KrakenUtility.GetDefaultFailureCallback(gameObject),
                true
            );
        }
    }

    public void OnDefendPressed() {
        // Reinforcements must have troops and no dragons. A selected dragon gets an explanation
        // instead of a request.
        if (selectedTroopsCount <= 0) {
            return;
        }
        if (selectedHeros.Count > 0) {
            KrakenScreenController.Instance.ShowAlertModal("Dragon Chosen!", "You cannot send dragons as reinforcements");
            return;
        }
        if (selectedTroopsCount > marchCap) {
            // Show Warning
            KrakenScreenController.Instance.ShowAlertModal("Over Reinforcement March Cap!", "You are trying to send too many troops");
        }

        // A site is required, and only USER_DEFENSIVE marches are sent from here.
        if (mode == Mode.SITE && site != null) {
            ActivityIndicatorController.StartActivityIndicator(gameObject, true);
            if (marchType == MarchType.USER_DEFENSIVE) {
                WorldManager.SendUserDefensiveMarch(
                                site.objectType, site.objectId, site.x, site.y,
                                selectedTroops,
                                OnSendMarchSuccess,
                                KrakenUtility.GetDefaultFailureCallback(gameObject),
                                false
                            );
            }
        }
    }

    public void OnRallyJoinPressed() {
        if (selectedTroopsCount <= 0) {
            return;
        }
        if (selectedHeros.Count > 0) {
            KrakenScreenController.Instance.ShowAlertModal("Dragon Chosen!", "You cannot send dragons as reinforcements");
            return;
        }
        if (selectedTroopsCount > marchCap) {
            // Show Warning
            KrakenScreenController.Instance.ShowAlertModal("Over Reinforcement March Cap!", "You are trying to send too many troops");
        }

        // Rally joins are sent only for an offensive-reinforce activity with a rally-join march
        // type, addressed through the activity's site and its object id.
        if (mode == Mode.ACTIVITY) {
            ActivityIndicatorController.StartActivityIndicator(gameObject, true);
            if (activity != null && activity.activityType == ActivityType.OFFENSIVE_REINFORCE && marchType == MarchType.USER_RALLY_JOIN) {
                WorldManager.SendUserRallyJoinMarch(
                                activity.siteObjectType, activity.siteObjectId, activity.x, activity.y,
                                selectedTroops, activity.objectId,
                                OnSendMarchSuccess,
                                KrakenUtility.GetDefaultFailureCallback(gameObject),
                                false
                            );
            }
        }
    }

    /// <summary>
    /// Stops the caller's spinner and logs the failure. An error message that mentions energy
    /// offers a link to add energy; any other error is shown in an alert.
    /// </summary>
    private RemoteFailureCallback<JObject> GetMarchFailureCallback(GameObject caller) {
        return (data, message) => {
            if (caller != null) {
                ActivityIndicatorController.StopActivityIndicator(caller);
            }

            string value = KrakenUtility.LogFailure(data, message);
            if (message.Contains("energy")) {
                KrakenScreenController.Instance.ShowConfirmationModal(message, "Would you like to add energy?", null, () => {
                    InventoryService.PveEnergyLink();
                });
            } else {
                KrakenScreenController.Instance.ShowAlertModal("Whoops!", value, uiAsset.misc.errorIcon, null, "OK");
            }


        };
    }

    public void OnGatherPressed() {
        // Make sure capable of marching
        if (selectedHeros.Count <= 0 || selectedTroopsCount <= 0) {
            return;
        }
        if (selectedTroopsCount > marchCap) {
            // Show Warning
            KrakenScreenController.Instance.ShowAlertModal("Over March Cap!", "You are trying to send too many troops");
        }

        ActivityIndicatorController.StartActivityIndicator(gameObject, true);
        List<int> heroIds = new List<int>(selectedHeros.Keys);
        // The activity id is attached only for combat or resource-gathering activities; otherwise
        // the march goes without one.
        if (marchType == MarchType.USER_GATHERING) {
            int? activityId = null;
            if (activity != null) {
                if (activity.activityType == ActivityType.COMBAT || activity.activityType == ActivityType.RESOURCE_GATHERING) {
                    activityId = activity.objectId;
                }
            }
            WorldManager.SendUserGatheringMarch(
                            site.objectType, site.objectId, site.x, site.y,
                            heroIds, selectedTroops, activityId,
                            OnSendMarchSuccess,
                            KrakenUtility.GetDefaultFailureCallback(gameObject)
                        );
        }
    }

    /// <summary>
    /// Explains why the attack button is disabled. With troops and dragons both present, the only
    /// remaining cause is too little power against a PVE target.
    /// </summary>
    private void OnAttackNotActionable() {
        string missingMarchComponent = GetMissingMarchComponent();
        if (missingMarchComponent != null) {
            KrakenScreenController.Instance.ShowAlertModal(
                                  string.Format("No {0}!", missingMarchComponent),
                                  string.Format("An attacking march must contain {0} to send into battle!", missingMarchComponent)
                              );
        } else if (!WillAttackSucceed()) {
            ulong troopsAvailable = 0;
            foreach (Troop troopType in troops) {
                troopsAvailable += Singleton<TroopStore>.Instance.cityTroops.GetValueOrDefault(troopType.id);
            }

            // Advice is chosen in order: add troops while both the cap and the stock leave room,
            // then add dragons while hero slots are free, and otherwise offer the training pit.
            // Example: a full cap of 1000 of 1000 skips the troop advice.
            if (selectedTroopsCount < marchCap && selectedTroopsCount < troopsAvailable) {
                KrakenScreenController.Instance.ShowAlertModal(
                                      "Not Enough Power!",
                                      "Your march isn't strong enough to defeat this!\n\nTry adding more troops to the march to outmatch them.",
                                      null, null, "Got it"
                                  );
            } else if (selectedHeros.Count < Singleton<AttributeStore>.Instance.GetValueForAttributeKey(AttributeKey.MARCH_HERO_SLOTS_ADDITION)) {
                KrakenScreenController.Instance.ShowAlertModal(
                                      "Not Enough Power!",
                                      "Your march isn't strong enough to defeat this!\n\nTry adding more dragons to the march to outmatch them.",
                                      null, null, "Got it"
                                  );
            } else {
                // Otherwise, give suggestion to get more troops!
                KrakenScreenController.Instance.ShowConfirmationModal(
                                      "Not Enough Power!",
                                      "Your march isn't strong enough to defeat this!\n\nTrain troops, upgrade your dragon, or buy allies for more power.",
                                      null, TroopService.TrainingPitLink,
                                      null, "Train"
                                  );
            }
        }
    }

    private void OnGatherNotActionable() {
        string missingMarchComponent = GetMissingMarchComponent();
        if (missingMarchComponent != null) {
            KrakenScreenController.Instance.ShowAlertModal(
                                  string.Format("No {0}!", missingMarchComponent),
                                  string.Format("A gathering march must contain {0} to gather resources!", missingMarchComponent)
                              );
        }
    }

    private void OnDefendNotActionable() {
        KrakenScreenController.Instance.ShowAlertModal(
                              "No troops!",
                              "A defending march must contain a troop to reinforce!"
                          );
    }

    private void OnRallyJoinNotActionable() {
        KrakenScreenController.Instance.ShowAlertModal(
                              "No troops!",
                              "A rally join march must contain a troop to reinforce!"
                          );
    }

    /// <summary>
    /// Stops the spinner and closes the dialog. Reinforcement marches sent from the city view stay
    /// there; from any other view, and for every other march type, the realm opens and the march
    /// may be followed.
    /// </summary>
    private void OnSendMarchSuccess(UserMarchPacket marchPacket) {
        ActivityIndicatorController.StopActivityIndicator(gameObject);
        March march = marchPacket.RequestMarch;
        if (march != null) {
            if (march.marchType == MarchType.USER_RALLY_JOIN || march.marchType == MarchType.USER_DEFENSIVE) {
                if (SingletonBehaviour<NavigationController>.Instance.inCityView) {
                    KrakenScreenController.Instance.HideDialog();
                } else {
                    KrakenScreenController.Instance.HideDialog();
                    KrakenScreenController.Instance.HideRealmMenu();
                    SingletonBehaviour<NavigationController>.Instance.NavigateToRealm(null, () => {
                        WorldService.FollowUserMarchConditionally(march);
                    });
                }
            } else {
                KrakenScreenController.Instance.HideAll();
                SingletonBehaviour<NavigationController>.Instance.NavigateToRealm(null, () => {
                    WorldService.FollowUserMarchConditionally(march);
                });
            }
        } else {
            KrakenScreenController.Instance.HideAll();
        }
    }

    private void OnAttackLandPveSuccess(JObject response) {
        ActivityIndicatorController.StopActivityIndicator(gameObject);
        KrakenScreenController.Instance.HideAll();
    }

    /// <summary>
    /// The biome comes from, in order of preference, the land PVE, the site's coordinates or the
    /// activity's coordinates. Zero is used when none is set.
    /// </summary>
    protected override int GetBiome() {
        if (userLandPve != null) {
            return userLandPve.LandPve.biomeId;
        } else if (site != null) {
            return WorldService.GetBiomeId(site.x, site.y);
        } else if (activity != null) {
            return WorldService.GetBiomeId(activity.x, activity.y);
        }
        return 0;
    }

    /// <summary>
    /// Gathering rate uses a context for the node's reward; a gathering-rate query with no resource
    /// node gets NONE. Other attributes get PVE attacker, PVP defender or PVP attacker.
    /// </summary>
    protected override AttributeContext GetContext(AttributeType attributeType = AttributeType.NONE) {
        if (attributeType == AttributeType.GATHERING_RATE) {
            AttributeContext context = AttributeContext.NONE;
            if (site != null && site.resourceNode != null) {
                context = GatheringUtility.GetAttributeContext(site.resourceNode.RewardType, site.resourceNode.rewardId);
            }
            return context;
        } else if (IsPve) {
            return AttributeContext.PVE_ATTACKER;
        } else if (IsDefending) {
            return AttributeContext.PVP_DEFENDER;
        } else {
            return AttributeContext.PVP_ATTACKER;
        }
    }

    /// <summary>
    /// Gathering lists the gathering rate first. A resource-node site with a non-gathering march
    /// lists attack first, and every other target lists attack alone.
    /// </summary>
    protected override IList<AttributeType> GetAttributeTypes() {
        List<AttributeType> attributeTypes = new List<AttributeType>();
        if (IsGathering) {
            attributeTypes.Add(AttributeType.GATHERING_RATE);
            attributeTypes.Add(AttributeType.ATTACK_MULTIPLIER);
        } else if (site != null && site.resourceNode != null) {
            attributeTypes.Add(AttributeType.ATTACK_MULTIPLIER);
            attributeTypes.Add(AttributeType.GATHERING_RATE);
        } else {
            attributeTypes.Add(AttributeType.ATTACK_MULTIPLIER);
        }

        return attributeTypes;
    }

    /// <summary>
    /// Only the gathering rate has a non-zero base: the data percentage base.
    /// </summary>
    protected override float GetMultiplierBase(AttributeType attributeType) {
        if (attributeType == AttributeType.GATHERING_RATE) {
            return AttributeUtility.DATA_PERCENTAGE_BASE;
        }
        return 0f;
    }

    protected override Sprite GetMultiplierSprite(AttributeType attributeType) {
        if (attributeType == AttributeType.GATHERING_RATE) {
            return gatherIconSprite;
        }
        return attackIconSprite;
    }

    /// <summary>
    /// Only heroes currently at home can be listed for the march.
    /// </summary>
    protected override bool CanShowUserHero(UserHero userHero) {
        return userHero.IsHome();
    }

    /// <summary>
    /// Keeps the dragon grid from updating while its tab is hidden.
    /// </summary>
    protected override bool CanUpdateDragonGridView() {
        return state == State.HERO_SELECT;
    }

    protected override bool CanSelectDragon(UserHero userHero) {
        // Reinforcements and rally members carry no dragons (their dragon tab is hidden), so auto-fill picks none.
        return marchType != MarchType.USER_RALLY_JOIN && marchType != MarchType.USER_DEFENSIVE && selectedHeros.Count < Singleton<AttributeStore>.Instance.GetValueForAttributeKey(AttributeKey.MARCH_HERO_SLOTS_ADDITION);
    }

    /// <summary>
    /// A manual dragon pick turns auto-fill off for this showing only. The saved preference is
    /// untouched, so OnShow restores it next time.
    /// </summary>
    public override void OnItemSelected(int index) {
        shouldAutoFill = false;
        base.OnItemSelected(index);
    }

    /// <summary>
    /// When hero options change and auto-fill is on, the whole fill runs again.
    /// </summary>
    protected override void OnHeroOptionsChanged() {
        if (shouldAutoFill) {
            AutoFill();
        }
    }

    /// <summary>
    /// Heroes change the march troop cap for offensive, gathering and land marches, so the cap is
    /// recomputed for those before the labels, buttons and stats refresh. Reinforcement caps do not
    /// depend on heroes.
    /// </summary>
    protected override void OnDragonSelectionUpdate() {
        if (marchType == MarchType.USER_OFFENSIVE_STATIC || marchType == MarchType.USER_GATHERING || userLandPve != null) {
            marchCap = (ulong) Singleton<AttributeStore>.Instance.Query(AttributeType.MARCH_TROOP_CAP, 0f, AttributeContext.NONE, AttributeTarget.GENERAL, AttributeModifier.ALL, selectedHeros.Keys.ToList(), null, true, true, true);
            if (mode == Mode.ACTIVITY) {
                marchCap = activity != null ? (ulong) Mathf.Min(marchCap, (activity.capacity ?? 0) - (activity.size ?? 0)) : 0;
            }
            UpdateTroopCaps();
            troopCountText.text = String.Format("{0}/{1}", selectedTroopsCount, marchCap);
        }
        // The hero slot attribute is truncated to an int for the tab label, for example 2/3.
        int marchHeroSlots = (int) Singleton<AttributeStore>.Instance.GetValueForAttributeKey(AttributeKey.MARCH_HERO_SLOTS_ADDITION);
        dragonTabLayout.statText = string.Format("{0}/{1}", selectedHeros.Count, marchHeroSlots);
        UpdateActionButtons();
        UpdateMarchStats();
    }

    public ulong GetRemainingMarchCap(Troop troop) {
        // This is the cap still free plus what this troop already holds, so a row can be raised up
        // to its own share. If the selection is over the cap, no free cap is counted.
        return (marchCap > selectedTroopsCount ? marchCap - selectedTroopsCount : 0) + selectedTroops.GetValueOrDefault(troop.id);
    }

    /// <summary>
    /// Only visible cells are told to refresh their limits, because off-screen rows get current
    /// values when GetCellForRowInTableView builds them.
    /// </summary>
    private void UpdateTroopCaps() {
        for (int row = troopTableView.visibleRowRange.from; row < troopTableView.visibleRowRange.from + troopTableView.visibleRowRange.count; row++) {
            SetupMarchDialogTroopItemController cell = troopTableView.GetCellAtRow(row) as SetupMarchDialogTroopItemController;
            if (cell != null) {
                cell.OnRemainingMarchCapUpdated();
            }
        }
        troopCount = Singleton<TroopStore>.Instance.GetTroopCount();
    }

    /// <summary>
    /// The common refresh after any troop change: the count label, then buttons and stats, then the
    /// 3D slots.
    /// </summary>
    private void UpdateSelectedTroops() {
        troopCountText.text = String.Format("{0}/{1}", selectedTroopsCount, marchCap);
        UpdateActionButtons();
        UpdateMarchStats();

        Update3DTroopAssets();
    }

    /// <summary>
    /// Adjusts the running total by the change in this row. Example: a total of 900 where the row
    /// goes from 300 to 450 becomes 1050. A count of zero removes the entry.
    /// </summary>
    public void UpdateSelectedTroop(Troop troop, ulong count) {
        ulong oldSelectedCount = selectedTroops.GetValueOrDefault(troop.id);
        selectedTroopsCount = selectedTroopsCount - oldSelectedCount + count;
        if (count > 0) {
            selectedTroops[troop.id] = count;
        } else {
            selectedTroops.Remove(troop.id);
        }
        UpdateTroopCaps();
        UpdateSelectedTroops();
    }

    /// <summary>
    /// Any manual troop edit stops auto-fill for this showing, so later updates do not overwrite
    /// the player's numbers.
    /// </summary>
    public void OnUserTroopInput() {
        shouldAutoFill = false;
    }

    /// <summary>
    /// Gives each selected type, in row order, a share of the slots. The share is the ceiling of
    /// its count over the smaller of total troops and cap, times the slot count. Example: 6 slots
    /// with 1000 shown give a type with 250 two slots and a type with 600 the remaining four.
    /// </summary>
    private void Update3DTroopAssets() {
        int maxSlots = troopSlots.Length;
        int slotsUpdated = 0;

        // Using the smaller of total troops and cap means a full march fills every slot. When
        // either is zero, all slots are cleared.
        ulong maxShown = Math.Min(troopCount, marchCap);
        if (maxShown > 0) {
            for (int i = 0; i < troops.Count && slotsUpdated < maxSlots; i++) {
                Troop troopType = troops[i];
                ulong troopSelectedCount = selectedTroops.GetValueOrDefault(troopType.id);
                if (troopSelectedCount > 0) {
                    float slotsRatioNeeded = (float) (troopSelectedCount / (double) maxShown);
                    int slotsNeeded = Mathf.CeilToInt(slotsRatioNeeded * maxSlots);
                    for (int j = 0; j < slotsNeeded && slotsUpdated < maxSlots; slotsUpdated++, j++) {
                        UITroopItemController troopSlot = troopSlots[slotsUpdated];
                        troopSlot.troop = troopType;
                    }
                }
            }
        }

        // Slots not claimed by any selected type are emptied.
        for (int i = slotsUpdated; i < maxSlots; i++) {
            UITroopItemController troopSlot = troopSlots[i];
            troopSlot.troop = null;
        }
    }

    public int GetNumberOfRowsForTableView(TableView tableView) {
        return troops.Count;
    }

    public float GetHeightForRowInTableView(TableView tableView, int row) {
        // Every row has the same fixed height.
        return 142;
    }

    /// <summary>
    /// Reuses a pooled cell when one is free and otherwise instantiates the prefab. The cell then
    /// gets the row's troop, its current count and the attribute, context and biome to display.
    /// </summary>
    public TableViewCell GetCellForRowInTableView(TableView tableView, int row) {
        TableViewCell cell = tableView.GetReusableCell(troopPrefab.reuseIdentifier);
        if (cell == null) {
            cell = Instantiate(troopPrefab) as TableViewCell;
            cell.name = troopPrefab.name;
        }
        Troop troop = troops[row];
        ulong selectedCount = selectedTroops.GetValueOrDefault(troop.id);
        // The displayed attribute follows IsGathering, while the row order set in
        // OnCityTroopsUpdate always follows attack.
        AttributeType attribute = IsGathering ? AttributeType.GATHERING_RATE : AttributeType.ATTACK;
        (cell as SetupMarchDialogTroopItemController).Setup(this, troop, selectedCount, attribute, GetContext(attribute), GetBiome());
        return cell;
    }

    /// <summary>
    /// SITE targets a world site, LAND a land PVE, and ACTIVITY an activity, matching how Setup
    /// reads args[1].
    /// </summary>
    public enum Mode {
        SITE,
        LAND,
        ACTIVITY,
    }

    /// <summary>
    /// The two tabs; SetState switches between them.
    /// </summary>
    private enum State {
        TROOP_SELECT,
        HERO_SELECT
    }
}
