/*
 * Picks a dragon's animator controller by hero type and rank, or one shared asset when device
 * config turns unique displays off, and loads it asynchronously.
 */
using UnityEngine;

public class RealmDragonAnimator : RealmCombatCharacterAnimator {

	public void SetupAnimator(int heroType, int heroRank) {
		var dragonDisplay = Singleton<ConfigStore>.Instance.DeviceConfig.realmDragonDisplay;

		string assetName;
		// A missing display config falls back to the unique per-hero asset.
		if (dragonDisplay == null || dragonDisplay.showUnique) {
			assetName = assetStore.GetAssetName(AssetChannel.RealmDragon, heroType, heroRank);
		} else {
			assetName = dragonDisplay.commonDisplayedAsset;
		}
		// The controller is applied in the callback, so the character keeps its previous animator
		// until the load finishes.
		assetStore.GetAssetAsync<RuntimeAnimatorController>(this, assetName, (animatorController) => {
			SetupAnimator(animatorController);
		});
	}
}
