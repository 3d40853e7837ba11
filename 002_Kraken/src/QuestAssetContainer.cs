/*
 * Resolves quest icon sprites by asset name, indexing the inspector array by each sprite's own
 * name when the asset is enabled.
 */
using System.Collections.Generic;
using JALMELIO.Extension;
using UnityEngine;

public class QuestAssetContainer : ScriptableObject
{
    public const string DEFAULT_BACKGROUND_ASSET_NAME = "Default";

    public Sprite[] questIcons;
    public Sprite defaultQuestIcon;

    private Dictionary<string, Sprite> iconsByName = new Dictionary<string, Sprite>();

    private void OnEnable()
    {
        foreach(var icon in questIcons)
        {
            // Add throws if two icons in questIcons share a name.
            iconsByName.Add(icon.name, icon);
        }
    }

    /// <summary>
    /// Unknown names fall back to defaultQuestIcon, as do names mapped to a missing sprite.
    /// </summary>
    public Sprite GetQuestIcon(string assetName)
    {
        Sprite icon = null;
        iconsByName.TryGetValue(assetName, out icon);

        if(icon == null)
        {
            icon = defaultQuestIcon;
        }
        
        return icon;
    }
}
