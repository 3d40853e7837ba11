/*
 * Fills a chest section header. For the monster section it shows the chest count against the slot
 * limit from the attribute store; otherwise both texts are blanked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClanChestHeaderController : Tacticsoft.TableViewCell {
	public TextMeshProUGUI headerText;
	public TextMeshProUGUI chestCount;

	public void Setup(bool isMonsterChest, int monsterChestCount, int clanChestCount) {
		if (isMonsterChest) {
			var monsterChestSlots = Singleton<AttributeStore>.Instance.GetValueForAttributeKey(AttributeKey.CLAN_CHEST_SLOTS_ADDITION, true);
	        // n0 gives group separators and no decimals, and the slot limit is truncated by the
	        // int cast. For example, 3 chests and 5.0 slots show "3/5".
	        chestCount.text = string.Format("{0:n0}/{1:n0}", monsterChestCount, (int)monsterChestSlots);
		} else {
			headerText.text = string.Empty;
			chestCount.text = string.Empty;
		}

	}
}
