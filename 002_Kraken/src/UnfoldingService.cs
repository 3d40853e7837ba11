/*
 * Reads the player's unfolding levels to gate features, and explains a locked feature by showing
 * its first unmet prerequisite. Levels come from UnfoldingStore, and prerequisites come from the
 * TechTreeStore unfoldings for the same step.
 */
using System.Collections.Generic;

using UnityEngine;

using JALMELIO.Extension; // For GetValueOrDefault

public class UnfoldingService {
	/// <summary>
	/// Returns false when the store has no unfoldings loaded. For example, a stored level of 2
	/// satisfies a request for level 1 but not one for level 3.
	/// </summary>
	public static bool IsUnfolded(UnfoldingStep key, int level = 1) {
		if (Singleton<UnfoldingStore> .Instance.userUnfoldings != null) {
			int unfoldingLevel = Singleton<UnfoldingStore> .Instance.userUnfoldings.GetValueOrDefault(key, 0);
			return unfoldingLevel >= level;
		} else {
			return false;
		}
	}
	
	public static void ShowMissingUnfoldingModal(UnfoldingStep key, int level = 1) {
		string title;
		// Only the GROUP step gets its own title; every other step uses a generic one.
		if (key == UnfoldingStep.GROUP) {
			title = "Cannot join or create clan!";
		} else {
			title = "Ooops";
		}
		
		// Like IsUnfolded, a key missing from userUnfoldings counts as level 0.
		int unfoldingLevel = Singleton<UnfoldingStore> .Instance.userUnfoldings.GetValueOrDefault(key, 0);
		// The modal is shown only when the player is below the requested level.
		if (unfoldingLevel < level) {
			PrerequisiteSet prerequisites = null;
			foreach (Unfolding unfolding in Singleton<TechTreeStore> .Instance.GetUnfoldings(key)) {
				// Picks the unfolding whose level exactly equals the requested level.
				if (level == unfolding.level) {
					prerequisites = unfolding.Prerequisites;
					break;
				}
			}
			
			if (!PrerequisiteSet.ArePrerequisitesMet(prerequisites, true)) {
				if (prerequisites.failureRequirementType == RequirementType.BUILDING) {
					Building building;
					// The failing requirement id is looked up first as a building count
					// requirement and then as a building level requirement. A match lets the alert
					// load that building's city prefab asynchronously, using the requirement
					// value.
					if ( Singleton<TechTreeStore> .Instance.BuildingsByCountRequirementId.TryGetValue(prerequisites.failureRequirementId, out building) ||
						Singleton<TechTreeStore> .Instance.BuildingsByLevelRequirementId.TryGetValue(prerequisites.failureRequirementId, out building) ) {
						KrakenScreenController.Instance.ShowAlertModalAsyncWithPrefab( title, string.Format("Missing Prerequisite:\n   {0}", prerequisites.failureMessage), (caller, OnPrefabUpdate) => {
							AssetStore.Instance.GetCityBuildingPrefabAsync(caller, building.id, prerequisites.failureRequirementValue, OnPrefabUpdate);
						});
					} else {
						Debug.LogError ( string.Format("No building found with requirementId {0}", prerequisites.failureRequirementId) );
					}
				} else {
					// Non-building requirements show the failure message as text only.
					KrakenScreenController.Instance.ShowAlertModalAsync( title, string.Format("Missing Prerequisite:\n   {0}", prerequisites.failureMessage) );
				}
			}
		}
	}
}
