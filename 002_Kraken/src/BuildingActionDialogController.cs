/*
 * Drives a city dialog for one land plot that shows the building there, or a building type passed
 * in to build fresh, in one of three states: under construction, owned, or not owned. Setup stores
 * the land id and an optional override building id. OnShow subscribes to land and requirement
 * changes and runs OnLandUpdate once with the current land. OnLandUpdate resolves the building,
 * its stats and the state, then PopulateView rebuilds the view, loading the 3D model
 * asynchronously and calling SetupUpgrade for the owned and not-owned states. The affordability
 * and prerequisite flags computed there decide what OnUpgradeConfirmed does and how the button
 * label is coloured.
 */
using System;
using System.Collections.Generic;
using JALMELIO.Extension;
using JALMELIO.Observation;
using JALMELIO.Utility;
using Kraken.Utility;
using Random = System.Random;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using TMPro;

#pragma warning disable 0414

/// <summary>
/// One instance is reused across shows, so OnHide and Setup both reset the level and id sentinels;
/// otherwise the next land could keep stale stats.
/// </summary>
public class BuildingActionDialogController : KrakenDialogController
{
	[Header("Header Components")]
	public TextMeshProUGUI header;              // The large strip at the top
	public TextMeshProUGUI subheader;           // space for some some variable data
	public TextMeshProUGUI description;         // describes the building

	[Header("3D Building")]
	public RectTransform clipRectTransform;
	public Transform buildingPerspectiveTarget;
	public Transform buildingLocation;

	[Header("Details Components")]
	public GameObject detailsList;
	public ScrollRect detailsScrollRect;
	public Scrollbar detailsScrollBar;

	public TextMeshProUGUI upgradeHeader;               // The text that says "Upgrade To Level ?"
	/// <summary>
	/// expectedHeight, heightOffset and scaleRatio are used only in OnBuildingPrefabLoaded to scale
	/// tall or short models toward a common size and to shift them vertically.
	/// </summary>
	public float expectedHeight = .75f;
	public float heightOffset = .2f;
	public float scaleRatio = 0.75f;
	public AttributeDisplay attributeDisplay;           // The list of Buffs, the stuff that shows changes in buffs
	public GameObject prerequisiteHeader;
	public PrerequisiteDisplayRoot prerequisiteDisplay;
	public ResourceCostDisplay resourceCostDisplay;     // The stuff that tells the cost (both time and token) of the upgrade

	[Header("Footer Buttons")]
	public GameObject upgradeContainer;                 // This is the container for upgrade.
	public GameObject timeCostContainer;
	public TextMeshProUGUI upgradeTimeText;             // The text that shows the time to upgrade
	public ButtonStyleController upgradeButton;         // This is the button to confirm the upgrade
	public TextMeshProUGUI upgradeLabel;

	[Header("Footer Timers")]
	public GameObject timerContainer;                   // This is the container for the timer.
	public ImageTimerDriver timerImage;                 // This is the timer driver for the particular land button
	public ProgressBarTimerDriver timerProgress;
	public ButtonStyleTimerDriver timerButton;

	/// <summary>
	/// Key for the land observation, so OnHide must remove the observation before Setup changes it
	/// for another plot.
	/// </summary>
	private int													landId;
	private BuildingState										currentState;
	private int 												buildingId; // identifies building type
	/// <summary>
	/// When set, the dialog previews this building type as NOTOWNED, skips the level prerequisite
	/// and starts new construction on confirm.
	/// </summary>
	private int?                                                overrideBuildingId;
	/// <summary>
	/// Setup and OnHide reset buildingId to -1, buildingLevel to -1 and constructionLevel to -2;
	/// buildingId -1 makes the next OnLandUpdate always look the building up again.
	/// </summary>
	private int 												buildingLevel; // identifies level of building
	private int 												constructionLevel; // identifies level of building
	private Building 											building;
	private BuildingStats 										buildingStats;
	private BuildingStats										constructionStats;
	private BuildingController 									buildingController;
	/// <summary>
	/// canAfford and failedResourceType come from GetConstructability in PopulateView, and
	/// prereqsMet from SetupUpgrade; OnUpgradeConfirmed and setUpgradeButtonText read them.
	/// </summary>
	private bool 												canAfford;
	private ResourceType 										failedResourceType;
	private bool 												prereqsMet;
	private PrerequisiteSet 									constructionPrerequisites = null;

