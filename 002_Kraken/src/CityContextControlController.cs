/*
 * Shows a world-space context panel for one city land plot and rebuilds its buttons, labels,
 * upgrade prompt and exploration controls whenever that land or the user's requirements change.
 * Setup detaches the panel and places it at a context point. On its first call it also hooks the
 * canvas camera to navigation camera updates. When the land id changes, it moves the land observer
 * and refreshes from the store. OnLandUpdate caches the Land and calls UpdateMenu, which first
 * resets everything through Clean and then picks one branch by land state: unexplored, under
 * construction, being explored, built, or PVE encounter. The upgrade prompt runs whatever
 * upgradeAction the last UpdateMenu stored, and the other buttons call LandService and other
 * service link methods.
 */
using System;
using System.Collections;
using JALMELIO.Observation;
using UnityEngine;
using JALMELIO.Utility;

public class CityContextControlController : JALMELIO.UI.AbstractViewController
{
	[Header("References")]
	public Transform buttonParent;
	public ObjectPool buttonPool;
	public UICollider buttonCollider;

	[Header("Views")]
	public TMPro.TextMeshProUGUI levelView;
	public TMPro.TextMeshProUGUI nameView;
	public GameObject pveContainer;
	public TMPro.TextMeshProUGUI power;
	public TMPro.TextMeshProUGUI pveIndex;

	[Header("Upgrade Prompt")]
	public GameObject upgradePrompt;
	public TMPro.TextMeshProUGUI upgradePromptText;
	[Space]
	public GameObject upgradeCostContainer;
	public SimpleResourceDisplay upgradeCostDisplay;
	[Space]
	public GameObject upgradeSpeedupContainer;
	public ButtonStyleTimerDriver upgradeSpeedupButton;
	
	[Header("Exploration")]
	public ButtonStyleTimerDriver exploreSpeedupButton;
	public SimpleResourceDisplay exploreStartButton;
	public ButtonStyleController exploreStartButtonStyle;
	public GameObject exploreStartButtonIcon;
	public GameObject exploreStartButtonResource;
	public GameObject exploreSpacer;

	private Canvas canvas;

	/// <summary>
	/// Values of 0 or below mean no land is selected, and UpdateMenu then deactivates the panel.
	/// </summary>
	private int landId;
	/// <summary>
	/// Holds the LandStore entry for landId, or null when the store has none; UpdateMenu treats
	/// null as unexplored or locked land.
	/// </summary>
	private Land land;

	/// <summary>
	/// Set by UpdateMenu only when an upgrade can be started and cleared by Clean, so
	/// OnUpgradePromptPressed does nothing in every other state.
	/// </summary>
	private Action upgradeAction;

	/// <summary>
	/// Captured once in Awake so that Setup can restore the original scale after moving the panel
	/// to a new context point.
	/// </summary>
	private Vector3 baseScale;

	protected override void Awake()
	{
		base.Awake();

		this.baseScale = this.transform.localScale;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		
		Singleton<LandStore>.Instance.lands.ObserveKey(this.landId, this.OnLandUpdate);
		Singleton<RequirementStore>.Instance.userRequirements.Observe(this.OnRequirementUpdate);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		
		Singleton<LandStore>.Instance.lands.RemoveObservationOnKey(this.landId, this.OnLandUpdate);
		Singleton<RequirementStore>.Instance.userRequirements.RemoveObservation(this.OnRequirementUpdate);
	}
	
	public override void OnBack()
	{
		SingletonBehaviour<CityLayoutController>.Instance.OnLandClicked(-1, true);
	}

	/// <summary>
	/// Always unhooks the old key. It registers the new key only while active and for a positive
	/// id; otherwise OnEnable registers it later from landId.
	/// </summary>
	public void ResetLandObserver(int oldLandId, int newLandId)
	{
		Singleton<LandStore>.Instance.lands.RemoveObservationOnKey(oldLandId, this.OnLandUpdate);
		
		if(this.gameObject.activeInHierarchy && newLandId > 0){
			Singleton<LandStore>.Instance.lands.ObserveKey (newLandId, this.OnLandUpdate);
		}
	}

