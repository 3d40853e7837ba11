using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Item texts: the name of each rarity, indexed by rarity.
/// </summary>
[Serializable]
public class ItemStringContainer : ScriptableObject
{
	public List<string> rarityStrings = new List<string> { "Common", "Uncommon", "Rare", "Epic", "Legendary" };

	public string GetRarityString(int rarity)
	{
		if (rarityStrings != null && rarity >= 0 && rarity < rarityStrings.Count && !string.IsNullOrEmpty(rarityStrings[rarity]))
		{
			return rarityStrings[rarity];
		}
		return string.Format("Rarity {0}", rarity);
	}
}
