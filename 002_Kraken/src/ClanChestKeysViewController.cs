/*
 * Shows keys toward a clan chest on a bar whose total is the configured keys per chest; progress
 * stays unset when stats are null.
 */
using UnityEngine;
using UnityEngine.UI;
using JALMELIO;

public class ClanChestKeysViewController : Tacticsoft.TableViewCell {
	[Header("Info")]
	public ProgressBarStyleController progressBarStyle;

	public void Setup(ClanChestRewardStats stats) {
		progressBarStyle.Setup(Singleton<ConfigStore>.Instance.keysForClanChest);

		if (stats != null) {
			progressBarStyle.SetProgress(stats.keys);
		}
	}
}
