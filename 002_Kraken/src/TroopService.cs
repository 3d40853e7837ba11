/*
 * Offers static entry points for training and healing troops, for speeding those timers up, and
 * for working out a troop's stats and boosted attributes. Each action follows the same path: it
 * reads caps, costs or queue contents from the Singleton stores, then asks the player to confirm
 * through AbstractPointsService, and only then sends the request. Sends first sync created
 * resources and then call PurchaseManager, PointsManager or ItemManager. An activity indicator is
 * started before each send and stopped in the success callback. GetTroopStats picks the stats for
 * the troop's unlocked level, and GetTroopAttribute layers modifier and ability bonuses on top of
 * those stats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq; // For JObject

using JALMELIO.Extension;
using JALMELIO.Observation;

public class TroopService : AbstractPointsService {
	public static bool TrainingUnfolded() {
		return UnfoldingService.IsUnfolded( UnfoldingStep.TRAINING );
	}
	
	
	public static bool TrainingAvailable() {
		// Training needs spare troop capacity and a positive training cap; with TROOP_CAP 100 and
		// 100 troops owned, the strict comparison yields false.
		return (Singleton<AttributeStore> .Instance.Query(AttributeType.TROOP_CAP, 0) > (float) Singleton<TroopStore> .Instance.GetTroopCount())
			&& (Singleton<AttributeStore> .Instance.Query (AttributeType.TRAINING_CAP, 0) > 0f)
		;
	}
	
	public static void TrainingLink() {
		TrainingLink( true );
	}
	
	/// <summary>
	/// The flag is handed straight to the training dialog, so the parameterless overload always
	/// asks it to scroll.
	/// </summary>
	public static void TrainingLink(bool scrollToTrainingTroop) {
		KrakenScreenController.Instance.ShowDialog<TroopTrainingDialogController>(scrollToTrainingTroop);
	}
	
	public static void TrainingPitLink() {
		KrakenScreenController.Instance.HideAll();
		
		// Navigates to the first TRAIN building that resolves to a positive land id; buildings
		// without one are skipped.
		List<Building> mineBuildings = Singleton<TechTreeStore>.Instance.BuildingsForBuildingType(Building.BuildingType.TRAIN);
		foreach (Building building in mineBuildings) {
			int landId = LandService.GetTargetLandId(building);
			if (landId > 0) {
				// The callback runs after navigation, so it re-checks that the city layout and the
				// land controller exist before clicking the land.
				NavigationController.Instance.NavigateToCity(null, () => {
					if ((CityLayoutController.Instance != null) && (CityLayoutController.Instance.GetLandController(landId) != null)) {
						CityLayoutController.Instance.OnLandClicked( landId, true );
						
						// The training dialog opens on top of the selected land only once the
						// TRAINING step is unfolded.
						if (TroopService.TrainingUnfolded()) {
							KrakenScreenController.Instance.ShowDialog<TroopTrainingDialogController>();
						}
					}
				});
				
				// Stops after the first match so that only one navigation is started.
				break;
			}
		}
	}
	
	public static void TrainTroops(GameObject requestingController, Troop troop, int amount, ObserverCallback onComplete=null, Action<JObject, string> onFailure=null) {
		Resource resource1 = Singleton<ResourceStore> .Instance.displayedResources[1];
		Resource resource2 = Singleton<ResourceStore> .Instance.displayedResources[2];
		
		AttributeTarget trainingTarget = Singleton<AttributeStore>.Instance.GetAttributeTarget( troop );
		
		// Each cost starts from the troop's per-unit cost times amount, for example res1 20 and
		// amount 5 give a base of 100. That base is then run through TRAINING_COST modifiers for
		// this troop's target and its PER_TROOP index. The float result is truncated to int.
		int costResource1 = (int) Singleton<AttributeStore> .Instance.QuerySingleIndexed( AttributeType.TRAINING_COST, troop.res1 * amount, AttributeContext.NONE, trainingTarget, AttributeModifier.ALL, AttributeTarget.PER_TROOP, troop.id );
		int costResource2 = (int) Singleton<AttributeStore> .Instance.QuerySingleIndexed( AttributeType.TRAINING_COST, troop.res2 * amount, AttributeContext.NONE, trainingTarget, AttributeModifier.ALL, AttributeTarget.PER_TROOP, troop.id );
		
		// The send is deferred until the player accepts the resource cost, and it always passes
		// usePoints false.
		AbstractPointsService.OperationContinueCallback continueCallback = () => SendTrainTroops( requestingController, troop, amount, false, onComplete, onFailure );
		AbstractPointsService.ConfirmResources( requestingController, costResource1, costResource2, 0, 0, continueCallback );
	}
	
	/// <summary>
	/// Caps are read here, after confirmation, so the values sent match the state at send time.
	/// </summary>
	private static void SendTrainTroops(GameObject requestingController, Troop troop, int amount, bool usePoints, ObserverCallback onComplete=null, Action<JObject, string> onFailure=null) {
		ulong troopCap = (ulong) Singleton<AttributeStore>.Instance.Query( AttributeType.TROOP_CAP );
		ulong trainingCap = (ulong) Singleton<AttributeStore>.Instance.Query( AttributeType.TRAINING_CAP );
		
		ActivityIndicatorController.StartActivityIndicator( requestingController, true );
		
		// Created resources are synced before BuyTroops, and the purchase is issued only from the
		// sync success callback. A failure in either the sync or the purchase goes to the same
		// default failure handler, which also receives onFailure.
		SingletonBehaviour<ResourceUpdateController>.Instance.SyncCreatedResources(
			(data) => {
				PurchaseManager.BuyTroops(
					troop.id,
					amount,
					usePoints,
					troopCap,
					trainingCap,
					(response) => {
						ActivityIndicatorController.StopActivityIndicator( requestingController );
						onComplete?.Invoke();
					},
					KrakenUtility.GetDefaultFailureCallback(requesting: requestingController, extraCallback: onFailure),
					retry: true
				);
			},
			KrakenUtility.GetDefaultFailureCallback(requesting: requestingController, extraCallback: onFailure),
			resetScheduledSync: true
		);
	}
	
	public static void TrainingSpeedup(GameObject requestingController, TrainingTimerTracker tracker) {
		int troopCount = 0;
		// Only the first entry's amount is used for the count shown in the subject text.
		foreach (TroopTraining training in Singleton<TroopStore>.Instance.troopTrainings.Values) {
			troopCount = training.amount;
			break;
		}
		
		if (troopCount > 0) {
			// For example, an amount of 1 gives "Finish training 1 Troop" and an amount of 3 gives
			// "Finish training 3 Troops".
			string subject = string.Format("Finish training {0} {1}", troopCount, troopCount > 1 ? "Troops" : "Troop");
			
			AbstractPointsService.OperationContinueCallback continueCallback = () => {
				// Toast blocks start before the speedup request, and the same exception array is
				// given to both the success and the failure callbacks.
				ToastType[] toastExceptions = new ToastType[] { ToastType.TroopTrainingComplete};
				AbstractPointsService.BeginToastBlocks( toastExceptions );
				
				PointsManager.BuyTroopTrainingSpeedup(
					AbstractPointsService.PointsOperationSuccessRemoteCallback( requestingController, () => AudioController.Instance.PlayInterfaceSpeedupCompleted("troop_training"), "troop_training", toastExceptions),
					AbstractPointsService.OperationFailureRemoteCallback( requestingController, null, toastExceptions )
				);
			};
			
			// The point cost comes from the tracker, and the purchase runs only if the player
			// confirms.
			AbstractPointsService.ConfirmPoints( requestingController, tracker.GetSpeedupCost(), "Speed Up", subject, continueCallback );
		} else {
			KrakenScreenController.Instance.ShowAlertModal( "Empty Training Queue", "There aren't any troops training!" );
		}
	}
	
	public static void TrainingSpeedupToken(GameObject requestingController, TrainingTimerTracker tracker, int itemId, int amount, AbstractPointsService.OperationContinueCallback continueCallback = null) {
		// A tracker in STATE_CLEANED leads to no request and no alert.
		if (tracker.State != TimerState.STATE_CLEANED) {
			int troopCount = 0;
			foreach (TroopTraining training in Singleton<TroopStore>.Instance.troopTrainings.Values) {
				troopCount = training.amount;
				break;
			}
			
			if (troopCount > 0) {
				// Token speedups skip any confirmation dialog and send right away. The caller's
				// continueCallback becomes the success action.
				ActivityIndicatorController.StartActivityIndicator( requestingController, true );
				
				ToastType[] toastExceptions = new ToastType[] { ToastType.TroopTrainingComplete };
				AbstractPointsService.BeginToastBlocks( toastExceptions );
				
				ItemManager.SpeedupTroopTraining(
					itemId,
					amount,
					AbstractPointsService.PointsOperationSuccessRemoteCallback(requestingController, continueCallback, "troop_training", toastExceptions),
					AbstractPointsService.OperationFailureRemoteCallback(requestingController, null, toastExceptions),
					true
				);
			} else {
				KrakenScreenController.Instance.ShowAlertModal( "Empty Training Queue", "There aren't any troops training!" );
			}
		}
	}
	
	public static bool HealingUnfolded() {
		return UnfoldingService.IsUnfolded( UnfoldingStep.HEALING );
	}
	
	public static bool HealingAvailable() {
		bool healingAvailable = false;
		
		// Returns true as soon as any city troop type has an injured count above zero.
		foreach (ulong injuredCount in Singleton<TroopStore>.Instance.cityInjuredTroops.Values) {
			if (injuredCount > 0) {
				healingAvailable = true;
				break;
			}
		}
		
		return healingAvailable;
	}
	
	public static bool EnergyHealingAvailable() {
		// Returns false when the user has no energy entry under this key.
		Energy energy = Singleton<ResourceStore> .Instance.userEnergy.GetValueOrNull( 2 );
		if (energy == null) {
			return false;
		}
		
		int amount = energy.DisplayedAmount;
		bool energyHealingAvailable = false;
		
		foreach (KeyValuePair<int, ulong> entry in Singleton<TroopStore>.Instance.cityInjuredTroops) {
			if (entry.Value > 0) {
				Troop troop = Singleton<TechTreeStore>.Instance.techTree.troops[entry.Key];
				TroopStats stats = GetTroopStats( troop );
				
				// Energy healing is possible when the displayed energy covers at least one unit of
				// an injured troop's attack stat.
				if (Mathf.Floor(amount / stats.attack) > 0) {
					energyHealingAvailable = true;
					break;
				}
			}
		}
		
		return energyHealingAvailable;
	}
	
	public static void HealingLink() {
		KrakenScreenController.Instance.ShowDialog<TroopHospitalDialogController>();
	}
	
	public static void HealingLink(bool scrollToHealingTroop) {
		KrakenScreenController.Instance.ShowDialog<TroopHospitalDialogController>(scrollToHealingTroop);
	}
	
	/// <summary>
	/// With a null troop, every entry in cityInjuredTroops is healed and amount is ignored.
	/// </summary>
	public static void HealTroops(GameObject requestingController, Troop troop=null, ulong amount=0, bool useEnergy=false, ObserverCallback onComplete=null, Action<JObject, string> onFailure=null) {
		Dictionary<int, ulong> troops = new Dictionary<int, ulong>();
		
		if (troop != null) {
			troops[troop.id] = amount;
		} else {
			foreach (KeyValuePair<int, ulong> entry in Singleton<TroopStore>.Instance.cityInjuredTroops) {
				troops[entry.Key] = entry.Value;
			}
		}
		
		if (!useEnergy) {
			int troopCost1 = 0;
			int troopCost2 = 0;
			
			foreach (KeyValuePair<int, ulong> entry in troops) {
				// The troop parameter is reused here as the loop variable, so each entry's cost is
				// taken from its own tech tree troop.
				troop = Singleton<TechTreeStore>.Instance.techTree.troops[entry.Key];
				
				AttributeTarget healingTarget = Singleton<AttributeStore>.Instance.GetAttributeTarget( troop );
				
				// The base is the per-troop healing cost times the injured count, for example
				// healingRes1 5 and 10 injured give 50. Costs are summed across troop types after
				// HEALING_COST modifiers are applied.
				troopCost1 += (int) Singleton<AttributeStore> .Instance.QuerySingleIndexed( AttributeType.HEALING_COST, (uint) troop.healingRes1 * entry.Value, AttributeContext.NONE, healingTarget, AttributeModifier.ALL, AttributeTarget.PER_TROOP, troop.id );
				troopCost2 += (int) Singleton<AttributeStore> .Instance.QuerySingleIndexed( AttributeType.HEALING_COST, (uint) troop.healingRes2 * entry.Value, AttributeContext.NONE, healingTarget, AttributeModifier.ALL, AttributeTarget.PER_TROOP, troop.id );
			}
			
			AbstractPointsService.OperationContinueCallback continueCallback = () => SendHealTroops( requestingController, troops, false, false, onComplete, onFailure );
			AbstractPointsService.ConfirmResources( requestingController, troopCost1, troopCost2, 0, 0, continueCallback );
		} else {
			// Energy healing skips the resource confirmation and sends immediately with useEnergy
			// true.
			SendHealTroops( requestingController, troops, false, true, onComplete, onFailure );
		}
	}
	
	/// <summary>
	/// Follows the same sync-then-purchase path as SendTrainTroops, passing the whole troop id to
	/// count map.
	/// </summary>
	private static void SendHealTroops(GameObject requestingController, Dictionary<int, ulong> troops, bool usePoints, bool useEnergy, ObserverCallback onComplete=null, Action<JObject, string> onFailure=null) {
		ActivityIndicatorController.StartActivityIndicator( requestingController, true );
		
		SingletonBehaviour<ResourceUpdateController>.Instance.SyncCreatedResources(
			(data) => {
				PurchaseManager.HealTroops(
					troops,
					usePoints,
					useEnergy,
					(response) => {
						ActivityIndicatorController.StopActivityIndicator( requestingController );
						onComplete?.Invoke();
					},
					KrakenUtility.GetDefaultFailureCallback(requesting: requestingController, extraCallback: onFailure),
					retry: true
				);
			},
			KrakenUtility.GetDefaultFailureCallback(requesting: requestingController, extraCallback: onFailure),
			resetScheduledSync: true
		);
	}
	
	public static void HealingSpeedup(GameObject requestingController, HealingTimerTracker tracker) {
		ulong troopCount = 0;
		// Unlike the training speedup, this count sums amounts across all healing entries.
		foreach (TroopHealing healing in Singleton<TroopStore>.Instance.troopHealings.Values) {
			troopCount += healing.amount;
		}
		
		if (troopCount > 0) {
			string subject = string.Format("Finish healing {0} {1}", troopCount, troopCount > 1 ? "Troops" : "Troop");
			
			AbstractPointsService.OperationContinueCallback continueCallback = () => {
				ToastType[] toastExceptions = new ToastType[] { ToastType.TroopHealingComplete };
				AbstractPointsService.BeginToastBlocks( toastExceptions );
				
				PointsManager.BuyTroopHealingSpeedup(
					AbstractPointsService.PointsOperationSuccessRemoteCallback( requestingController, () => AudioController.Instance.PlayInterfaceSpeedupCompleted("troop_healing"), "troop_healing", toastExceptions ),
					AbstractPointsService.OperationFailureRemoteCallback( requestingController, null, toastExceptions )
				);
			};
			
			AbstractPointsService.ConfirmPoints( requestingController, tracker.GetSpeedupCost(), "Speed Up", subject, continueCallback );
		} else {
			KrakenScreenController.Instance.ShowAlertModal( "Empty Hospitals", "None of your troops are injured!" );
		}
	}
	
	public static void HealingSpeedupToken(GameObject requestingController, HealingTimerTracker tracker, int itemId, int amount, AbstractPointsService.OperationContinueCallback continueCallback = null) {
		// Does nothing when the tracker is already cleaned, matching TrainingSpeedupToken.
		if (tracker.State != TimerState.STATE_CLEANED) {
			ulong troopCount = 0;
			foreach (TroopHealing healing in Singleton<TroopStore>.Instance.troopHealings.Values) {
				troopCount += healing.amount;
			}
			
			if (troopCount > 0) {
				ActivityIndicatorController.StartActivityIndicator( requestingController, true );
				
				ToastType[] toastExceptions = new ToastType[] { ToastType.TroopHealingComplete };
				AbstractPointsService.BeginToastBlocks( toastExceptions );
				
				ItemManager.SpeedupTroopHealing(
					itemId,
					amount,
					AbstractPointsService.PointsOperationSuccessRemoteCallback(requestingController, continueCallback, "troop_healing", toastExceptions),
					AbstractPointsService.OperationFailureRemoteCallback(requestingController, null, toastExceptions),
					true
				);
			} else {
				KrakenScreenController.Instance.ShowAlertModal( "Empty Hospitals", "None of your troops are injured!" );
			}
		}
	}
	
	public static TroopStats GetTroopStats(Troop troop) {
		// The LEVEL_UNLOCK query starts from 0, and the result is clamped to at least 1. A troop
		// with no unlock modifiers therefore uses stats[1].
		int level = (int) Singleton<AttributeStore>.Instance.QuerySingleIndexed( AttributeType.LEVEL_UNLOCK, 0, AttributeContext.NONE, AttributeTarget.TROOPS, AttributeModifier.ALL, AttributeTarget.PER_TROOP, troop.id );
		level = Mathf.Max( level, 1 );
		
		TroopStats stats = troop.stats[level];
		return stats;
	}
	
	public static float GetTroopAttribute(Troop troop, AttributeType attribute, float amount, AttributeContext context = AttributeContext.NONE, List<int> heroTypes=null, IndexedAttributeTarget[] indexedTargets=null, int? biome=null) {
		AttributeTarget target = AttributeTarget.TROOPS;
		TroopStats stats = GetTroopStats( troop );
		float baseStat = 0f;
		
		// Only these four attributes have a base stat. For any other attribute baseStat stays 0,
		// so amount times baseStat is 0.
		if (attribute == AttributeType.ATTACK) {
			baseStat = stats.attack;
		} else if (attribute == AttributeType.DEFENCE) {
			baseStat = stats.defence;
		} else if (attribute == AttributeType.LOAD) {
			baseStat = stats.load;
		} else if (attribute == AttributeType.MARCH_SPEED) {
			baseStat = stats.marchSpeed;
		}
		
		// Querying from a base of 1 and subtracting 1 leaves only the modifier fraction. For
		// example, a query result of 1.2 gives allModifier 0.2.
		float allModifier = Singleton<AttributeStore>.Instance.Query(attribute, 1f, context, AttributeTarget.TROOPS, AttributeModifier.ALL, heroTypes, indexedTargets) - 1f;
		float abilityPowerBonus = Singleton<AttributeStore>.Instance.QuerySingleIndexed(AttributeType.ABILITY_POWER, 1f, AttributeContext.NONE, AttributeTarget.TROOPS, AttributeModifier.ALL, AttributeTarget.PER_TROOP, troop.id) - 1f;
		
		// Ability power scales both the troop's own BONUS ability and its AFFIX ability, each
		// through ApplyBonus on a zero base.
		float bonusBonus = abilityPowerBonus * AttributeUtility.DATA_PERCENTAGE_BASE;
		float bonus = AttributeUtility.ApplyBonus(stats.GetAbility(attribute, context, AttributeModifier.BONUS, biome), 0f, bonusBonus);
		
		float affixBonus = abilityPowerBonus * AttributeUtility.DATA_PERCENTAGE_BASE;
		float affix = AttributeUtility.ApplyBonus(stats.GetAbility(attribute, context, AttributeModifier.AFFIX, biome), 0f, affixBonus);
		
		// The troop's own bonus and the converted global modifier are added into one percentage,
		// which ApplyBonus applies to amount times baseStat along with amount times affix.
		float percentBonus = bonus + allModifier * AttributeUtility.DATA_PERCENTAGE_BASE;
		
		float adjustedStat = AttributeUtility.ApplyBonus(amount * baseStat, 0f, percentBonus, amount * affix);
		
		return adjustedStat;
	}
	
	public static float GetTroopAttributeSingle(Troop troop, AttributeType attribute, float amount=1, AttributeContext context = AttributeContext.NONE, List<int> heroTypes=null, int? biome=null) {
		// Wraps the troop id as a PER_TROOP indexed target so the attribute query includes
		// modifiers aimed at this troop.
		IndexedAttributeTarget[] indexedTargets = {
			new IndexedAttributeTarget {
				target = AttributeTarget.PER_TROOP,
				index = troop.id
			}
		};
		
		return GetTroopAttribute(troop, attribute, amount, context, heroTypes, indexedTargets, biome);
	}
}