	public Color requirementNotMeetOutLineColor;

	public Color requirementMetTextColor;
	public Color requirementNotMetTextColor;
	public GameObject requirementsHeaderTextContainer;
	public TextMeshProUGUI requirementsHeaderText;

	/// <summary>
	/// Builds the tap action for one prerequisite row: it finds the building that the requirement
	/// refers to, tries the by-level map before the by-count map, and asks LandService for a land
	/// holding it. Returns null, so the row gets no link, when the id or type is unknown or no land
	/// id above 0 is found.
	/// </summary>
	private PrerequisiteDisplayRoot.PrerequisiteHotlink RequirementHotlinkDelegate(int id)
	{
		var requirementTechTree = Singleton<TechTreeStore>.Instance.techTree.requirements;
		var buildingsByLevelRequirementId = Singleton<TechTreeStore>.Instance.BuildingsByLevelRequirementId;
		var buildingsByCountRequirementId = Singleton<TechTreeStore>.Instance.BuildingsByCountRequirementId;

		// This local shadows the landId field; it holds the target plot of the required building,
		// not the plot this dialog shows.
		var landId = -1;
		Requirement requirement;
		if (requirementTechTree.TryGetValue(id, out requirement))
		{
			Building theBuilding;
			switch(requirement.type)
			{
				case RequirementType.BUILDING:
					if(buildingsByLevelRequirementId.TryGetValue(requirement.id, out theBuilding))
						landId = LandService.GetTargetLandId(theBuilding);
					else if(buildingsByCountRequirementId.TryGetValue(requirement.id, out theBuilding))
						landId = LandService.GetTargetLandId(theBuilding, false);
					break;
				default:
					Debug.LogError(string.Format("Requirement lookup not supported for requirement tyoe {0}", requirement.type));
					break;
			}
		}
		else
		{
			Debug.LogError(string.Format("Requirement not found with ID {0}", id));
		}

		// Both -1 (nothing found) and 0 fail this test, so neither produces a link.
		if (landId > 0)
		{
			return new PrerequisiteDisplayRoot.PrerequisiteHotlink(() =>
			{
				// Dialogs are hidden before the city view moves to the other plot.
				KrakenScreenController.Instance.HideDialogs();
				CityLayoutController.Instance.OnLandClicked(landId, true);
			});
		}

		return null;
	}

