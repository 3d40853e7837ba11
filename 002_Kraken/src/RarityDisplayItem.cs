/*
 * Labels one rarity with its localized name, tinted in that rarity's color, and clears the icon
 * sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class RarityDisplayItem : MonoBehaviour
{
	public Image icon;
	public Text name;
	public void Setup(int rarity)
	{
		icon.sprite = null;
		name.text = SingletonBehaviour<StringContainerController>.Instance.itemStringContainer.GetRarityString(rarity);
		name.color = SingletonBehaviour<AssetContainerController>.Instance.equipmentAsset.GetRarityColor(rarity, false);
	}
}
