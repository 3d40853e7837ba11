/*
 * Picks a troop's animator controller by troop id and level, or one shared asset when device
 * config turns unique displays off, and loads it asynchronously.
 */
using UnityEngine;

public class RealmTroopAnimator : RealmCombatCharacterAnimator {

	public void SetupAnimator(int troopId, int level) {
		var troopDisplay = Singleton<ConfigStore>.Instance.DeviceConfig.realmTroopDisplay;

		string assetName;
		// A missing display config falls back to the unique per-troop asset.
		if (troopDisplay == null || troopDisplay.showUnique) {
			assetName = assetStore.GetAssetName(AssetChannel.RealmTroop, troopId, level);
		} else {
			assetName = troopDisplay.commonDisplayedAsset;
		}
		// The controller is applied in the callback, so the old animator stays until the load
		// finishes.
		assetStore.GetAssetAsync<RuntimeAnimatorController>(this, assetName, (animatorController) => {
			SetupAnimator(animatorController);
		});

	}
}