	//Detail Container Tasks
	public void SetupUpgrade(Building building, int level, BuildingStats currentStats, BuildingStats nextStats)
	{
		attributeDisplay.Clean();
		prerequisiteDisplay.Clean();

		// get attribute list that has either current or next value keys (for upgrade purposes)
		var fullAttributeList = new HashSet<string>();

		if (currentStats != null && currentStats.attributes != null)
			fullAttributeList.UnionWith(currentStats.attributes.Keys);

		if (nextStats != null && nextStats .attributes != null)
			fullAttributeList.UnionWith(nextStats.attributes.Keys);

		var attributesCurrent = Singleton<LandStore>.Instance.GetAttributesFromBuildingStats(currentStats, fullAttributeList);
		var attributesNext = Singleton<LandStore>.Instance.GetAttributesFromBuildingStats(nextStats, fullAttributeList);

		// Upgrade Header
		if (nextStats != null)
		{
			attributeDisplay.SetStyle(AttributeDisplay.DisplayStyle.UPGRADE);
			attributeDisplay.DisplayAttributes(attributesCurrent, attributesNext, new List<string>(fullAttributeList));

			// level 0 is the not-owned case: the header reads "Rebuild" when the building has
			// stats under key 0, otherwise "Build".
			if (level > 0)
			{
				upgradeHeader.text = String.Format("Upgrade To Level {0}?", level + 1);
			}
			else
			{
				var hasConstructed = building.stats.ContainsKey(0);
				var format = hasConstructed ? "Rebuild {0}?" : "Build {0}?";
				upgradeHeader.text = String.Format(format, nextStats.name);
			}

			// The base build time goes through the construction-timer attribute query and is
			// floored to whole seconds before formatting.
			var upgradeSeconds = Singleton<AttributeStore>.Instance.Query(AttributeType.CONSTRUCTION_TIMER,
				nextStats.buildTime,
				AttributeContext.NONE,
				AttributeTarget.GENERAL,
				AttributeModifier.ALL);

			prerequisiteHeader.gameObject.SetActive(true);

			upgradeSeconds = Mathf.Floor(upgradeSeconds);
			upgradeTimeText.text = KrakenUtility.FormatAbbreviatedTimeSpan(TimeSpan.FromSeconds(upgradeSeconds));

			if(prerequisiteDisplay != null)
			{
				// Reset on each call so prerequisites from an earlier populate do not accumulate
				// through Merge.
				constructionPrerequisites = null;
				if(!overrideBuildingId.HasValue)
				{
					Requirement buildingLevelRequirement;
					if(Singleton<TechTreeStore>.Instance.techTree.requirements.TryGetValue(nextStats.levelRequirementId, out buildingLevelRequirement))
					{
						RequirementLevel requirementLevel;
						// The level requirement is looked up at level + 1, the level being built
						// toward; an owned level 3 reads the prerequisites of level 4.
						if(buildingLevelRequirement.levels.TryGetValue(level + 1, out requirementLevel))
						{
							if(requirementLevel.prerequisites != null)
								constructionPrerequisites = PrerequisiteSet.Merge(constructionPrerequisites, requirementLevel.prerequisites);
						}
					}
				}

				// For a new building the count requirement is used instead, at the user's current
				// count level + 1; with no user record the level is 0, so level 1's prerequisites
				// apply.
				if(level == 0)
				{
					Requirement buildingCountRequirement;
					if(Singleton<TechTreeStore>.Instance.techTree.requirements.TryGetValue(nextStats.countRequirementId, out buildingCountRequirement))
					{
						var currentLevel = 0;
						UserRequirement userRequirement;
						if(Singleton<RequirementStore>.Instance.userRequirements.TryGetValue(buildingCountRequirement.id, out userRequirement) && userRequirement != null)
							currentLevel = userRequirement.level;

						RequirementLevel requirementLevel;
						if(buildingCountRequirement.levels.TryGetValue(currentLevel + 1, out requirementLevel))
						{
							if(requirementLevel.prerequisites != null)
								constructionPrerequisites = PrerequisiteSet.Merge(constructionPrerequisites, requirementLevel.prerequisites);
						}
					}
				}
			
				resourceCostDisplay.DisplayAttributes(
					nextStats.costRes1,
					nextStats.costRes2,
					nextStats.costRes3,
					nextStats.costRes4);
				
				// Requirements Display
				prerequisiteDisplay.Populate(constructionPrerequisites, null, RequirementHotlinkDelegate);

				// Set the colors of the Prerequisite display
				prereqsMet = constructionPrerequisites == null || constructionPrerequisites.AreMet();
				requirementsHeaderText.color = ((prereqsMet && canAfford) ? requirementMetTextColor : requirementNotMetTextColor);
			}
		}
		else // Building stats values are equal to max level stats
		{
			// At max level no prerequisites, cost or time are computed, and prereqsMet keeps its
			// previous value.
			upgradeHeader.text = "At Max Level";
			attributeDisplay.SetStyle(AttributeDisplay.DisplayStyle.MAXED);

			attributeDisplay.DisplayAttributes(attributesCurrent, attributesNext, new List<string>(fullAttributeList));

			prerequisiteHeader.gameObject.SetActive(false);

			header.text = currentStats.name;
		}
	}

	/*
	 * These overrides were added in order to enable separation of the building's (currently owned) stats from that of the
	 * view to upgrade the building. This will allow us to upgrade without changing the rendered image of the building
	 * to the view of the upgraded building .
	 */

	public override void Setup(params object[] args)
	{
		if (args.Length < 1 || args.Length > 3)
		{
			Logging.LogError("{0}: 1-2 parameter(s) expected [(int) landId, (bool) showUpgradeTray, (int) overrideBuildingId], got {1}",
				Logging.GetLogPrefix(this),
				args.Length);
			return;
		}

		landId = Convert.ToInt32(args[0]);
		if(args.Length == 3)
			overrideBuildingId = Convert.ToInt32(args[2]);
		else
			overrideBuildingId = null;

		// Sentinels that make the first OnLandUpdate treat the building as changed.
		buildingId = -1;
		buildingLevel = -1;
		constructionLevel = -2;

		prereqsMet = true;
		canAfford = true;
	}