	/// <summary>
	/// Example: Setup(5, p) while landId is 3 unhooks key 3, hooks key 5 if active, sets landId to
	/// 5, and calls OnLandUpdate(land of 3, null). That call reads land 5 from the store and
	/// rebuilds. With an unchanged id, only the transform is updated.
	/// </summary>
	public void Setup(int landId, Transform contextPoint)
	{
		// Moving the panel to the scene root keeps the position, rotation and scale below in world
		// terms.
		if (transform.parent != null){
			transform.SetParent(null);	
		}

		// A null canvas marks the first Setup, so the camera observer is registered only once.
		if (this.canvas == null){
			canvas = gameObject.GetComponent<Canvas> ();
			SingletonBehaviour<NavigationController>.Instance.ObserveCamera (this.CameraUpdate);
		}

		if(contextPoint != null){
			this.transform.position = contextPoint.position;
			this.transform.rotation = contextPoint.rotation;
			this.transform.localScale = this.baseScale;
		}

		if(this.landId != landId){
			ResetLandObserver(this.landId, landId);
			this.landId = landId;
			// Passing null as the new land makes OnLandUpdate look the new id up itself. If the
			// panel was inactive, the SetActive(true) inside UpdateMenu triggers OnEnable, which
			// observes the new landId.
			this.OnLandUpdate(this.land, null);
		}
	}

	private void CameraUpdate()
	{
		if (SingletonBehaviour<NavigationController>.Instance.inCityView)
		{
			canvas.worldCamera = SingletonBehaviour<NavigationController>.Instance.cityCameraController.cityCamera;
		}
		else{
			canvas.worldCamera = null;
		}
	}

	/// <summary>
	/// Pooled buttons are parented without keeping their world transform and moved last, so buttons
	/// appear in the order this class requests them.
	/// </summary>
	private CityContextControlButton GetNewButton()
	{
		GameObject buttonGO = buttonPool.GetObject ();
		buttonGO.transform.SetParent(buttonParent, false);
		buttonGO.transform.SetAsLastSibling();
		
		return buttonGO.GetComponent<CityContextControlButton>();
	}

