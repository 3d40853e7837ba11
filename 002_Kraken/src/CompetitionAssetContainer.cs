/*
 * Supplies sprite sets for competition reward tiers, with one array entry per tier for fixed
 * rewards and one per tier for leaderboard rewards, plus icons for a completed tier.
 */
using System;
using UnityEngine;

[Serializable]
public class CompetitionAssetContainer : ScriptableObject
{
    [Serializable]
    public class FixedRewardLevel
    {
        public Sprite icon;
        public Sprite calloutIcon;
        public Sprite background;
        public Sprite hudIcon;
    }

    [Serializable]
    public class LeaderboardRewardLevel
    {
        public Sprite icon;
        public Sprite background;
        public Sprite gradient;
        public Sprite rankIcon;
        public Sprite leaderboardIcon;
        public Sprite hudIcon;
    }

    public FixedRewardLevel[] fixedRewardLevels;
    public LeaderboardRewardLevel[] leaderboardRewardLevels;

    public Sprite completedTierCalloutIcon;
    public Sprite completedTierIcon;

    /// <summary>
    /// Both getters clamp the level into the array's range, so out-of-range levels reuse the
    /// nearest end: with four entries, level -2 gives entry 0 and level 9 gives entry 3.
    /// </summary>
    public LeaderboardRewardLevel GetLeaderboardRewardLevel(int level)
    {
        level = Mathf.Clamp(level, 0, leaderboardRewardLevels.Length - 1);
        return leaderboardRewardLevels[level];
    }

    public FixedRewardLevel GetFixedRewardLevel(int level)
    {
        level = Mathf.Clamp(level, 0, fixedRewardLevels.Length - 1);
        return fixedRewardLevels[level];
    }
}