	/// <summary>
	/// The vertical scroll position 0 is the bottom of a ScrollRect. OnLandUpdate is called
	/// directly with the current land so the view fills on show, not only after a change.
	/// </summary>
	public override void OnShow()
	{
		Singleton<RequirementStore>.Instance.userRequirements.Observe(OnRequirementsUpdate);
		Singleton<LandStore>.Instance.lands.ObserveKey(landId, OnLandUpdate);
		detailsScrollRect.verticalNormalizedPosition = 0.0f;
		OnLandUpdate(null, Singleton<LandStore>.Instance.lands.GetValueOrDefault(landId));
		base.OnShow();
	}

	/// <summary>
	/// Removes the same delegates registered in OnShow, detaches the timer drivers, destroys the
	/// model and resets the sentinels for the next Setup.
	/// </summary>
	public override void OnHide()
	{
		Singleton<RequirementStore>.Instance.userRequirements.RemoveObservation(OnRequirementsUpdate);
		Singleton<LandStore>.Instance.lands.RemoveObservationOnKey(landId, OnLandUpdate);
		timerButton.Setup(null);
		timerImage.Setup(null);
		timerProgress.Setup(null);
		Clean();

		buildingId = -1;
		buildingLevel = -1;
		constructionLevel = -2;
		canAfford = true;
		prereqsMet = true;
		
		base.OnHide();
	}

	public override void OnPop()
	{
		Clean();
		base.OnPop();
	}

	/// <summary>
	/// Destroys the instantiated model and restores the time/cost container and the actionable
	/// button that the max-level branch of PopulateView turns off. It also releases the assets
	/// queried for this dialog; PopulateView calls it before every rebuild.
	/// </summary>
	public void Clean()
	{
		if (buildingController != null)
		{
			Destroy(buildingController.gameObject);
			buildingController = null;
		}

		timeCostContainer.SetActive(true);
		upgradeButton.Actionable = true;
		attributeDisplay.Clean();
		prerequisiteDisplay.Clean();
		resourceCostDisplay.Clean();
		assetStore.ClearQueriedAssets(this);
	}

	/// <summary>
	/// Requirement changes rebuild the view from the stored building and state without re-reading
	/// the land.
	/// </summary>
	protected void OnRequirementsUpdate()
	{
		PopulateView();
	}

