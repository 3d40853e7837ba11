/*
 * Builds the action menu for the currently selected city land plot. Setup binds a land id and
 * keeps one land-store observation on it. Land, resource and hero notifications all lead to
 * UpdateMenu. UpdateMenu hides the whole object when no plot is selected or a building's dialog
 * gate is closed; otherwise it refills pooled buttons and the level and name labels from the
 * plot's state. Observers are registered in OnEnable and dropped in OnDisable, so when UpdateMenu
 * hides the menu it also stops its updates until the menu is enabled again.
 */
using JALMELIO;
using JALMELIO.Extension;
using JALMELIO.Observation;
using JALMELIO.UI;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CitySelectionMenuController : AbstractViewController {

    [Header("References")]
    public Transform buttonParent;
    public ObjectPool buttonPool;
    public UICollider buttonCollider;

    [Header("Views")]
    public Text levelView;
    public Text nameView;

    /// <summary>
    /// Building unit id exempt from the dialogEnabled gate; any other building on a plot that is
    /// not being explored needs dialogEnabled true for the menu to show.
    /// </summary>
    private int dialogEnabledBuildingId;
    private bool dialogEnabled = true;
    /// <summary>
    /// Same rule for upgradeEnabled: it only narrows upgradeAllowed for buildings other than this
    /// id.
    /// </summary>
    private int upgradeEnabledBuildingId;
    private bool upgradeEnabled = true;


    public bool createEnabled = true;
    private bool exploreEnabled = true;

    private int landId;
    private Land land;
    private UserBuilding userBuilding;

    #region Button Logic

    /// <summary>
    /// Stores the gate and redraws at once, so closing it can hide the menu immediately.
    /// </summary>
    public void SetDialogEnabled(bool enabled, int buildingId)
    {
        this.dialogEnabled = enabled;
        this.dialogEnabledBuildingId = buildingId;
        UpdateMenu();
    }

    public void SetUpgradeEnabled(bool enabled, int buildingId)
    {
        this.upgradeEnabled = enabled;
        this.upgradeEnabledBuildingId = buildingId;
        UpdateMenu();
    }

    /// <summary>
    /// Only stores the flag; no redraw is triggered.
    /// </summary>
    public void SetCreateButtonEnabled(bool enabled)
    {
        this.createEnabled = enabled;
    }

    #endregion Button Logic

    #region Observation

    bool _observeHero = false;
    /// <summary>
    /// Registers or drops the hero observer only when the value flips, so assigning the same value
    /// twice never adds a second observer.
    /// </summary>
    private bool ObserveHero {
        get {
            return this._observeHero;
        }
        set {
            if (value && !this._observeHero) {
                Singleton<HeroStore>.Instance.userHeroes.Observe(OnHeroUpdate);
            } else if (!value && this._observeHero) {
                Singleton<HeroStore>.Instance.userHeroes.RemoveObservation(OnHeroUpdate);
            }
            this._observeHero = value;
        }
    }

    /// <summary>
    /// Observes the current landId, which Setup may have changed while the object was inactive,
    /// plus display resource key 4.
    /// </summary>
    protected override void OnEnable() {
        base.OnEnable();
        Singleton<LandStore>.Instance.lands.ObserveKey(this.landId, OnLandUpdate);
        Singleton<ResourceStore>.Instance.displayedResources.ObserveKey(4, OnResourceUpdate);
        if (ObserveHero) {
            Singleton<HeroStore>.Instance.userHeroes.Observe(OnHeroUpdate);
        }
    }

    protected override void OnDisable() {
        base.OnDisable();
        Singleton<LandStore>.Instance.lands.RemoveObservationOnKey(this.landId, OnLandUpdate);
        Singleton<ResourceStore>.Instance.displayedResources.RemoveObservationOnKey(4, OnResourceUpdate);
        if (ObserveHero) {
            Singleton<HeroStore>.Instance.userHeroes.RemoveObservation(OnHeroUpdate);
        }
        // Releases assets queried with this menu as owner, such as the reward icon fetched for the
        // Clear Rubble button.
        AssetStore.Instance.ClearQueriedAssets(this);
    }

    #endregion Observation

    #region Back 

    public override void OnBack()
    {
        // Hands the layout controller land id -1, an id for which Setup would report no selection.
        SingletonBehaviour<CityLayoutController>.Instance.OnLandClicked(-1, true);
    }

    #endregion
    /// <summary>
    /// Always drops the old key; the new one is observed only while the object is active, and
    /// otherwise OnEnable registers landId when it is enabled.
    /// </summary>
    public void ResetLandObserver(int oldLandId, int newLandId)
    {
        Singleton<LandStore>.Instance.lands.RemoveObservationOnKey(oldLandId, OnLandUpdate);
        if(gameObject.activeInHierarchy && newLandId > 0) {
            Singleton<LandStore>.Instance.lands.ObserveKey(newLandId, OnLandUpdate);
        }
    }

    /// <summary>
    /// Returns whether the id is a real plot (above zero). Passing the previous land with a null
    /// new value makes OnLandUpdate look the new id up in the store and redraw if the result
    /// differs.
    /// </summary>
    public bool Setup(int landId)
    {
        if (this.landId != landId)
        {
            // Remove the observation, create a new one
            this.ResetLandObserver(this.landId, landId);

            // Set the new landId
            this.landId = landId;
            this.OnLandUpdate(this.land, null);
        }
        return this.landId > 0;
    }

    private CitySelectionMenuButton GetNewButton()
    {
        // Parenting with worldPositionStays false leaves placement to the layout; moving the
        // button last keeps buttons in the order this pass creates them.
        GameObject go = this.buttonPool.GetObject();
        go.transform.SetParent(this.buttonParent, false);
        go.transform.SetAsLastSibling();
        return go.GetComponent<CitySelectionMenuButton>();
    }

    private void UpdateMenu()
    {
        bool landClicked = this.landId > 0;
        bool upgradeAllowed = true;

        // If the dialog is closed on a valid building (that is supposed to display a dialog), just refuse to show this menu.
        if (this.land != null && this.land.exploration == null && this.userBuilding != null && this.userBuilding.levelRegenUnitId != this.dialogEnabledBuildingId)
        {
            // Example: with dialogEnabledBuildingId 5, a plot whose building unit id is 5 shows
            // the menu whatever dialogEnabled is, while unit id 6 shows it only when dialogEnabled
            // is true.
            landClicked &= this.dialogEnabled;
        }

        if (this.land != null && this.land.exploration == null && this.userBuilding != null && this.userBuilding.levelRegenUnitId != this.upgradeEnabledBuildingId)
        {
            upgradeAllowed &= this.upgradeEnabled;
        }

        // Hiding here fires OnDisable, which removes the land and resource observers until the
        // menu is enabled again.
        base.gameObject.SetActive(landClicked);


        // Return if the landId is invalid, or not yet acquired.
        if (landClicked)
        {
            bool resourcesVisible = false;
            this.buttonPool.Reset();
            CitySelectionMenuButton button;
            // Plots from startingLandId upward are renumbered from 1: with startingLandId 10, land
            // 12 is shown as number 3 while land 5 keeps 5.
            int landNumber = this.landId < Singleton<ConfigStore>.Instance.startingLandId ? this.landId : this.landId - Singleton<ConfigStore>.Instance.startingLandId + 1;

            if (this.land == null)
            {
                if (this.exploreEnabled)
                {
                    levelView.text = KrakenUtility.FormatOrdinal(landNumber);
                    nameView.text = "UNCLEARED LAND";

                    int price = 0;

                    Sprite rewardIcon = AssetStore.Instance.GetRewardIconAsset(this, Reward.Type.RESOURCE, 1, SizeVarientSprite.Size.SMALL);
                    button = GetNewButton();
                    // The closure reads the landId field when clicked, not its value when the
                    // button was built.
                    button.Setup("Clear Rubble", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.clearCorpse, delegate() {
                        LandService.ExplorationStart(this.gameObject, landId);
                    }, KrakenUtility.FormatDecimal(price), rewardIcon);
                }
            }
            else
            {
                // Construction is checked first, so a plot under construction gets Info here even
                // if it also has an exploration; the building-type button below depends only on
                // userBuilding.
                if (this.land.construction != null)
                {
                    button = GetNewButton();
                    button.Setup("Info", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.citySelectionButton.info, delegate () {
                        LandService.BuildingDetailLink(this.landId);
                    });
                }
                else if(this.land.exploration != null)
                {
                    levelView.text = KrakenUtility.FormatOrdinal(landNumber);
                    nameView.text = "AVAILABLE LAND";

                    button = GetNewButton();
                    // The button follows this plot's exploration timer; both callbacks cast the
                    // tracker, so the tracker returned for TimerType.EXPLORATION must be an
                    // ExplorationTimerTracker.
                    AbstractTimerTracker tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.EXPLORATION, this.landId);
                    button.Setup(tracker, null, delegate ()
                    {
                        LandService.ExplorationSpeedup(this.gameObject, (ExplorationTimerTracker)tracker);
                    }, delegate ()
                    {
                        LandService.ExplorationSpeedup(this.gameObject, (ExplorationTimerTracker)tracker);
                    });
                }
                else if(this.land.userBuilding != null)
                {
                    Building building = Singleton<TechTreeStore>.Instance.techTree.buildings[this.userBuilding.levelRegenUnitId];
                    BuildingStats buildingStats = building.stats[this.userBuilding.level];
                    button = GetNewButton();
                    button.Setup("Info", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.citySelectionButton.info, delegate ()
                    {
                        LandService.BuildingDetailLink(this.landId);
                    });
                }
                else
                {
                    // A plot in none of these states returns before the hero observer and collider
                    // refresh are touched.
                    return;
                }

                if (this.land.userBuilding != null)
                {
                    // Uses userBuilding, which OnLandUpdate copies from land.userBuilding, to find
                    // the tech-tree entry for its unit id and level.
                    Building building = Singleton<TechTreeStore>.Instance.techTree.buildings[this.userBuilding.levelRegenUnitId];
                    BuildingStats buildingStats = building.stats[this.userBuilding.level];
                    levelView.text = string.Format("LEVEL {0}", this.land.userBuilding.level);
                    nameView.text = building.name.ToUpper();

                    // Adds a second, type-specific button after Info; other building types get
                    // Info only.
                    switch (building.type)
                    {
                        case Building.Type.QUEST:
                            button = GetNewButton();
                            // The Profile button is set up without a click action.
                            button.Setup("Profile", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.goal);
                            break;
                        case Building.Type.HERO:
                            button = GetNewButton();
                            button.Setup("Dragon", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.dragon, HeroService.HeroDialogLink);
                            break;
                        case Building.Type.RESEARCH:
                            button = GetNewButton();
                            button.Setup("Research", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.research, ResearchService.ResearchLink);
                            break;
                        case Building.Type.TRAINING:
                            button = GetNewButton();
                            button.Setup("Train", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.train, TroopService.TrainingLink);
                            break;
                        case Building.Type.HEALING:
                            button = GetNewButton();
                            button.Setup("Heal", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.heal, TroopService.HealingLink);
                            break;
                    }
                }
            }
            this.ObserveHero = resourcesVisible;
            // Defers the collider refresh to the end of the frame, after this frame's UI updates
            // for the newly added buttons.
            StartCoroutine(ColliderRefresh());
        }
        else
        {
            this.ObserveHero = false;
        }
    }

    private IEnumerator ColliderRefresh()
    {
        yield return new WaitForEndOfFrame();
        this.buttonCollider.RefreshCollider();
    }

    #region Observers

    /// <summary>
    /// A null newLand (as Setup passes) means look the id up: TryGetValue writes into this.land and
    /// the ternary turns a miss into null.
    /// </summary>
    private void OnLandUpdate(Land oldLand, Land newLand)
    {
        if (newLand == null)
        {
            this.land = Singleton<LandStore>.Instance.lands.TryGetValue(this.landId, out this.land) ? this.land : null;
        }
        else
        {
            this.land = newLand;
        }
        // Keeps userBuilding in step with land before any redraw reads it.
        this.userBuilding = land != null ? land.userBuilding : null;
        // For some reason we are seeing this function firing even when the land has not changed (Same values).
        if (oldLand != this.land || this.land == null)
        {
            UpdateMenu();
        }
    }

    private void OnResourceUpdate(Resource oldValue, Resource newValue)
    {
        // Redraws only when the amount changes; other changes to the resource are ignored.
        if(oldValue.amount != newValue.amount)
        {
            this.UpdateMenu();
        }
    }

    private void OnHeroUpdate()
    {
        this.UpdateMenu();
    }
    #endregion
}
