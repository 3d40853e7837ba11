/*
 * Land PvE data, with a default for its corpse asset name.
 */
using System;

[Serializable]
public class LandPve : AbstractPve
{
    public int landId;
    public int landPveIndex;
    public int landPveMaxIndex;
    public string displayedCorpseAsset;
    public int biomeId;

    public string GetCorpseAssetName()
    {
        // Only null falls back to the default name; an empty string is returned unchanged.
        return displayedCorpseAsset == null ?
          "GoblinRubble1"
          : displayedCorpseAsset;
    }
}