	/// <summary>
	/// Hides the dialog when the land is missing, or has no building or construction and no
	/// override. The building id is chosen in this order: override, then owned building, then
	/// construction. The building is looked up again only when that id changes.
	/// </summary>
	protected void OnLandUpdate(Land oldLand, Land newLand)
	{
		if ((newLand != null && (overrideBuildingId != null || newLand.userBuilding != null || newLand.construction != null)) == false)
		{
			Logging.LogWarning("{0}: No building on Land: LandId:{1}",
				Logging.GetLogPrefix((object)this),
				landId);

			KrakenScreenController.Instance.HideDialog<BuildingActionDialogController>();
			return;
		}

		// setup building part of the screen, bigger picture
		int contextBuildingId = overrideBuildingId != null ? overrideBuildingId.Value : 
			(newLand.userBuilding != null ? newLand.userBuilding.levelRegenUnitId : newLand.construction.levelRegenUnitId);


		// only replace building if we have a change of building
		if (contextBuildingId != buildingId)
		{
			buildingId = contextBuildingId;
			if (!Singleton<TechTreeStore>.Instance.techTree.buildings.TryGetValue(buildingId, out building))
			{
				Logging.LogError("{0}: Unknown building id: LandId{1} LevelRegenUnitId:{2}",
					Logging.GetLogPrefix((object)this),
					landId,
					buildingId);

				KrakenScreenController.Instance.HideDialog<BuildingActionDialogController>();
				return;
			}
		}

		// Find building mode.  underconstruction, owned or notowned
		if(newLand.construction != null)
		{
			currentState = BuildingState.UNDERCONSTRUCTION;

			if(!building.stats.TryGetValue(newLand.construction.level, out constructionStats))
				Logging.LogError("Failed to grab constructionStats in underconstruction case for: LandId:{1}, buildingId:{2}, constructionLevel:{3}", Logging.GetLogPrefix((object)this), landId, buildingId, constructionLevel);

			buildingLevel = constructionLevel - 1;
			constructionLevel = newLand.construction.level;

			// Level 1 construction has no previous level, so buildingStats is only fetched for
			// higher levels.
			if (constructionLevel > 1 && !building.stats.TryGetValue(constructionLevel - 1, out buildingStats))
				Logging.LogError("Failed to grab buildingStats in underconstruction case for: LandId:{1}, buildingId:{2}, buildingStatsLevelKey:{3}", Logging.GetLogPrefix((object)this), landId, buildingId, constructionLevel - 1);
		}
		else
		{
			if(overrideBuildingId != null || newLand.userBuilding.level == 0)
			{
				currentState = BuildingState.NOTOWNED;

				if (!building.stats.TryGetValue(1, out buildingStats))
					Logging.LogError("Failed to grab buildingStats in notowned case for: LandId:{1}, buildingId:{2}, buildingLevel:{3}", Logging.GetLogPrefix((object)this), landId, buildingId, 1);

				buildingLevel = 0;
			}
			else
			{
				buildingLevel = newLand.userBuilding.level;

				// With 5 stats entries a stored level of 6 hides the dialog.
				if (buildingLevel > building.stats.Count)
				{
					Logging.LogError("{0}: Building above max level: LandId{1} LevelRegenUnitId:{2} StatsId:{3}",
						Logging.GetLogPrefix((object)this),
						landId,
						buildingId,
						buildingLevel);

					KrakenScreenController.Instance.HideDialog<BuildingActionDialogController>();
					return;
				}

				currentState = BuildingState.OWNED;
				if (!building.stats.TryGetValue(newLand.userBuilding.level, out buildingStats))
					Logging.LogError("Failed to grab buildingStats in owned case for: LandId:{1}, buildingId:{2}, buildingLevel:{3}", Logging.GetLogPrefix((object)this), landId, buildingId, newLand.userBuilding.level);
				// A missing next level leaves constructionStats null, which SetupUpgrade treats as
				// max level.
				if (!building.stats.TryGetValue(newLand.userBuilding.level + 1, out constructionStats))
				{
					constructionStats = null;
					Logging.Log("Failed to grab constructionStats in owned case for: LandId:{1}, buildingId:{2}, constructionLevel:{3} building likely max level.", Logging.GetLogPrefix((object)this), landId, buildingId, (newLand.userBuilding.level + 1));
				}
			}
			
			
		}

		PopulateView();
	}

	/// <summary>
	/// Callback from the async prefab request; a null prefab leaves the current model. Any earlier
	/// model is destroyed so only one stays under buildingLocation.
	/// </summary>
	public void OnBuildingPrefabLoaded(GameObject loadedBuilding)
	{
		if (loadedBuilding != null)
		{
			// destroy the old building to make way for the new
			if (buildingController != null)
			{
				Destroy(buildingController.gameObject);
				buildingController = null;
			}

			buildingController = Instantiate(loadedBuilding).GetComponent<BuildingController>();
			var buildingExpectedBounds = buildingController.SetupForUI(buildingPerspectiveTarget.position, Color.white);

			Transform parentTransform = buildingController.transform;
			// Parented with worldPositionStays false and reset, so the model sits at
			// buildingLocation's origin before scaling.
			parentTransform.SetParent(buildingLocation, false);
			parentTransform.SetToIndentity();

			if (buildingExpectedBounds.HasValue)
			{
				// With expectedHeight 0.75 the bounds' z size is clamped to 0.525 to 1.125. A size
				// of 1.5 clamps to 1.125, giving scale factor 0.25 + 0.75/1.125 ≈ 0.917 and a
				// downward shift of 0.2 × 0.375 = 0.075.
				var height = Mathf.Clamp(buildingExpectedBounds.Value.size.z, .7f * expectedHeight, 1.5f * expectedHeight);

				parentTransform.localScale = parentTransform.localScale * (1f - scaleRatio + scaleRatio / height);
				parentTransform.position -= Vector3.up * (heightOffset * (height - expectedHeight));
			}
		}
	}

