/*
 * Tells where one scheduled run of a competition stands in time and which rewards apply to it.
 * Every date is an int timestamp converted by KrakenUtility.TimestampToDateTime. The live checks
 * compare it with TimeSyncStore's current server time, while the was...OnLastUpdate checks compare
 * it with modelUpdateTime, which is captured once in the constructor. Comparing the two forms
 * shows whether a boundary was crossed since this object was built.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public class CompetitionInstance
{
    public int instanceId;
    public CompetitionSchedule schedule;
    public Competition competition;
    public int visibleStartDate;
    public int visibleEndDate;
    public int progressionStartDate;
    public int progressionEndDate;
    public int rewardStartDate;
    public int rewardEndDate;
    public int cooldownEndDate;
    public int lastUpdatedDate;

    /// <summary>
    /// Server time at construction. Nothing here changes it afterwards, so the was... properties
    /// describe the state at that moment.
    /// </summary>
    public System.DateTime modelUpdateTime;

    public CompetitionInstance()
    {
        this.modelUpdateTime = Singleton<TimeSyncStore>.Instance.CurrentServerTimeThreadSafe;
    }

    /// <summary>
    /// True only inside the visible window, with both ends inclusive.
    /// </summary>
    public bool visible
    {
        get
        {
            TimeSyncStore timeStore = Singleton<TimeSyncStore>.Instance;
            DateTime now = timeStore.CurrentServerTime;
            DateTime visibleStartTime = KrakenUtility.TimestampToDateTime(this.visibleStartDate);
            DateTime visibleEndTime = KrakenUtility.TimestampToDateTime(this.visibleEndDate);
            return ( now >= visibleStartTime && now <= visibleEndTime );
        }
    }

    /// <summary>
    /// Measured to the progression start; timeToEnd uses the progression end and timeToExpire the
    /// reward end.
    /// </summary>
    public TimeSpan timeToStart()
    {
        TimeSyncStore timeStore = Singleton<TimeSyncStore>.Instance;
        return timeStore.TimeRemained(progressionStartDate);
    }

    public TimeSpan timeToEnd()
    {
        TimeSyncStore timeStore = Singleton<TimeSyncStore>.Instance;
        return timeStore.TimeRemained(progressionEndDate);
    }

    public TimeSpan timeToExpire()
    {
        TimeSyncStore timeStore = Singleton<TimeSyncStore>.Instance;
        return timeStore.TimeRemained(rewardEndDate);
    }

    public bool started
    {
        get
        {
            TimeSyncStore timeStore = Singleton<TimeSyncStore>.Instance;
            DateTime now = timeStore.CurrentServerTime;
            DateTime progressionStartTime = KrakenUtility.TimestampToDateTime(this.progressionStartDate);
            return (now >= progressionStartTime);
        }
    }

    /// <summary>
    /// ended and completed use the same test: the current time has reached the progression end.
    /// </summary>
    public bool ended
    {
        get
        {
            TimeSyncStore timeStore = Singleton<TimeSyncStore>.Instance;
            DateTime now = timeStore.CurrentServerTime;
            DateTime progressionEndTime = KrakenUtility.TimestampToDateTime(this.progressionEndDate);
            return (now >= progressionEndTime);
        }
    }

    public bool wasStartedOnLastUpdate
    {
        get
        {
            DateTime progressionStartTime = KrakenUtility.TimestampToDateTime(this.progressionStartDate);
            return (this.modelUpdateTime >= progressionStartTime);
        }
    }

    public bool completed
    {
        get
        {
            TimeSyncStore timeStore = Singleton<TimeSyncStore>.Instance;
            DateTime now = timeStore.CurrentServerTime;
            DateTime progressionEndTime = KrakenUtility.TimestampToDateTime(this.progressionEndDate);
            return (now >= progressionEndTime);
        }
    }

    public bool wasCompletedOnLastUpdate
    {
        get
        {
            DateTime progressionEndTime = KrakenUtility.TimestampToDateTime(this.progressionEndDate);
            return (this.modelUpdateTime >= progressionEndTime);
        }
    }

    /// <summary>
    /// Expiry is tied to the reward end rather than the progression end.
    /// </summary>
    public bool expired
    {
        get
        {
            DateTime now = Singleton<TimeSyncStore>.Instance.CurrentServerTime;
            DateTime rewardEndTime = KrakenUtility.TimestampToDateTime(this.rewardEndDate);
            return (now >= rewardEndTime);
        }
    }

    public bool wasExpiredOnLastUpdate
    {
        get
        {
            DateTime rewardEndTime = KrakenUtility.TimestampToDateTime(this.rewardEndDate);
            return (this.modelUpdateTime >= rewardEndTime);
        }
    }

    /// <summary>
    /// The answer depends only on the given record's uncollected levels, not on this instance.
    /// </summary>
    public bool HasRewardsPending(UserCompetition userCompetition)
    {
        return userCompetition.uncollectedLevels.Count > 0;
    }

    /// <summary>
    /// Splits the rewards of progress's class into score tiers and rank tiers. Other threshold
    /// types are dropped, and an unknown class leaves both lists empty and the max at 0. Example:
    /// score thresholds 500, 100, 250 come out as 100, 250, 500 with maxFixedTierScore 500, while
    /// rank thresholds 1, 10, 3 come out as 10, 3, 1. Both lists are cleared first, so callers can
    /// reuse them.
    /// </summary>
    public void GetCompetitionRewardTiers(UserCompetition progress, out int maxFixedTierScore, List<CompetitionReward> fixedTiers, List<CompetitionReward> leaderboardTiers)
    {
        fixedTiers.Clear();
        leaderboardTiers.Clear();

        // Starting at zero means the max never goes below 0, even with no score tiers.
        maxFixedTierScore = 0;

        if (this.competition.rewards.ContainsKey(progress.classId))
        {
            foreach (CompetitionReward cr in this.competition.rewards[progress.classId])
            {
                if (cr.thresholdType == CompetitionRewardThresholdType.SCORE_ABSOLUTE)
                {
                    fixedTiers.Add(cr);

                    if (cr.thresholdMin > maxFixedTierScore)
                        maxFixedTierScore = cr.thresholdMin;
                }
                else if (cr.thresholdType == CompetitionRewardThresholdType.RANK)
                {
                    leaderboardTiers.Add(cr);
                }
            }
        }

        fixedTiers.Sort((CompetitionReward x, CompetitionReward y) => { return x.thresholdMin.CompareTo(y.thresholdMin); });
        leaderboardTiers.Sort((CompetitionReward x, CompetitionReward y) => { return y.thresholdMin.CompareTo(x.thresholdMin); });
    }

    /// <summary>
    /// Returns the first reward of the class whose level matches, or null when the class is absent
    /// or no level matches.
    /// </summary>
    public CompetitionReward GetCompetitionReward(int classId, int level)
    {
        List<CompetitionReward> classCompetitionRewards;
        if (this.competition.rewards.TryGetValue(classId, out classCompetitionRewards))
        {
            foreach (CompetitionReward compReward in classCompetitionRewards)
            {
                if (compReward.level == level)
                {
                    return compReward;
                }
            }
        }
        return null;
    }
}
