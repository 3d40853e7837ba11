/*
 * Sends the player to city lands and runs the building construction, upgrade, demolition, speed-up
 * and exploration flows for them. Each action first checks requirements and whether a construction
 * or exploration slot is busy. If the slot is busy, the player is routed to a speed-up store whose
 * points option finishes the running timer and then resumes the action. Otherwise the player
 * confirms the costs, a resource sync runs, and only then is the server request sent. Cost lambdas
 * are built up front but evaluated only when invoked, so they read attribute values at that moment
 * rather than at call time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using JALMELIO.Observation;

public class LandService : AbstractPointsService
{
	/// <summary>
	/// Opens the building action dialog for the land in its default mode, without the upgrade flag
	/// that BuildingUpgradeLink passes.
	/// </summary>
	public static void BuildingDetailLink(int landId)
	{
		KrakenScreenController.Instance.ShowDialog<BuildingActionDialogController>(landId);
	}
	
	/// <summary>
	/// The override id is forwarded only when given; otherwise the dialog is opened with just the
	/// land and the upgrade flag.
	/// </summary>
	public static void BuildingUpgradeLink(int landId,int? overrideBuildingId = null)
	{
		if (overrideBuildingId != null)
			KrakenScreenController.Instance.ShowDialog<BuildingActionDialogController>(landId,true,overrideBuildingId);
		else
			KrakenScreenController.Instance.ShowDialog<BuildingActionDialogController>(landId,true);
	}


	
	public static void LandPveAttackLink( Land land )
	{
		KrakenScreenController.Instance.ShowDialog<PvePreviewDialogController>( PvePreviewDialogController.Mode.LAND, land.landPve );
	}

	/// <summary>
	/// Shows building details for any id and level, so it works whether or not the player owns that
	/// building.
	/// </summary>
	public static void BuildingPreviewLink(int buildingId, int buildingLevel)
	{
		KrakenScreenController.Instance.ShowModal<BuildingDetailsModalController>(buildingId, buildingLevel);
	}
	
	/// <summary>
	/// Prefers the land with construction in progress and falls back to a land that can be built
	/// on. A non-positive id from both lookups means nothing is done.
	/// </summary>
	public static void ConstructionLink()
	{
		int landId = LandStore.Instance.GetConstructionLandID();
		if (landId <= 0)
			landId = LandStore.Instance.GetConstructableLandId();
		if (landId > 0)
			NavigationController.Instance.NavigateToCity(null, () => {
				// The layout and land controller are checked inside the callback, after navigation
				// has finished, because the land is clicked only then.
				if (CityLayoutController.Instance != null && CityLayoutController.Instance.GetLandController(landId) != null)
					CityLayoutController.Instance.OnLandClicked(landId,true);
			});
	}
	
	public static void ConstructableLink()
	{
		int landId = LandStore.Instance.GetConstructableLandId();
		// Unlike ConstructionLink, the layout controller is checked before navigating, so if it is
		// null or lacks the land at call time, no navigation happens.
		if (landId > 0 && CityLayoutController.Instance != null && CityLayoutController.Instance.GetLandController(landId) != null)
		{
			NavigationController.Instance.NavigateToCity(null, () => {
				CityLayoutController.Instance.OnLandClicked(landId,true);
			});
		}
	}

	/// <summary>
	/// Returns true on every call; no state is consulted.
	/// </summary>
	public static bool CityCombatAvailable(){
		return true;
	}
	
	public static bool ConstructionAvailable()
	{
		return LandStore.Instance.ConstructionAvailable();
	}

	/// <summary>
	/// True as soon as any building listed for the land is constructable at level 1; an empty list
	/// gives false.
	/// </summary>
	public static bool ConstructionAvailableByLand(int landId)
	{
		List<Building> list = TechTreeStore.Instance.ConstructableBuildingsForLand(landId);
		foreach( Building building in list )
		{
			BuildingConstructability constructability = building.GetConstructability(landId, 1, false);
			if (constructability.available)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Lands the tech tree does not enforce are always displayed. Enforced lands are displayed only
	/// if some building passes the same level-1 check as ConstructionAvailableByLand.
	/// </summary>
	public static bool ConstructionDisplayedByLand(int landId)
	{
		if (Singleton<TechTreeStore>.Instance.isEnforcedLand(landId)) {
			List<Building> list = TechTreeStore.Instance.ConstructableBuildingsForLand(landId);
			foreach( Building building in list )
			{
				BuildingConstructability constructability = building.GetConstructability(landId, 1, false);
				if (constructability.available)
				{
					return true;
				}
			}
			return false;
		} else {
			return true;
		}
	}
	
	/// <summary>
	/// Three outcomes: requirements met and no land under construction starts at once; requirements
	/// unmet shows an alert; requirements met but another land busy opens the speed-up store for
	/// that land's timer, with the points option finishing it and then continuing into
	/// startConstruction.
	/// </summary>
	public static void ConstructionStart(GameObject requestingController, int landId, int buildingId)
	{

		OperationContinueCallback startConstruction = () =>
		{
			// New construction always uses the level-1 stats of the building. Each of the four
			// resource costs is passed through the CONSTRUCTION_COST attribute before
			// confirmation.
			BuildingStats stats = TechTreeStore.Instance.techTree.buildings[buildingId].stats[1];
			AttributeStore store = AttributeStore.Instance;
			float cost1 = store.Query(AttributeType.CONSTRUCTION_COST, stats.costRes1, AttributeContext.NONE, AttributeTarget.GENERAL);
			float cost2 = store.Query(AttributeType.CONSTRUCTION_COST, stats.costRes2, AttributeContext.NONE, AttributeTarget.GENERAL);
			float cost3 = store.Query(AttributeType.CONSTRUCTION_COST, stats.costRes3, AttributeContext.NONE, AttributeTarget.GENERAL);
			float cost4 = store.Query(AttributeType.CONSTRUCTION_COST, stats.costRes4, AttributeContext.NONE, AttributeTarget.GENERAL);
			ConfirmResources(requestingController, cost1, cost2, cost3, cost4,
			() =>
			{
				// usePoints is always true on this path.
				SendBuildCall(requestingController, landId, buildingId,true);
			}, null);
		};

		BuildingConstructability bc = BuildingConstructability.Get(landId,buildingId, 1);
		int ConstructingLandId = LandStore.Instance.GetConstructionLandID();
		// GetConstructionLandID at or below zero is treated as no construction in progress.
		if (bc.available && ConstructingLandId <= 0)
		{
			startConstruction();
		}
		else if (!bc.available)
		{
			// The alert icon is the requested building at level 1.
			KrakenScreenController.Instance.ShowAlertModalAsync("Can't Construct", "Missing requirements", (caller, OnIconUpdate) =>{assetStore.GetCityBuildingSpriteAsync(caller, buildingId, 1, OnIconUpdate);});
		}


		else
		{
			// The cast assumes the CONSTRUCTION tracker for that land is a
			// ConstructionTimerTracker.
			ConstructionTimerTracker tracker = (ConstructionTimerTracker)TimerTrackingController.Instance.GetTracker(TimerType.CONSTRUCTION, ConstructingLandId);
			StoreService.SpeedupStoreLink(tracker, true, () =>
			{
				InventoryService.ConstructionSpeedupLink(tracker);
			}, () =>
			{
				ConstructionSpeedup(requestingController, tracker, startConstruction);
			});
 
			 
		}
	}
	
	/// <summary>
	/// Shows the activity indicator and syncs locally created resources, then requests the level-1
	/// construction from inside the sync callback, so the request always follows a completed sync.
	/// Both steps share the default failure callback for the requesting controller.
	/// </summary>
	private static void SendBuildCall(GameObject requestingController,
	                                  int landId,
	                                  int buildingId,
	                                  bool usePoints)
	{
		ActivityIndicatorController.StartActivityIndicator(requestingController, true);
		
		SingletonBehaviour<ResourceUpdateController>.Instance.SyncCreatedResources((data) =>
		{
			CityManager.StartBuildingConstruction(landId, buildingId, 1, usePoints,
			(JObject purchaseData) =>
			{
				// On success a builder is assigned, dialogs are closed, and the land is reselected
				// with false instead of the true used by the link methods.
				SingletonBehaviour<VillageController>.Instance.AssignBuilder(landId);
				KrakenScreenController.Instance.HideDialogs();
				SingletonBehaviour<CityLayoutController>.Instance.OnLandClicked(landId, false);
				ActivityIndicatorController.StopActivityIndicator(requestingController);
				AudioController.Instance.PlayInterfaceCityConstructionStarted();
			},
			KrakenUtility.GetDefaultFailureCallback(requestingController), true);
		},
		KrakenUtility.GetDefaultFailureCallback(requestingController), true);
	}
	
	/// <summary>
	/// Upgrades the existing building on the land to level + 1; for example a level-3 building is
	/// checked and costed with the level-4 stats. Branching matches ConstructionStart. onComplete
	/// is passed through to the server success handler.
	/// </summary>
	public static void ConstructionUpgrade(GameObject requestingController, int landId,ObserverCallback onComplete = null)
	{
		// Throws if the land id is not in LandStore.lands; the land is expected to hold a user
		// building.
		UserBuilding building = LandStore.Instance.lands[landId].userBuilding;
		int nextLevel = building.level + 1;
		OperationContinueCallback startUpgrade = () =>
		{
			BuildingStats stats = TechTreeStore.Instance.techTree.buildings[building.levelRegenUnitId].stats[nextLevel];
			AttributeStore store = AttributeStore.Instance;
			float cost1 = store.Query(AttributeType.CONSTRUCTION_COST, stats.costRes1, AttributeContext.NONE, AttributeTarget.GENERAL);
			float cost2 = store.Query(AttributeType.CONSTRUCTION_COST, stats.costRes2, AttributeContext.NONE, AttributeTarget.GENERAL);
			float cost3 = store.Query(AttributeType.CONSTRUCTION_COST, stats.costRes3, AttributeContext.NONE, AttributeTarget.GENERAL);
			float cost4 = store.Query(AttributeType.CONSTRUCTION_COST, stats.costRes4, AttributeContext.NONE, AttributeTarget.GENERAL);

			ConfirmResources(requestingController, cost1, cost2, cost3, cost4,
				() =>
			{
					SendUpgradeCall(requestingController, landId, building.levelRegenUnitId, nextLevel,true,onComplete);
				}, null);
			
		};
		
		BuildingConstructability bc = BuildingConstructability.Get(landId,building.levelRegenUnitId, nextLevel);
		int ConstructingLandId = LandStore.Instance.GetConstructionLandID();
		if (bc.available && ConstructingLandId <= 0)
		{
			startUpgrade();
		}
		else if (!bc.available)
		{
			// Unlike the construction alert, this icon shows the building at its current level,
			// not the target level.
			KrakenScreenController.Instance.ShowAlertModalAsync("Can't Upgrade", "Missing requirements", (caller, OnIconUpdate) =>{assetStore.GetCityBuildingSpriteAsync(caller, building.levelRegenUnitId, building.level, OnIconUpdate);});
		}
		else
		{
			ConstructionTimerTracker tracker = (ConstructionTimerTracker)TimerTrackingController.Instance.GetTracker(TimerType.CONSTRUCTION, ConstructingLandId);
			StoreService.SpeedupStoreLink(tracker, true, () =>
			{
				InventoryService.ConstructionSpeedupLink(tracker);
			}, () =>
			{
				ConstructionSpeedup(requestingController, tracker, startUpgrade);
			});
		 
		}
	}
	
	/// <summary>
	/// Same sync-then-request order as SendBuildCall, but for the given level. On success it plays
	/// the upgrade sound and invokes onComplete if supplied; it neither hides dialogs nor reselects
	/// the land.
	/// </summary>
	private static void SendUpgradeCall(GameObject requestingController,
	                                    int landId,
	                                    int buildingId,
	                                    int level,
	                                    bool usePoints, ObserverCallback onComplete)
	{
		ActivityIndicatorController.StartActivityIndicator(requestingController, true);
		
		SingletonBehaviour<ResourceUpdateController>.Instance.SyncCreatedResources((data) =>
		{
			CityManager.StartBuildingConstruction(landId, buildingId, level,usePoints,
			(JObject upgradeData) =>
			{
				AudioController.Instance.PlayInterfaceCityUpgrade();
				SingletonBehaviour<VillageController>.Instance.AssignBuilder(landId);
				ActivityIndicatorController.StopActivityIndicator(requestingController);
				if( onComplete != null ) onComplete();
			},
			KrakenUtility.GetDefaultFailureCallback(requestingController), true);

		},
		KrakenUtility.GetDefaultFailureCallback(requestingController), true);
	}
	
	/// <summary>
	/// Demolishes the building on the land, costed from the stats of its current level. Gating uses
	/// BuildingDestructability and the same busy-slot rule as construction and upgrade.
	/// </summary>
	public static void DestructionStart(GameObject requestingController, int landId, ObserverCallback onComplete = null)
	{
		UserBuilding building = LandStore.Instance.lands[landId].userBuilding;
		OperationContinueCallback startDestruction = () =>
		{
			BuildingStats stats = null;
			// TryGetValue is used here because the current level may be absent from the tech tree.
			// In that case the player is prompted to restart with a key built from building id and
			// level, and no request is sent.
			if (TechTreeStore.Instance.techTree.buildings[building.levelRegenUnitId].stats.TryGetValue(building.level,out stats)) {
				AttributeStore store = AttributeStore.Instance;
				// Demolition reads the destroyCostRes fields but still queries them through the
				// CONSTRUCTION_COST attribute.
				float cost1 = store.Query(AttributeType.CONSTRUCTION_COST, stats.destroyCostRes1, AttributeContext.NONE, AttributeTarget.GENERAL);
				float cost2 = store.Query(AttributeType.CONSTRUCTION_COST, stats.destroyCostRes2, AttributeContext.NONE, AttributeTarget.GENERAL);
				float cost3 = store.Query(AttributeType.CONSTRUCTION_COST, stats.destroyCostRes3, AttributeContext.NONE, AttributeTarget.GENERAL);
				float cost4 = store.Query(AttributeType.CONSTRUCTION_COST, stats.destroyCostRes4, AttributeContext.NONE, AttributeTarget.GENERAL);

				ConfirmResources(requestingController, cost1, cost2, cost3, cost4,() =>{
					SendDestroyBuildingCall(requestingController, landId, building.levelRegenUnitId, true,onComplete);
				}, null);
			}else{
				KrakenUtility.PromptToRestartGame("building_missing_" + building.levelRegenUnitId + "_" + building.level, "Current building level data does not exist.  Please restart the game!", "Cannot Destroy");
				return;
			}
		};

		BuildingDestructability bd = BuildingDestructability.Get(landId);
		int ConstructingLandId = LandStore.Instance.GetConstructionLandID();
		if (bd.available && ConstructingLandId <= 0)
		{
			startDestruction();
		}
		else if (!bd.available)
		{
			KrakenScreenController.Instance.ShowAlertModalAsync("Can't Destroy", "Missing requirements", (caller, OnIconUpdate) =>{assetStore.GetCityBuildingSpriteAsync(caller, building.levelRegenUnitId, building.level, OnIconUpdate);});
		}
		else
		{
			ConstructionTimerTracker tracker = (ConstructionTimerTracker)TimerTrackingController.Instance.GetTracker(TimerType.CONSTRUCTION, ConstructingLandId);
			StoreService.SpeedupStoreLink(tracker, true, () =>
			{
				InventoryService.ConstructionSpeedupLink(tracker);
			}, () =>
			{
				ConstructionSpeedup(requestingController, tracker, startDestruction);
			});
		 
		}
	}
	
	/// <summary>
	/// Demolition goes through StartBuildingConstruction with level 0. A builder is still assigned
	/// on success, and onComplete runs if given.
	/// </summary>
	private static void SendDestroyBuildingCall(GameObject requestingController,
	                                    int landId,
	                                    int buildingId,
	                                    bool usePoints,ObserverCallback onComplete)
	{
		ActivityIndicatorController.StartActivityIndicator(requestingController, true);
		
		SingletonBehaviour<ResourceUpdateController>.Instance.SyncCreatedResources((data) =>
		{
			CityManager.StartBuildingConstruction(landId, buildingId, 0, usePoints,
			(JObject destroyData) =>
			{
				SingletonBehaviour<VillageController>.Instance.AssignBuilder(landId);
				ActivityIndicatorController.StopActivityIndicator(requestingController);
				if( onComplete != null ) onComplete();
			},
			KrakenUtility.GetDefaultFailureCallback(requestingController), true);
		},
		KrakenUtility.GetDefaultFailureCallback(requestingController), true);
	}

	
	/// <summary>
	/// Nothing happens when the tracker is already in STATE_CLEANED. Otherwise the player confirms
	/// the tracker's speed-up cost in points. The finish request then runs with a
	/// ConstructionComplete toast block, and continueCallback is handed to the success callback so
	/// a queued action can resume afterwards.
	/// </summary>
	public static void ConstructionSpeedup(GameObject requestingController, ConstructionTimerTracker tracker, OperationContinueCallback continueCallback = null)
	{
		if (tracker.State != TimerState.STATE_CLEANED)
		{
			// The tracker ID is the land id of the running construction.
			int landId = tracker.ID;
			string detail = string.Format("Finish construction at land {0}", landId);
			OperationContinueCallback finishConstruction = () =>
			{
				ActivityIndicatorController.StartActivityIndicator(requestingController, true);
				ToastType[] flairTypes = new ToastType[]{ToastType.ConstructionComplete};
				BeginToastBlocks(flairTypes);
				CityManager.SpeedupBuildingConstruction(landId,
					PointsOperationSuccessRemoteCallback(requestingController, continueCallback, "construction", flairTypes),
					OperationFailureRemoteCallback(requestingController, null, flairTypes),true);
			};
			ConfirmPoints(requestingController, tracker.GetSpeedupCost(), "Speed Up", detail, finishConstruction);
		}
	}

	/// <summary>
	/// Uses item tokens instead of points: itemId and amount go straight to the server without any
	/// confirmation step. The same cleaned-state guard and toast block apply.
	/// </summary>
	public static void ConstructionSpeedupToken(GameObject requestingController, ConstructionTimerTracker tracker, int itemId, int amount, OperationContinueCallback continueCallback = null)
	{
		if (tracker.State != TimerState.STATE_CLEANED)
		{
			ActivityIndicatorController.StartActivityIndicator(requestingController, true);
			ToastType[] flairTypes = new ToastType[]{ToastType.ConstructionComplete};
			BeginToastBlocks(flairTypes);
			CityManager.SpeedupBuildingConstructionToken(tracker.ID, itemId, amount,
				PointsOperationSuccessRemoteCallback(requestingController, continueCallback, "construction", flairTypes),
				OperationFailureRemoteCallback(requestingController, null, flairTypes),true);
		}
	}

	
	/// <summary>
	/// The costs are the tech-tree land-detail values passed through the EXPLORING_COST attribute,
	/// or EXPLORING_TIMER for time, and truncated by the long cast (for example 120.7 becomes 120).
	/// All outputs are zero when the land has no detail. Returns true when the four resource costs
	/// and the points cost are all zero; time is ignored. A missing detail therefore also gives
	/// true.
	/// </summary>
	public static bool GetExploreCosts(int landId, out long costRes1, out long costRes2, out long costRes3, out long costRes4, out long costPoints, out long costTime)
	{
		costRes1 = costRes2 = costRes3 = costRes4 = 0;
		costPoints = 0;
		costTime = 0;
		bool res = true;
		LandDetail landDetail = TechTreeStore.Instance.techTree.landDetails.GetValueOrNull(landId);
		if (landDetail != null)
		{
			costRes1 = (long)AttributeStore.Instance.Query(AttributeType.EXPLORING_COST, landDetail.costRes1, AttributeContext.NONE, AttributeTarget.GENERAL);
			costRes2 = (long)AttributeStore.Instance.Query(AttributeType.EXPLORING_COST, landDetail.costRes2, AttributeContext.NONE, AttributeTarget.GENERAL);
			costRes3 = (long)AttributeStore.Instance.Query(AttributeType.EXPLORING_COST, landDetail.costRes3, AttributeContext.NONE, AttributeTarget.GENERAL);
			costRes4 = (long)AttributeStore.Instance.Query(AttributeType.EXPLORING_COST, landDetail.costRes4, AttributeContext.NONE, AttributeTarget.GENERAL);
			costPoints = (long)AttributeStore.Instance.Query(AttributeType.EXPLORING_COST, landDetail.costPoints, AttributeContext.NONE, AttributeTarget.GENERAL);
			costTime = (long)AttributeStore.Instance.Query(AttributeType.EXPLORING_TIMER, landDetail.costTime, AttributeContext.NONE, AttributeTarget.GENERAL);
			res = costRes1 == 0 && costRes2 == 0 && costRes3 == 0 && costRes4 == 0 && costPoints == 0;
		}
		return res;
	}
	
	/// <summary>
	/// Int wrapper over the long overload. The casts are unchecked narrowings, so a value outside
	/// the int range does not keep its value.
	/// </summary>
	public static bool GetExploreCosts(int land_id, out int costRes1, out int costRes2, out int costRes3, out int costRes4, out int costPoints, out int costTime)
	{
		long r1, r2, r3, r4, cp, ct;
		bool res = GetExploreCosts(land_id, out r1, out r2, out r3, out r4, out cp, out ct);
		costRes1 = (int)r1;
		costRes2 = (int)r2;
		costRes3 = (int)r3;
		costRes4 = (int)r4;
		costPoints = (int)cp;
		costTime = (int)ct;
		return res;
	}
	
	/// <summary>
	/// Prefers the land being explored and falls back to an explorable land. Unlike
	/// ConstructionLink, the layout controller is used in the callback without null checks.
	/// </summary>
	public static void ExplorationLink()
	{
		int landId = LandStore.Instance.GetExplorationLandID();
		if (landId <= 0)
			landId = LandStore.Instance.GetExplorableLandId();
		if (landId > 0)
			NavigationController.Instance.NavigateToCity(null, () => {
				CityLayoutController.Instance.OnLandClicked(landId,true);
			});
	}

	
	public static bool ExplorationAvailable()
	{
		int exploreLandId = LandStore.Instance.GetExplorableLandId();
		return exploreLandId > 0;
	}
	
	/// <summary>
	/// Costs are computed before checking that the land has a tech-tree detail; without one, an
	/// alert is shown instead. Only the four resource costs are confirmed; the points and time
	/// outputs are not used here.
	/// </summary>
	public static void ExplorationStart(GameObject requestingController, int landId)
	{
		long costRes1, costRes2, costRes3, costRes4, costPoints, costTime;
		GetExploreCosts(landId, out costRes1, out costRes2, out costRes3, out costRes4, out costPoints, out costTime);
		if (!TechTreeStore.Instance.techTree.landDetails.ContainsKey(landId))
		{
			KrakenScreenController.Instance.ShowAlertModal("Can't clear corpses!", "No further lands can be cleared", null, null, null);
		}
		else
		{
			AttributeStore store = AttributeStore.Instance;
			OperationContinueCallback startExploration = () =>
			{
				ConfirmResources(requestingController, costRes1, costRes2, costRes3, costRes4, () =>
				{
					SendBuyLandCall(requestingController, landId, true);
				}, null);
			};
			
			// When every exploration slot is in use, an exploration already running is offered as
			// a speed-up whose points option finishes it and then calls startExploration. If no
			// exploring land id is found, an alert is shown instead.
			if (LandStore.Instance.explorationCount >= KrakenConfig.Instance.explorationSlots)
			{
				int existingLandId = LandStore.Instance.GetExplorationLandID();
				if (existingLandId > 0)
				{
					ExplorationTimerTracker tracker = (ExplorationTimerTracker)TimerTrackingController.Instance.GetTracker(TimerType.EXPLORATION, existingLandId);
					StoreService.SpeedupStoreLink(tracker, true, () =>
					{
						InventoryService.ExplorationSpeedupLink(tracker);
					}, () =>
					{
						ExplorationSpeedup(requestingController, tracker, startExploration);
					});
				}
				else
				{
					KrakenScreenController.Instance.ShowAlertModal("Can't clear corpses!", "You are already clearing a piece of land", null, null, null);
				}
			}
			else
			{
				startExploration();
			}
		}
	}

	/// <summary>
	/// Syncs created resources first, then requests the exploration from inside the sync callback.
	/// On success only the indicator is stopped and the explore sound is played.
	/// </summary>
	private static void SendBuyLandCall(GameObject requestingController, int landId, bool usePoints)
	{
		ActivityIndicatorController.StartActivityIndicator(requestingController, true);
		
		SingletonBehaviour<ResourceUpdateController>.Instance.SyncCreatedResources(
		(data) =>
		{
			CityManager.StartLandExploration(landId, usePoints,
				(JObject successData) =>
				{
					ActivityIndicatorController.StopActivityIndicator(requestingController);
					AudioController.Instance.PlayInterfaceCityExplore();
				},
				KrakenUtility.GetDefaultFailureCallback(requestingController),true);
		},
		KrakenUtility.GetDefaultFailureCallback(requestingController),true );
	}

	
	/// <summary>
	/// Unlike ConstructionSpeedup, no tracker state is checked and no activity indicator is started
	/// before the request. The detail text uses LandStore's formatted exploration land id rather
	/// than tracker.ID.
	/// </summary>
	public static void ExplorationSpeedup(GameObject requestingController, ExplorationTimerTracker tracker, OperationContinueCallback continueCallback = null)
	{
		string detail = string.Format("Finish clearing {0} land", LandStore.Instance.GetFormattedExplorationLandID());
		OperationContinueCallback finishExploration = () =>
		{
			ToastType[] flairTypes = new ToastType[]{ToastType.ExploreComplete};
			BeginToastBlocks(flairTypes);
			CityManager.SpeedupLandExploration(tracker.ID, 
				PointsOperationSuccessRemoteCallback(requestingController, continueCallback, "exploration", flairTypes),
				OperationFailureRemoteCallback(requestingController, null, flairTypes),
				true);
		};
		ConfirmPoints(requestingController, tracker.GetSpeedupCost(), "Speed Up", detail, finishExploration);
	}
	
	/// <summary>
	/// Token-based exploration speed-up with the same cleaned-state guard and ExploreComplete toast
	/// block as the construction token version.
	/// </summary>
	public static void ExplorationSpeedupToken(GameObject requestingController, ExplorationTimerTracker tracker, int itemId, int amount, OperationContinueCallback continueCallback = null)
	{
		if (tracker.State != TimerState.STATE_CLEANED)
		{
			ActivityIndicatorController.StartActivityIndicator(requestingController, true);
			ToastType[] flairTypes = new ToastType[]{ToastType.ExploreComplete};
			BeginToastBlocks(flairTypes);
			CityManager.SpeedupLandExplorationToken(tracker.ID, itemId, amount,
				PointsOperationSuccessRemoteCallback(requestingController, continueCallback, "exploration", flairTypes),
				OperationFailureRemoteCallback(requestingController, null, flairTypes),
				true);
		}
	}

	
	/// <summary>
	/// Sends the collect request only when the land has a stored user state of COLLECTABLE. A
	/// missing id or any other state does nothing, and successCallback is not invoked.
	/// </summary>
	public static void ExplorationRewardCollect(GameObject requestingController, int landId, OperationContinueCallback successCallback = null)
	{
		UserLandState userLandState;
		if (LandStore.Instance.userLandStates.TryGetValue(landId, out userLandState))
		{
			if (userLandState.state == LandState.COLLECTABLE)
			{
				ActivityIndicatorController.StartActivityIndicator(requestingController, true);
				CityManager.CollectLandDrops(landId,
					OperationSuccessRemoteCallback(requestingController, successCallback, null),
					KrakenUtility.GetDefaultFailureCallback(requestingController),true);
			}
		}
	}

	
	/// <summary>
	/// Ordering used for land searches: AVAILABLE lands come first. Other different states sort by
	/// descending enum value, and equal states sort by descending landId. For example, two lands in
	/// the same state with ids 3 and 7 give 7.CompareTo(3) &gt; 0, so 7 sorts before 3.
	/// </summary>
	public static int LandStateComparison(CityLayoutLandController x, CityLayoutLandController y)
	{
		int res = 0;
		if ( x.State == y.State )
		{
			res = y.landId.CompareTo(x.landId);
		}
		else
		{
			if (x.State == CityLayoutLandController.OwnedState.AVAILABLE)
			{
				res = -1;
			}
			else if (y.State == CityLayoutLandController.OwnedState.AVAILABLE)
			{
				res = 1;
			}
			else
			{
				res = y.State.CompareTo(x.State);
			}
		}
		return res;
	}

	/// <summary>
	/// Same as LandStateComparison except that non-AVAILABLE states of different kinds sort by
	/// ascending enum value; equal states still put higher land ids first.
	/// </summary>
	public static int LandStateComparisonReversedStateOrder(CityLayoutLandController x, CityLayoutLandController y)
	{
		int res = 0;
		if ( x.State == y.State )
		{
			res = y.landId.CompareTo(x.landId);
		}
		else
		{
			if (x.State == CityLayoutLandController.OwnedState.AVAILABLE)
			{
				res = -1;
			}
			else if (y.State == CityLayoutLandController.OwnedState.AVAILABLE)
			{
				res = 1;
			}
			else
			{
				res = x.State.CompareTo(y.State);
			}
		}
		return res;
	}

	/// <summary>
	/// Looked up by building id in GetTargetLandId to find lands already holding that building.
	/// </summary>
	static Dictionary<int, List<UserBuildingLocation>> buildingTypeLocation
	{
		get{ return LandStore.Instance.BuildingOnLand; }
	}

	/// <summary>
	/// Finds a land for the building by priority: an existing instance (the highest level), then
	/// the land currently constructing it, then its fixed build location, then any suitable land.
	/// Returns -1 when no step matches.
	/// </summary>
	public static int GetTargetLandId(Building currentBuilding, bool canTargetExisting = true, bool includeUnclaimedLand = false)
	{
		int target = -1;
		int candidateLandId = -1;
		Land constructingLand;
		List<UserBuildingLocation> lst;
		if (canTargetExisting && buildingTypeLocation.TryGetValue(currentBuilding.id, out lst))
		{
			// On equal levels the ternary keeps b2, so the later entry in the list wins a tie.
			return lst.Aggregate((b1, b2) => b1.Level > b2.Level ? b1 : b2).landId;
		}
		else if( LandStore.Instance.GetConstructionLand(out constructingLand, out candidateLandId) && constructingLand.construction.Building.id == currentBuilding.id)
		{
			target = candidateLandId;
		}
		else if(currentBuilding.HasSpecificBuildLocation(out candidateLandId))
		{
			int landId = -1;
			// && binds tighter than ||, so both halves require the fixed land id: either the land
			// is AVAILABLE or UNEXPLORED, or it is CONSTRUCTED with a known building level of 0.
			if(LandStore.Instance.TryGetLandId(out landId, 
			   x => (x.State == CityLayoutLandController.OwnedState.AVAILABLE || x.State == CityLayoutLandController.OwnedState.UNEXPLORED) && x.landId == candidateLandId 
			   		|| (x.State == CityLayoutLandController.OwnedState.CONSTRUCTED && x.currentBuildingLevel.HasValue && x.currentBuildingLevel.Value == 0 && x.landId == candidateLandId)
			                                                          , LandStateComparison))
			{
				target = landId;
			}
		}
		else if (LandStore.Instance.TryGetLandId(out candidateLandId, x =>
			                                         (
																x.State == CityLayoutLandController.OwnedState.AVAILABLE
																|| x.State == CityLayoutLandController.OwnedState.COLLECTABLE
																|| x.State == CityLayoutLandController.OwnedState.PVE_YES_HIDEOUT
																|| x.State == CityLayoutLandController.OwnedState.PVE_NO_HIDEOUT
																|| x.State == CityLayoutLandController.OwnedState.PVE_DYING
																|| x.State == CityLayoutLandController.OwnedState.PVE_FIGHTING
																|| x.State == CityLayoutLandController.OwnedState.PVE_WON
																|| x.State == CityLayoutLandController.OwnedState.UNEXPLORED
			                                            || x.State == CityLayoutLandController.OwnedState.EXPLORING)
			                                            && TechTreeStore.Instance.ConstructableBuildingsForLand(x.landId).Contains(currentBuilding),
			                                          LandStateComparison) )
		{
			target = candidateLandId;
		}
		return target;
	}
}
