using UnityEngine;
using UnityEngine.UI;
using JALMELIO;

public class ClanChestExperienceViewController : Tacticsoft.TableViewCell {
	[Header("Info")]
	public Text nextLevelInfo;
	public ProgressBarStyleController progressBarStyle;

	/// <summary>
	/// Nothing changes for null stats; a null levelExperienceEnd means max level.
	/// </summary>
	public void Setup(ClanChestRewardStats stats) {
		if (stats != null) {
			if (stats.levelExperienceEnd != null) {
				nextLevelInfo.text = "Next level: " + (stats.level + 1);
				// The bar total is the span from levelExperienceStart to the end value, and
				// progress is measured from levelExperienceStart.
				progressBarStyle.Setup((int) (stats.levelExperienceEnd - stats.levelExperienceStart));
				progressBarStyle.SetProgress(stats.experience - stats.levelExperienceStart);
			} else {
				nextLevelInfo.text = "Level " + stats.level;
				
				progressBarStyle.SetRemainder(0f);
				progressBarStyle.SetTextOverride("Max level!");
			}
		}
	}
}
