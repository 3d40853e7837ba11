/*
 * Top cell of the clan chest list: shows level, key progress and experience progress, and loads a
 * chest model into chestTransform. After the model arrives, and whenever the rect resizes, the
 * model's materials get projection settings from the shared UI projection camera. Setup clears
 * assets queried for this cell before it requests a new prefab, and Clean clears them again before
 * the base cleanup. Null stats are logged but tolerated, and every displayed value then falls back
 * to 0 with the default chest.
 */
using UnityEngine;
using UnityEngine.UI;
using JALMELIO;
using JALMELIO.Extension;
using TMPro;

public class ClanChestStatsViewController : Tacticsoft.TableViewCell {
	[Header("Info")]
	public Text levelText;
	public Transform chestTransform;

	public ProgressBarStyleController keysProgressBar;
	public TextMeshProUGUI keysAmountText;

	public ProgressBarStyleController xpProgressBar;
	public Text xpAmountText;

	private GameObject chestInstance;
	private SkinnedMeshRenderer[] skinnedMeshRenderers;
	private float targetPositionX;
	private bool targetPositionUpdated;

	public void ShowInfo() {
		KrakenScreenController.Instance.ShowModal<ClanChestInfoModalController>();
	}

	private void UpdateProjectionMatrixForChestPrefabs(bool overridePosition = false) {
		if (chestTransform == null) { // Happens in ProjectionCameraTest.cs
			return;
		}

		// The X position is read from chestTransform only on the first call, or when
		// overridePosition is set by a resize. Other calls reuse the cached X but read the current
		// Z.
		if (!targetPositionUpdated || overridePosition) {
			targetPositionX = chestTransform.position.x;
			targetPositionUpdated = true;
		}

		// Y is fixed at 0 regardless of where chestTransform sits.
		var position = new Vector3(targetPositionX, 0, chestTransform.position.z);
		if (skinnedMeshRenderers != null) {
			foreach (var skinnedMeshRenderer in skinnedMeshRenderers) {
				if (skinnedMeshRenderer != null && skinnedMeshRenderer.materials != null) {
					SingletonBehaviour<UIProjectionCameraController>.Instance.SetupProjectionMatrixForMaterials(skinnedMeshRenderer.materials, position, Color.white);
				}
			}
		}
	}

	private void ChestPrefabCallback(GameObject chestPrefab) {
		// Earlier chest models under the mount are destroyed before the new one is added, so
		// repeated Setup calls don't stack models.
		foreach (Transform child in chestTransform) {
			Destroy(child.gameObject);
		}
		chestInstance = Instantiate(chestPrefab);
		chestInstance.transform.localScale = chestTransform.localScale;
		chestInstance.transform.SetParent(chestTransform, true);
		// Zeroing localPosition after parenting centres the model on the mount, whatever its world
		// position was.
		chestInstance.transform.localPosition = Vector3.zero;

		// The renderers are cached here, so a resize can reapply the projection without searching
		// the model again.
		skinnedMeshRenderers = chestInstance.GetComponentsInChildren<SkinnedMeshRenderer>();
		UpdateProjectionMatrixForChestPrefabs();
	}

	protected void OnRectTransformDimensionsChange() {
		UpdateProjectionMatrixForChestPrefabs(true);
	}

	public void Setup(ClanChestRewardStats stats) {
		AssetStore.Instance.ClearQueriedAssets(this);

		if (stats == null) {
			Debug.LogError("ClanChestStatsViewController.Setup: stats is null");
		}
		var level = stats != null ? stats.level : 0;
		levelText.text = string.Format("Level {0}", level);

		if (stats != null) {
			if (!string.IsNullOrEmpty(stats.displayedAsset)) {
				AssetStore.Instance.GetChestPrefabAsync(this, stats.displayedAsset, ChestPrefabCallback);
			} else {
				AssetStore.Instance.GetDefaultChestPrefab(this, ChestPrefabCallback);
			}
		} else {
			AssetStore.Instance.GetDefaultChestPrefab(this, ChestPrefabCallback);
		}

		var keys = stats != null ? stats.keys : 0;
		var keysForClanChest = Singleton<ConfigStore>.Instance.keysForClanChest;
		keysProgressBar.Setup(keysForClanChest);
		keysProgressBar.SetProgress(keys);
		// Current keys use the truncating formatter, while the total uses the normal one.
		keysAmountText.text = string.Format("{0}/{1}", KrakenUtility.FormatTruncatedDecimal(keys, true, true), KrakenUtility.FormatDecimal(keysForClanChest, true, true));

		var experience = stats != null ? stats.experience : 0;
		var levelExperienceStart = stats != null ? stats.levelExperienceStart : 0;
		// With null stats this becomes 0, not null, so the first branch runs with a zero-length
		// bar.
		var levelExperienceEnd = stats != null ? stats.levelExperienceEnd : 0;
		if (levelExperienceEnd != null) {
			// The bar covers only the current level. With start 1000, end 1500 and experience
			// 1200, the total is 500 and progress is 200, while the text shows experience against
			// the end value (1200/1500).
			xpProgressBar.Setup((float) (levelExperienceEnd.Value - levelExperienceStart));
			xpProgressBar.SetProgress(experience - levelExperienceStart);
			xpAmountText.text = string.Format("XP: {0}/{1}", KrakenUtility.FormatDecimal(experience, true, true), KrakenUtility.FormatDecimal((long) levelExperienceEnd, true, true));
		} else {
			// With no end value the level is maxed, and the total and progress are both set to
			// experience.
			xpProgressBar.Setup(experience);
			xpProgressBar.SetProgress(experience);
			xpAmountText.text = "XP: MAX!";
		}
	}

	public override void Clean() {
		AssetStore.Instance.ClearQueriedAssets(this);
		base.Clean();
	}
}