	/// <summary>
	/// Rebuilds the whole panel from landId and land. Each branch only switches on what it needs,
	/// because Clean has already hidden and reset everything.
	/// </summary>
	private void UpdateMenu()
	{
		bool enableCanvas = this.landId > 0;

		Clean ();

		gameObject.SetActive (enableCanvas);
		pveContainer.SetActive(false);

		if (enableCanvas) {
			CityContextControlButton button;

			// No Land record exists. Land with an active tech-tree detail offers exploration; any
			// other land is shown as locked.
			if(this.land == null)
			{
				LandDetail landDetail = Singleton<TechTreeStore>.Instance.techTree.landDetails.GetValueOrNull (landId);

				if(landDetail != null && landDetail.active)
				{
					nameView.text = "CLEAR CORPSES";
					
					levelView.text = "Plug your nose!";

					long gold, food, wood, stone, silver, time;
					// canAfford only picks the look: a green glow when affordable, otherwise a
					// grey circle with the icon and resource objects shown.
					bool canAfford = LandService.GetExploreCosts(this.landId, out gold, out food, out wood, out stone, out silver, out time);

					exploreStartButton.gameObject.SetActive(true);
					exploreStartButton.Setup(gold, food, wood, stone, silver);
					exploreStartButtonStyle.SetStyle(canAfford ? ButtonStyleEnum.BUTTON_STYLE_GLOW_GREEN : ButtonStyleEnum.BUTTON_STYLE_CIRCLE_GREY);
					exploreStartButtonIcon.SetActive(!canAfford);
					exploreStartButtonResource.SetActive(!canAfford);
					
					exploreSpacer.SetActive(true);

		            KrakenScreenController.Instance.toastOverlay.DismissCategory (ToastType.ExploreComplete);
				}
				else{
					nameView.text = "LOCKED LAND";
					levelView.text = "Unexplorable";
					exploreSpacer.SetActive(false);

					exploreStartButton.gameObject.SetActive(false);
				}
			}
			else{
				// Construction with level 0 is a rebuild and takes its stats from the existing
				// userBuilding level, labelled "FIX IT!". If the land also has a userBuilding, the
				// block after this chain overwrites both labels with the built level.
				if(land.construction != null){
					Building building = Singleton<TechTreeStore>.Instance.techTree.buildings [land.construction.levelRegenUnitId];

					BuildingStats stats = building.stats[(land.construction.level > 0 ? land.construction.level : land.userBuilding.level)];
					
					levelView.text = land.construction.level > 0 ? string.Format ("LEVEL {0}", (land.construction.level > 0 ? land.construction.level : land.userBuilding.level)) : "FIX IT!";
					nameView.text = stats.name.ToUpper ();

					// Info Button
					button = GetNewButton ();
					button.Setup ("Info", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.citySelectionButton.info, delegate {
						LandService.BuildingDetailLink (landId);
					});

					//Construction Speedup 
					var tracker = (ConstructionTimerTracker) SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.CONSTRUCTION, landId);

					// The speedup container replaces the cost container, and upgradeAction is left
					// null, so tapping the prompt does nothing while construction runs.
					this.upgradePrompt.SetActive(true);
					this.upgradeCostContainer.SetActive(false);
					this.upgradeSpeedupContainer.SetActive(true);

					// The delegates are, in order, a speedup link through InventoryService and two
					// LandService.ConstructionSpeedup calls that differ only in the sound played.
					this.upgradeSpeedupButton.Setup(
						tracker, null, null,
						delegate { AudioController.Instance.PlayInterfaceCityContextUpgradeButtonSpeedup(); InventoryService.ConstructionSpeedupLink(tracker); },
						delegate { AudioController.Instance.PlayInterfaceCityContextUpgradeButtonSpeedupFree(); LandService.ConstructionSpeedup(this.gameObject, tracker); },
						delegate { AudioController.Instance.PlayInterfaceCityContextUpgradeButtonCompleted(); LandService.ConstructionSpeedup(this.gameObject, tracker); },
						null,
						true
					);
					this.upgradeAction = null;
				}
				else if(land.exploration != null){
					this.nameView.text = "CLEARING CORPSES";
		            this.levelView.text = "Plug your nose!";

					//Exploration Speedup 
		            var tracker = (ExplorationTimerTracker) SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.EXPLORATION, landId);

		            this.exploreSpeedupButton.gameObject.SetActive(true);
					// Follows the same pattern as the construction speedup; the last two delegates
					// are identical.
					this.exploreSpeedupButton.Setup(
						tracker, null, null,
						delegate { AudioController.Instance.PlayInterfaceCityContextExploreButtonSpeedup(); InventoryService.ExplorationSpeedupLink(tracker); },
						delegate { AudioController.Instance.PlayInterfaceCityContextExploreButtonSpeedupFree(); LandService.ExplorationSpeedup(this.gameObject, tracker); },
						delegate { AudioController.Instance.PlayInterfaceCityContextExploreButtonSpeedupFree(); LandService.ExplorationSpeedup(this.gameObject, tracker); },
						null,
						true
					);

					this.exploreSpacer.SetActive(true);
				}
				else if (land.userBuilding != null) {
					Building building = Singleton<TechTreeStore>.Instance.techTree.buildings [land.userBuilding.levelRegenUnitId];

					BuildingStats stats = building.stats[land.userBuilding.level];

					// This local callback drives the Upgrade or Rebuild button, while the field
					// assigned below drives the upgrade prompt.
					JALMELIO.Observation.ObserverCallback upgradeAction = null;

					// Checks the next level. An upgrade is offered only when it is available,
					// affordable, not at max level, and no land is currently under construction
					// (GetConstructionLandID is 0 or below).
					BuildingConstructability constructability = building.GetConstructability(this.landId, land.userBuilding.level + 1, true);

					if (constructability.available && constructability.canAfford && !constructability.atMaxLevel && Singleton<LandStore>.Instance.GetConstructionLandID() <= 0) {
						upgradeAction = delegate {
							LandService.BuildingUpgradeLink (this.landId);
						};
						this.upgradePrompt.SetActive(true);
						this.upgradePromptText.text = land.userBuilding.level > 0 ? "UPGRADE AVAILABLE" : "REBUILD AVAILABLE";
						this.upgradeCostContainer.SetActive(true);
						this.upgradeSpeedupContainer.SetActive(false);

						// Costs are cast to int, and the fifth resource is always shown as 0.
						this.upgradeCostDisplay.Setup((int)constructability.costRes1, (int)constructability.costRes2, (int)constructability.costRes3, (int)constructability.costRes4, 0);
						
						this.upgradeAction = delegate {
							LandService.BuildingUpgradeLink(this.landId);
						};
					}
					else{
						// Without an upgrade, the button opens the building details and the prompt
						// stays hidden with upgradeAction still null from Clean.
						upgradeAction = delegate {
							LandService.BuildingDetailLink (landId);
						};
					}

					button = GetNewButton ();

					if (land.userBuilding.level > 0) {
						button.Setup ("Upgrade", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.citySelectionButton.upgrade, upgradeAction);
					} else {
						button.Setup ("Rebuild", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.build, upgradeAction);
					}
				}
				else if (land.landPve != null && land.landCombat == null) {
					button = GetNewButton ();
					button.Setup ("Attack", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.citySelectionButton.attack, delegate {
						LandService.LandPveAttackLink (land);
					});

					button.buttonStyleController.SetStyle (ButtonStyleEnum.BUTTON_STYLE_SQUARE_RED);
				}
				
				else {
					// Nothing to show: the canvas and collider are turned off but the GameObject
					// stays active, and the early return skips the collider refresh.
					canvas.enabled = false;
					buttonCollider.Interactable = false;

					return;
				}

				// Runs after every branch except the hidden one, so built-land labels and activity
				// buttons are added on top of whatever the branch set. Activity buttons appear
				// only at level 1 or higher.
				if(land.userBuilding != null){
					Building building = Singleton<TechTreeStore>.Instance.techTree.buildings [land.userBuilding.levelRegenUnitId];

					BuildingStats stats = building.stats[land.userBuilding.level];

					levelView.text = land.userBuilding.level > 0 ? string.Format ("LEVEL {0}", land.userBuilding.level) : "FIX IT!";
					nameView.text = stats.name.ToUpper ();

					if(land.userBuilding.level > 0){
						switch (building.type) {
						case Building.Type.QUEST:
							button = GetNewButton ();
							button.Setup ("Adventure", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.quest, QuestService.TimerQuestLink);
							break;

						case Building.Type.ITEM:
							button = GetNewButton ();
							button.Setup ("Dragons", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.dragon, HeroService.HeroDialogLink);
							break;

						case Building.Type.RESEARCHER:
							button = GetNewButton ();
							button.Setup ("Research", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.research, ResearchService.ResearchLink);
							break;

						case Building.Type.FARM:
							button = GetNewButton ();

							// Scans ResourceType values in enum order and takes the first with a
							// positive res{n}_per_tap_addition attribute, falling back to GOLD.
							// Example: if only res2_per_tap_addition is positive, the type whose
							// enum value is 2 is picked.
							ResourceType res = ResourceType.GOLD;
							foreach(ResourceType t in System.Enum.GetValues(typeof(ResourceType)))
							{
								float value = 0;
								if(stats != null && stats.attributes.TryGetValue(string.Format("res{0}_per_tap_addition", (int)t), out value) && value > 0)
								{
									res = t;
									break;
								}
							}

							switch(res)
							{
								case ResourceType.GOLD:
									button.Setup ("Get Gold", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.collectGold, delegate { StartCoroutine(OpenResourceButton()); });
									break;

								case ResourceType.FOOD:
									button.Setup ("Get Food", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.collectFood, delegate { StartCoroutine(OpenResourceButton()); });
									break;
								
								case ResourceType.STONE:
									button.Setup ("Get Stone", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.collectGold, delegate { StartCoroutine(OpenResourceButton()); });
									break;

								default:
									Logging.LogError ("Building Attempting to generate non-gold non-food resource!");
									break;
							}
							break;

						case Building.Type.TROOP_FACTORY:
							button = GetNewButton ();
							button.Setup ("Train", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.train, TroopService.TrainingLink);							
							break;

						case Building.Type.HOSPITAL:
							button = GetNewButton ();
							button.Setup ("Heal", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.heal, TroopService.HealingLink);							
							break;

						case Building.Type.CLAN_CHEST_ARMORY:
							button = GetNewButton ();
							button.Setup ("Chests", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.chest, ClanRewardService.ClanChestLink);
							break;

						case Building.Type.CLAN_ALLY:
							button = GetNewButton ();
							button.Setup ("Allies", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.ally, AllyService.AllyLink);
							break;
							
						case Building.Type.DEFENCE:
							button = GetNewButton ();
							button.Setup ("Defence", SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.defend, CityManager.DefenceLink);
							break;
						}
					}
				}
				else if (land.landPve != null) {
					// The encounter index is shown one-based and only when there is more than one.
					// Example: landPveIndex 0 with landPveMaxIndex 2 shows "1 of 3".
					nameView.text = land.landPve.LandPve.name.ToUpper ();
					levelView.text = string.Empty;
					power.text = KrakenUtility.FormatDecimal (land.landPve.LandPve.attack, true, true);

					if (land.landPve.LandPve.landPveMaxIndex > 0) {
						pveIndex.text = string.Format ("{0} of {1}", land.landPve.landPveIndex + 1, land.landPve.LandPve.landPveMaxIndex + 1);
						pveIndex.gameObject.SetActive (true);
					} else {
						pveIndex.gameObject.SetActive (false);
					}

					pveContainer.SetActive (true);
				}
			}
			
