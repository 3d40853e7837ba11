/*
 * Fills a dragon's name, icon, level and XP display from a UserHero. Each widget is optional and
 * skipped when unassigned. XP is measured from the current level's start. Example: start 100, end
 * 250 and experience 160 show "XP: 60/150" and a bar of 60 out of 150. With no level end, the text
 * reads "MAX" and the bar is set full at 1 of 1.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DragonXpController : MonoBehaviour {
	public TextMeshProUGUI nameText;
    public Image icon;
	public TextMeshProUGUI levelText;
	public TextMeshProUGUI xpText;
	public ProgressBarStyleController progressBar;

    public void Setup (UserHero userHero, string namePrefix = ""){
		if (nameText != null) {
			nameText.text = namePrefix + userHero.HeroRank.name;
		}
        if (icon != null) {
			// The icon loads asynchronously, keyed to this component. A null result leaves the
			// previous sprite in place.
			AssetStore.Instance.GetAssetAsync<Sprite> (this, AssetStore.GetAssetName (AssetChannel.Dragon, "List", userHero.HeroRank.displayedAsset, null), dragonIcon => {
                if (dragonIcon != null) {
                    icon.sprite = dragonIcon;
                }
            });
        }
		if (levelText != null) {
			levelText.text =  string.Format ("Lv {0}", userHero.level);
        }

		if (xpText != null) {
			if(userHero.LevelExperienceEnd != null) {
				xpText.text = string.Format ("XP: {0}/{1}", userHero.experience - userHero.levelExperienceStart, userHero.levelExperienceEnd - userHero.levelExperienceStart);
			}else{ 
				xpText.text = "MAX";
            }
		}
        
        if (progressBar != null) {
			if(userHero.levelExperienceEnd != null) {
				progressBar.Setup (userHero.levelExperienceEnd.Value - userHero.levelExperienceStart);
				progressBar.SetProgress (userHero.experience - userHero.levelExperienceStart);
            } else {
                progressBar.Setup(1);
                progressBar.SetProgress(1);
            }
        }
    }
}
