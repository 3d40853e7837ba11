/*
 * One user's entry in a competition instance: class, division, state, and which reward levels are
 * collected or still pending. score and rank read through progress and give 0 and null when
 * progress is missing.
 */
using System;
using System.Collections.Generic;

public class UserCompetition
{
    public int gameId;
    public int userId;
    public int competitionInstanceId;
    public int classId;
    public int divisionId;
    public int? participantId;
    public State state;
    public List<int> levelsCollected;
    public List<int> uncollectedLevels;
    public int? lastCollectionDate;

    public UserCompetition.Progress progress;

    public int lastUpdatedDate;

    public long score
    {
        get
        {
            return (progress != null) ? progress.score : 0;
        }
    }

    public int? rank
    {
        get
        {
            return (progress != null) ? progress.rank : null;
        }
    }
   
    /// <summary>
    /// Pending means at least one uncollected level.
    /// </summary>
    public bool HasRewardsPending()
    {
        return this.uncollectedLevels.Count > 0;
    }

    public class Progress
    {
        public long score;
        public int? rank;
    }

    public enum State
    {
        UNLOCKED,
        LOCKED
    }
}
