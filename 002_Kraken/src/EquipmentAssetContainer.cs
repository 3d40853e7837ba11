/*
 * Maps 1-based rarity ids to colors, light colors and asset name strings entered as parallel
 * inspector arrays, and builds a background sprite name from the asset string.
 */
using JALMELIO.Extension;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EquipmentAssetContainer : ScriptableObject
{
    public Color[] rarityColors;
    public Color[] rarityColorsLight;
    public string[] rarityAssetStrings;
    private readonly Dictionary<int, Color> rarityColorById = new Dictionary<int, Color>();
    private readonly Dictionary<int, Color> rarityColorLightById = new Dictionary<int, Color>();
    private readonly Dictionary<int, string> rarityAssetStringById = new Dictionary<int, string>();

    /// <summary>
    /// Array slot i is stored under id i+1, so rarityColors[0] answers rarity 1. The three arrays
    /// are indexed separately and may differ in length.
    /// </summary>
    void OnEnable()
    {
        for(int index = 1; index <= rarityColors.Length; ++index)
        {
            rarityColorById.Add(index, rarityColors[index-1]);
        }

        for (int index = 1; index <= rarityColorsLight.Length; ++index)
        {
            rarityColorLightById.Add(index, rarityColorsLight[index - 1]);
        }

        for(int index = 1; index <= rarityAssetStrings.Length; ++index)
        {
            rarityAssetStringById.Add(index, rarityAssetStrings[index - 1]);
        }
    }

    /// <summary>
    /// On a miss, TryGetValue writes default(Color) with all channels zero, so an unknown rarity
    /// yields transparent black rather than the initial Color.black.
    /// </summary>
    public Color GetRarityColor(int rarity, bool light = false)
    {
        Color color = Color.black;

        if(!light)
        {
            rarityColorById.TryGetValue(rarity, out color);
        }
        else
        {
            rarityColorLightById.TryGetValue(rarity, out color);
        }

        return color;
    }

    public string GetRarityAssetString(int rarity)
    {
        return rarityAssetStringById.GetValueOrDefault(rarity, string.Empty);
    }

    /// <summary>
    /// Appends "_Selection_BG" to the rarity asset string; for example, "Gold" gives
    /// "Gold_Selection_BG".
    /// </summary>
    public string GetRarityBackgroundAssetString(int rarity)
    {
        var equipmentSprite = GetRarityAssetString(rarity);
        return string.Format("{0}_Selection_BG", equipmentSprite);
    }
}
