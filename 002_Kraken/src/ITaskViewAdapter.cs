using System;
using System.Collections.Generic;

/// <summary>
/// What a task card shows of a task (a competition, an event quest): art, title, timing, state,
/// progress against reward tiers and leaderboard standing, and its collect and details actions.
/// </summary>
public interface ITaskViewAdapter
{
    event Action ProgressUpdated;

    string GetThemeAssetName();

    string GetCharacterAssetName();

    string GetTitle();

    bool GetBadgeShown();

    AbstractTimerTracker GetTimer();

    TimeSpan GetTimeToStart();

    TimeSpan GetTimeToEnd();

    TimeSpan GetTimeToExpiry();

    TaskListItemState GetState();

    long GetProgressBarMax();

    List<TaskViewRewardTier> GetFixedRewardTiers();

    List<TaskViewRewardTier> GetLeaderboardRewardTier();

    long GetUserProgress();

    string GetUserLeaderboardTierAssetName();

    string GetUserLeaderboardRank();

    TaskViewRewardTier GetCollectableLevel();

    int GetNumCollectableLevels();

    void Collect(RewardBurstingCollectingAnimationControllerDriver rewardBurstingDriver, Action cleanupCallback);

    void ViewDetails();
}
