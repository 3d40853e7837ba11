/*
 * Tracks an equipment entry's experience and level and uses the tech tree's level curve to price
 * the next level and decide on level-up or dispel.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class UserExperienceUnit
{
    public int id;
    public int experienceUnitId;
    public int experience;
    public int? experienceRequired;
    public int level;
    public ExperienceUnitLocation location;

    [JsonIgnore]
    public ExperienceUnit ExperienceUnit
    {
        get
        {
            ExperienceUnit experienceUnit;
            Singleton<TechTreeStore>.Instance.techTree.equipment.TryGetValue(experienceUnitId, out experienceUnit);
            return experienceUnit;
        }
    }

    public int ExperienceRequired()
    {
        // A stored requirement wins over the level curve.
        if (experienceRequired.HasValue)
            return experienceRequired.Value;

        if (this.ExperienceUnit != null &&
            this.ExperienceUnit.LevelCurve != null &&
            this.ExperienceUnit.LevelCurve.levels.ContainsKey(level + 1))
            return this.ExperienceUnit.LevelCurve.levels[level + 1].experienceCost;

        // With no next level known, int.MaxValue keeps the experience check in CanLevelUp from
        // passing.
        return int.MaxValue;
    }

    public bool CanLevelUp()
    {
        // E.g. level 3 on a five-level curve with no max level, cost 500 for level 4 and 600
        // experience gives true.
        return experience >= ExperienceRequired() &&
                (this.ExperienceUnit != null &&
                (!this.ExperienceUnit.maxLevel.HasValue || level < this.ExperienceUnit.maxLevel.Value) &&
                (this.ExperienceUnit.LevelCurve != null && level < this.ExperienceUnit.LevelCurve.levels.Count));
    }

    public bool CanDispel()
    {
        ExperienceUnit equip = ExperienceUnit;
        // A null value counts as 0, so any positive points or resource value allows a dispel.
        return (equip != null && ((equip.valuePoints ?? 0) > 0 ||
                                  (equip.valueRes1 ?? 0) > 0 ||
                                  (equip.valueRes2 ?? 0) > 0 ||
                                  (equip.valueRes3 ?? 0) > 0 ||
                                  (equip.valueRes4 ?? 0) > 0));
    }
}