	/// <summary>
	/// Rebuilds every section for currentState, which OnLandUpdate must have set along with
	/// building and the stats fields. The header is written before Clean, and the model request
	/// follows it, so a new model replaces the destroyed one.
	/// </summary>
	protected void PopulateView()
	{
		// setup middle header with building name and description text
		header.text = buildingStats != null ? buildingStats.name : building.name;

		attributeDisplay.displayDifference = true;

		// Setup title of Attributes Scroll box
		requirementsHeaderTextContainer.SetActive(currentState == BuildingState.OWNED || currentState == BuildingState.NOTOWNED);

		Clean();

		// Under construction, the upgrade footer is hidden and the construction timer tracker for
		// this land drives the progress bar, image and button.
		if (currentState == BuildingState.UNDERCONSTRUCTION)
		{
			var constructability = building.GetConstructability(landId, constructionLevel);
			if (constructionLevel == 1)
				header.text = string.Format("NEW {0}", constructionStats.name);

			// team and level are not specified, which means for display, the default is the first team
			assetStore.GetCityBuildingPrefabAsync(this, buildingId, constructionLevel, OnBuildingPrefabLoaded);

			subheader.text = string.Format("{0}/{1} Built",
				constructability.currentBuiltCount,
				constructability.maxBuiltCount);

			upgradeHeader.text = string.Format(constructionLevel > 1 ? "Upgrading to level {0}!" : "Building level {0}!", constructionLevel);
			description.text = constructionStats.upgradeText != null ? constructionStats.upgradeText : "Building is currently under construction.";

			attributeDisplay.SetStyle(AttributeDisplay.DisplayStyle.UPGRADE);

			var constructionTimerTrack = (ConstructionTimerTracker)SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.CONSTRUCTION, landId);

			upgradeContainer.SetActive(false);
			timerContainer.SetActive(true);
			timerProgress.Setup(constructionTimerTrack);
			timerImage.Setup(constructionTimerTrack);

			Land land = null;
			if (!Singleton<LandStore>.Instance.lands.TryGetValue(landId, out land))
				Logging.LogError("unable to map landId to Land!");

			// One button callback opens the inventory speed-up link; the other two call
			// ConstructionSpeedup and hide this dialog when it completes.
			timerButton.Setup(constructionTimerTrack, null, null,
				() =>
				{
					InventoryService.ConstructionSpeedupLink(constructionTimerTrack);

				},
				() =>
				{
					LandService.ConstructionSpeedup(gameObject, constructionTimerTrack, () =>
					{
						KrakenScreenController.Instance.HideDialog<BuildingActionDialogController>();
					});

				},
				() =>
				{
					LandService.ConstructionSpeedup(gameObject, constructionTimerTrack, () =>
					{
						KrakenScreenController.Instance.HideDialog<BuildingActionDialogController>();
					});
				}, null, true);

			// Previous-level attributes are shown only above level 1, so a new building lists its
			// construction attributes with no comparison.
			attributeDisplay.DisplayAttributes(
				constructionLevel > 1 ? buildingStats.attributes : null,
				constructionStats != null ? constructionStats.attributes : null
				);
		}
		else if (currentState == BuildingState.NOTOWNED)
		{
			// A not-owned building is costed at level 1. SetupUpgrade gets null current stats, so
			// every attribute shows as gained.
			var constructability = building.GetConstructability(landId, 1);
			canAfford = constructability.canAfford;
			failedResourceType = constructability.failedResourceType;

			// team and level are not specified, which means for display, the default is the first team
			assetStore.GetCityBuildingPrefabAsync(this, buildingId, 1, OnBuildingPrefabLoaded);

			subheader.text = string.Format("{0}/{1} Built",
				constructability.currentBuiltCount,
				constructability.maxBuiltCount);

			description.text = buildingStats.descriptionText != null ? buildingStats.descriptionText : building.description;

			//incase priming building
			SetupUpgrade(building, buildingLevel, null, buildingStats);

			upgradeContainer.SetActive(true);
			// "BUILD" is used for an override preview and "REBUILD" for an existing plot whose
			// building is at level 0.
			if (overrideBuildingId != null)
			{
				upgradeLabel.text = "BUILD";
			}
			else
			{
				upgradeLabel.text = "REBUILD";
			}

			timerProgress.Setup(null);
			timerImage.Setup(null);
			timerButton.Setup(null);

			timerContainer.SetActive(false);
		}
		else // CurrentState == BuildingState.OWNED)
		{
			// Cost and max-level checks use the next level, while the model and description use
			// the current one.
			var constructability = building.GetConstructability(landId, buildingLevel + 1);
			canAfford = constructability.canAfford;
			failedResourceType = constructability.failedResourceType;
		
			// team and level are not specified, which means for display, the default is the first team
			assetStore.GetCityBuildingPrefabAsync(this, buildingId, buildingLevel, OnBuildingPrefabLoaded);

			subheader.text = string.Format("{0}/{1} Built",
				constructability.currentBuiltCount,
				constructability.maxBuiltCount);

			description.text = buildingStats.descriptionText != null ? buildingStats.descriptionText : building.description;

			SetupUpgrade(building, buildingLevel, buildingStats, constructionStats);

			// At max level the cost is hidden, and taps on the unactionable button go to
			// OnUpgradeUnactionable.
			if (constructability.atMaxLevel)
			{
				upgradeLabel.color = Color.white;

				// hide time and cost containers when building is at max level
				timeCostContainer.SetActive(false);

				// make upgradeButton unactionable
				upgradeButton.Actionable = false;

				upgradeButton.SetUnactionableAction(OnUpgradeUnactionable);
			}

			upgradeContainer.SetActive(true);
			upgradeLabel.text = "UPGRADE";
			
			timerProgress.Setup(null);
			timerImage.Setup(null);
			timerButton.Setup(null);

			timerContainer.SetActive(false);
		}

