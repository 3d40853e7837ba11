/*
 * Holds one tier of one hero type as loaded from the tech tree, with its costs, level cap,
 * per-attribute curves and relic slots, and looks tiers up in TechTreeStore by hero type and tier
 * number.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class HeroTier
{
    public int heroType;
    public int heroTier;
    public string name;
    public int biome;
    public string displayedAsset;
    public int levelCurveId;
    public int maxLevel;
    public int costTime;
    public int costRes1;
    public int costRes2;
    public int costRes3;
    public int costRes4;
    public int costPoints;
    public bool active;

    // attribute curves:
    public Dictionary<string, HeroTierLevelAttribute> attributeCurves;

    // relic slots:
    public Dictionary<int, HeroTierRelicSlot> relicSlots;

    /// <summary>
    /// Returns HeroTier object or null if not in data
    /// </summary>
    /// <param name="heroType">headtype</param>
    /// <param name="heroTier">hero tier</param>
    /// <returns></returns>
    public static HeroTier GetHeroTier(int heroType, int heroTier)
    {
        Dictionary<int, HeroTier> rankToValueMap = null;

        // Two-level lookup in techTree.heroTiers, first by hero type and then by tier; a missing
        // or null entry at either level gives null. PrerequisiteSet uses tier 1 of a hero type to
        // get the hero's name.
        if (!Singleton<TechTreeStore>.
          Instance.techTree.heroTiers.
          TryGetValue(heroType, out rankToValueMap) || rankToValueMap == null)
        {
            return null;
        }

        HeroTier heroTierObject = null;
        if (!rankToValueMap.
            TryGetValue(heroTier, out heroTierObject) || heroTierObject == null)
        {
            return null;
        }

        return heroTierObject;
    }
}