			// Runs only here, where the object has just been activated, because coroutines can't
			// start on an inactive GameObject. The refresh waits until the end of the frame so it
			// sees this frame's button changes.
			StartCoroutine(ColliderRefresh ());
		} else {
			canvas.enabled = false;
			buttonCollider.Interactable = false;
		}
	}

	/// <summary>
	/// At the end of the frame, opens the resource creation menu for this land and then closes the
	/// city menu by passing -1.
	/// </summary>
	public IEnumerator OpenResourceButton(){
		yield return new WaitForEndOfFrame ();
		
		KrakenScreenController.Instance.UpdateCreationMenu (this.landId);
		KrakenScreenController.Instance.UpdateCityMenu (-1, null);
	}

	/// <summary>
	/// Re-enables the canvas and collider, since earlier calls may have disabled them. It clears
	/// both timer drivers with null arguments, hides the prompts and exploration controls, returns
	/// all pooled buttons, and drops upgradeAction.
	/// </summary>
	protected void Clean() {
		canvas.enabled = true;
		buttonCollider.Interactable = true;

		exploreSpeedupButton.Setup (null, null, null, null, null, null, null, false);
		upgradeSpeedupButton.Setup (null, null, null, null, null, null, null, false);

		this.upgradePrompt.SetActive(false);
		this.upgradeCostContainer.SetActive(false);
		this.upgradeSpeedupContainer.SetActive(false);

		this.exploreStartButton.gameObject.SetActive(false);
        this.exploreSpeedupButton.gameObject.SetActive (false);
        this.exploreSpacer.SetActive (false);

		this.buttonPool.Reset();
        
		this.upgradeAction = null;
	}

	/// <summary>
	/// With a null newLand, the land is read back from the store; TryGetValue writes this.land, and
	/// a missing key yields null. The menu rebuilds only when the reference changed or no land
	/// exists, so a notification carrying the same object already cached does nothing.
	/// </summary>
	private void OnLandUpdate(Land oldLand, Land newLand){
		if(newLand == null){
			this.land = Singleton<LandStore>.Instance.lands.TryGetValue(this.landId, out this.land) ? this.land : null;
		}
		else{
			this.land = newLand;
		}

		if(oldLand != this.land || this.land == null){
			this.UpdateMenu();
		}
	}

	/// <summary>
	/// Rebuilds on every requirement change without comparing any values.
	/// </summary>
	private void OnRequirementUpdate(){
		this.UpdateMenu ();
	}

	private IEnumerator ColliderRefresh(){
		yield return new WaitForEndOfFrame();
		this.buttonCollider.RefreshCollider();
	}

	/// <summary>
	/// Affordability is recomputed here only to choose the sound; ExplorationStart is called either
	/// way.
	/// </summary>
	public void OnExplorePressed(){
		long gold, food, wood, stone, silver, time;
		bool canAfford = LandService.GetExploreCosts(this.landId, out gold, out food, out wood, out stone, out silver, out time);


		if(canAfford){
			AudioController.Instance.PlayInterfaceCityContextExploreButtonFree();
		}
		else{
			AudioController.Instance.PlayInterfaceCityContextExploreButton();
		}


		LandService.ExplorationStart(this.gameObject, this.landId);
	}

	public void OnUpgradePromptPressed(){
		if(this.upgradeAction != null){
			AudioController.Instance.PlayInterfaceCityContextGenericButton();

			this.upgradeAction();
		}
	}
}