		// Runs last because each branch may have changed canAfford, and SetupUpgrade may have
		// changed prereqsMet.
		setUpgradeButtonText();
	}

	private bool RefreshRequirements()
	{

		return true;
	}

	/// <summary>
	/// The alert title depends on whether the building has a level above 0, and its picture uses
	/// the current level's prefab.
	/// </summary>
	public void OnUpgradeUnactionable()
	{
		KrakenScreenController.Instance.ShowAlertModalAsyncWithPrefab(buildingLevel > 0 ? "Cannot Upgrade" : "Cannot Rebuild", "Building is at max level!",
			(caller, OnPrefabUpdate) =>
			{
				AssetStore.Instance.GetCityBuildingPrefabAsync(caller, building.id, buildingLevel, OnPrefabUpdate);
			}, null, null);
	}

	/// <summary>
	/// The destroy button: the teardown dialog of the building on this land.
	/// </summary>
	public void OnDestroyClicked()
	{
		KrakenScreenController.Instance.ShowDialog<DestroyDetailDialogController>(landId);
	}

	/// <summary>
	/// Prerequisites are checked before affordability. An unaffordable build opens the token link
	/// for the resource GetConstructability reported. Otherwise an existing plot is upgraded and
	/// the dialog is hidden on completion, while an override starts new construction of that
	/// building type.
	/// </summary>
	public void OnUpgradeConfirmed()
	{
		if (!prereqsMet)
		{
			KrakenScreenController.Instance.ShowAlertModalAsyncWithPrefab(buildingLevel > 0 ? "Cannot Build" : "Cannot Rebuild", string.Format("Missing Prerequisite:\n   {0}", constructionPrerequisites.failureMessage),
				(caller, OnPrefabUpdate) =>
				{
					// The alert shows the prefab of the level being built toward.
					AssetStore.Instance.GetCityBuildingPrefabAsync(caller, building.id, buildingLevel + 1, OnPrefabUpdate);
				}, null, null);
		}
		else if (!canAfford)
		{
			InventoryService.ResourceTokenLink(failedResourceType);
		}
		else
		{	if(!overrideBuildingId.HasValue)
			{
				LandService.ConstructionUpgrade(gameObject, landId, () =>
				{
					KrakenScreenController.Instance.HideDialog<BuildingActionDialogController>();
				});
			}
			else
			{
				LandService.ConstructionStart(gameObject, landId, overrideBuildingId.Value);
			}
		}
	}
	
	/// <summary>
	/// Colours the label for a blocked action and sets its TextMeshPro underlay colour; otherwise
	/// only the colour is reset to white.
	/// </summary>
	void setUpgradeButtonText()
	{
		if(!prereqsMet || !canAfford)
		{
			upgradeLabel.color = AssetContainerController.Instance.colorAsset.resourceNotMet;
			upgradeLabel.fontMaterial.SetColor("_UnderlayColor", requirementNotMeetOutLineColor);
		}
		else
		{
			upgradeLabel.color = Color.white;
		}
	}
}
