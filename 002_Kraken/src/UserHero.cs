/*
 * Holds a player's hero state and joins it with tech-tree data for tier, rank and level curve;
 * each is looked up again on every read and is null when the hero is inactive or the data is
 * missing. The checks for hatching, ranking up, tiering up and relics build on those lookups, and
 * IsActionable combines them with the hero store's progress timer. A separate extension class
 * orders heroes by the Sort modes, with each mode falling back to finer keys.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class UserHero
{
    // Hero that is in the tier 0 at all times (We will receive this from the server)
    public bool active;
    // Hero that is in the tier 0 but we will consider it unlocked until the user explicitly hatch it
    public bool unlocked;

    public int heroType;
    public int heroTier;
    public int heroRank;
    public int level;
    public long experience;

    public long levelExperienceStart;
    public long? levelExperienceEnd;

    public int shards;
    public int rankShardsStart;
    public int? rankShardsEnd;
    public int relicsFilled;
    public int? locationType;
    public int? locationId;

    public bool defending;
    public ulong rowVersion;

    public UserHero(int heroType, int heroTier, int heroRank, int level, bool active, long experience, long levelExperienceStart, long? levelExperienceEnd, int shards, int rankShardsStart, int? rankShardsEnd, int relicsFilled, int? locationType, int? locationId, bool defending, ulong rowVersion)
    {
        this.heroType = heroType;
        this.heroTier = heroTier;
        this.heroRank = heroRank;
        this.level = level;
        this.active = active;
        this.experience = experience;
        this.levelExperienceStart = levelExperienceStart;
        this.levelExperienceEnd = levelExperienceEnd;
        this.shards = shards;
        this.rankShardsStart = rankShardsStart;
        this.rankShardsEnd = rankShardsEnd;
        this.relicsFilled = relicsFilled;
        this.locationType = locationType;
        this.locationId = locationId;
        this.defending = defending;
        this.rowVersion = rowVersion;
    }

    /// <summary>
    /// Each constructor argument is read from the source; being value types and nullables, they
    /// share no state with it.
    /// </summary>
    public static UserHero DeepCopy(UserHero other)
    {
        return new UserHero(
            other.heroType,
            other.heroTier,
            other.heroRank,
            other.level,
            other.active,
            other.experience,
            other.levelExperienceStart,
            other.levelExperienceEnd,
            other.shards,
            other.rankShardsStart,
            other.rankShardsEnd,
            other.relicsFilled,
            other.locationType,
            other.locationId,
            other.defending,
            other.rowVersion
        );
    }

    // ------------------------------------------------------------------
    //
    // Fields from tech tree
    //
    // ------------------------------------------------------------------

    public HeroTier HeroTier
    {
        get
        {
            // Inactive heroes get no tech-tree tier, so LevelCurve, which goes through this
            // property, is null for them too.
            if (!active)
                return null;

            // Tiers are nested by hero type, then by tier number.
            Dictionary<int, HeroTier> tiersByType = Singleton<TechTreeStore>.Instance.techTree.heroTiers.GetValueOrNull(heroType);
            if (tiersByType == null)
                return null;

            HeroTier heroTier = null;
            // A missing entry and a null entry both come back as null.
            if (!tiersByType.TryGetValue(this.heroTier, out heroTier) || heroTier == null)
                return null;

            return heroTier;
        }
        // The empty private setter does nothing; the value is recomputed on every read.
        private set { }
    }

    public HeroLevelCurve LevelCurve
    {
        get
        {
            if (!active)
                return null;

            HeroTier heroTier = HeroTier;
            if (heroTier == null)
                return null;

            // The curve is found by the tier's levelCurveId, so a hero with no tier data has no
            // curve.
            HeroLevelCurve levelCurve = Singleton<TechTreeStore>.Instance.techTree.heroLevelCurves.GetValueOrNull(heroTier.levelCurveId);
            if (levelCurve == null)
                return null;

            return levelCurve;
        }
        private set { }
    }

    public HeroRank HeroRank
    {
        get
        {
            if (!active)
                return null;

            // Ranks are keyed by hero type, then by rank number, like tiers above.
            Dictionary<int, HeroRank> ranksByType = Singleton<TechTreeStore>.Instance.techTree.heroRanks.GetValueOrNull(heroType);
            if (ranksByType == null)
                return null;

            HeroRank heroRank = null;
            if (!ranksByType.TryGetValue(this.heroRank, out heroRank) || heroRank == null)
                return null;

            return heroRank;
        }
        private set { }
    }

    // ------------------------------------------------------------------
    //
    // Computed fields
    //
    // ------------------------------------------------------------------

    public long? LevelExperienceEnd
    {
        get
        {
            HeroLevelCurve levelCurve;
            HeroLevelCurveItem levelCurveItem;

            // A stored end wins; otherwise the cost comes from the curve entry for the next level,
            // e.g. level 4 reads entry 5.
            if (levelExperienceEnd == null)
            {
                levelCurve = LevelCurve;
                if (levelCurve == null)
                    return null;

                levelCurveItem = null;
                if (!levelCurve.levels.TryGetValue(level + 1, out levelCurveItem) || levelCurveItem == null)
                    return null;
                return levelCurveItem.experienceRequired;
            }
            else
            {
                return levelExperienceEnd;
            }
        }
        private set { }
    }

    /// <summary>
    /// A stored value wins; otherwise the rank's maximum shard count from the HeroRank data is
    /// used.
    /// </summary>
    public int? RankShardsEnd { get { return rankShardsEnd ?? global::HeroRank.GetMaxShardsForRank(heroType, heroRank); } private set { } }

    // ------------------------------------------------------------------
    //
    // Methods
    //
    // ------------------------------------------------------------------

    public bool IsRelicSlotFilled(int slotId)
    {
        // Slot n maps to bit n-1: slot 3 tests mask 4, so relicsFilled 5 (binary 101) reports it
        // filled, while slot 2 (mask 2) is empty.
        return (active && ((1 << (slotId - 1)) & relicsFilled) > 0);
    }

    public bool CanHatch()
    {
        // A hero needs to be unlocked in order to hatch
        if (active || !unlocked)
            return false;

        // Hatching needs enough shards to reach the rank's end count, e.g. 40 shards against an
        // end of 40 passes.
        int? currShardsEnd = RankShardsEnd;
        if (currShardsEnd == null)
            return false;
        return shards >= currShardsEnd.Value;
    }

    public bool CanRankUp()
    {
        // Ranking up uses the same shard test as hatching, but only for an active hero.
        if (!active)
            return false;

        int? currShardsEnd = RankShardsEnd;
        if (currShardsEnd == null)
            return false;
        return shards >= currShardsEnd.Value;
    }

    public bool CanTierUp()
    {
        if (!active)
            return false;

        Dictionary<int, HeroTier> tiersByType;
        if (!Singleton<TechTreeStore>.Instance.techTree.heroTiers.TryGetValue(heroType, out tiersByType) || tiersByType == null)
            return false;

        HeroTier nextTier = null;
        // A tier-up needs a next tier in the tech tree; the top tier fails here.
        if (!tiersByType.TryGetValue(heroTier + 1, out nextTier) || nextTier == null)
            return false;

        // Every relic slot of the current tier must be filled before the tier can rise.
        foreach (int slotId in this.HeroTier.relicSlots.Keys)
        {
            if (!IsRelicSlotFilled(slotId))
                return false;
        }

        return true;
    }

    public bool HasRelicToEquipOrCraft()
    {
        HeroTier heroTier = HeroTier;
        if (heroTier == null)
            return false;

        // Returns on the first slot whose wanted relic is owned or craftable.
        foreach (KeyValuePair<int, HeroTierRelicSlot> kvp in heroTier.relicSlots)
        {
            // The relic the slot wants
            DragonRelic relic = new DragonRelic(this, kvp.Value);
            if (relic.state == DragonRelic.State.OWNED || relic.state == DragonRelic.State.CRAFTABLE)
                return true;
        }

        return false;
    }

    public bool IsActionable()
    {
        // While a progress timer runs, tier-up and rank-up are not counted, but relics and
        // hatching still are.
        bool progressTimer = Singleton<HeroStore>.Instance.IsProgressTimerRunning();
        return (
            HasRelicToEquipOrCraft() ||
            (CanTierUp() && !progressTimer) ||
            (CanRankUp() && !progressTimer) ||
            CanHatch()
        );
    }

    public Dictionary<string, float> GetAttributes(bool includeAbilities = false)
    {
        // Attributes are computed from the hero's type, tier, rank, level and relic bits rather
        // than read from stored stats.
        return HeroService.DetermineHeroAttributes(heroType, heroTier, heroRank, level, relicsFilled, includeAbilities);
    }

    public bool IsMarching(MarchType marchType, int marchId)
    {
        // Null location fields compare unequal to any value, so a hero with no location is never
        // marching.
        return locationType == ((int)marchType) && locationId == marchId;
    }
    public bool IsDefendingCity()
    {
        // The player's user id serves as the city id for the occupy-city match.
        int cityId = UserStore.Instance.gameUser.userId;
        return (active && locationType == (int)MarchType.OCCUPY_CITY && locationId == cityId);
    }
    public bool IsAttackingLandPVE()
    {
        return (active && locationType == (int)MarchType.ATTACK_LAND_PVE && locationId != null);
    }

    public bool IsHome()
    {
        // Home and away are opposites only when both location fields are set or both are null; a
        // hero with just one of them set is neither.
        return (active && locationType == null && locationId == null);
    }

    public bool IsAway()
    {
        return (active && locationId != null && locationType != null);
    }

    // ------------------------------------------------------------------
    //
    // Static methods
    //
    // ------------------------------------------------------------------

    // Can be used for localized toast message
    public static bool IsOwned(UserHero hero)
    {
        // A null hero counts as not owned rather than throwing.
        return (hero != null && hero.active);
    }

    // Can be used for localized toast message
    public static bool CanSendHero(UserHero hero)
    {
        // Only an active hero at home can be sent, since IsHome also checks active.
        return hero != null && hero.IsHome();
    }

    /// <summary>
    /// Sort modes read by UserHeroSortExtension.Compare.
    /// </summary>
    public enum Sort
    {
        DEFAULT,
        HERO_TYPE,
        HERO_TIER,
        HERO_LEVEL
    }
}

public static class UserHeroSortExtension
{
    /// <summary>
    /// Unknown sort values fall back to the default ordering.
    /// </summary>
    public static int Compare(this UserHero.Sort sort, UserHero first, UserHero second)
    {
        switch (sort)
        {
            case UserHero.Sort.DEFAULT:
                return UserHero.Sort.DEFAULT.CompareByDefault(first, second);
            case UserHero.Sort.HERO_TYPE:
                return UserHero.Sort.HERO_TYPE.CompareByHeroType(first, second);
            case UserHero.Sort.HERO_TIER:
                return UserHero.Sort.HERO_TIER.CompareByHeroTier(first, second);
            case UserHero.Sort.HERO_LEVEL:
                return UserHero.Sort.HERO_LEVEL.CompareByHeroLevel(first, second);
            default:
                return UserHero.Sort.DEFAULT.CompareByDefault(first, second);
        }
    }

    private static int CompareByDefault(this UserHero.Sort order, UserHero first, UserHero second)
    {
        // bool.CompareTo ranks true above false, so at each step the hero that can hatch, is
        // active, can tier up or can rank up compares greater.
        int compareValue = first.CanHatch().CompareTo(second.CanHatch());
        if (compareValue != 0)
            return compareValue;

        // Compare if both of them are active then
        compareValue = first.active.CompareTo(second.active);
        if (compareValue != 0)
            return compareValue;

        // Determine if one of the first can tier up
        bool canTier1 = first.CanTierUp();
        bool canTier2 = second.CanTierUp();

        // If both of them can tier, we need to compare
        if (canTier1 && !canTier2)
            return 1;
        if (!canTier1 && canTier2)
            return -1;

        // Determine if one of the first can rank up
        bool canRank1 = first.CanRankUp();
        bool canRank2 = second.CanRankUp();

        // If both of them can rank, we need to compare
        if (canRank1 && !canRank2)
            return 1;
        if (!canRank1 && canRank2)
            return -1;

        // Determine which one of them has higher level
        return UserHero.Sort.HERO_LEVEL.CompareByHeroLevel(first, second);
    }

    private static int CompareByHeroType(this UserHero.Sort order, UserHero first, UserHero second)
    {
        // Last tie-breaker of the level and tier orders; equal types give 0.
        return first.heroType.CompareTo(second.heroType);
    }

    private static int CompareByHeroTier(this UserHero.Sort order, UserHero first, UserHero second)
    {
        // Order by hero tier first, second by hero rank, then by hero level, then lastly, by hero type
        int compareValue = first.heroTier.CompareTo(second.heroTier);
        // E.g. two tier-2 heroes of rank 3 fall through to level, then to type.
        if (compareValue == 0)
            compareValue = first.heroRank.CompareTo(second.heroRank);
        if (compareValue == 0)
            compareValue = UserHero.Sort.HERO_LEVEL.CompareByHeroLevel(first, second);

        return compareValue;
    }

    private static int CompareByHeroLevel(this UserHero.Sort order, UserHero first, UserHero second)
    {
        // Lower level compares less; equal levels are settled by hero type.
        int compareValue = first.level.CompareTo(second.level);
        if (compareValue == 0)
            compareValue = UserHero.Sort.HERO_TYPE.CompareByHeroType(first, second);
        return compareValue;
    }
}
