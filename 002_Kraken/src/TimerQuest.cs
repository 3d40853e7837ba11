/*
 * Adds start, duration, completion and expiry times to a quest and derives its status from them
 * using the time-sync store's clock.
 */
using System;
using JetBrains.Annotations;

public abstract class TimerQuest : BaseQuest, IComparable<TimerQuest>
{
    public int? expiredDate;
    public int? startDate;
    public int? duration;
    public int? completionDate;

    /// <summary>
    /// Startable is simply the opposite of started, which only needs a start date.
    /// </summary>
    public override bool startable { get { return !started; } }

    public override bool started { get { return startDate != null; } }

    public override bool expired { get { return expiredDate != null && Singleton<TimeSyncStore>.Instance.TimeRemained(expiredDate.Value).TotalSeconds <= 0; } }

    public override bool completed
    {
        get
        {
            // Starts true, so a quest with no required score and no timing fields is completed.
            bool comp = true;
            if (visibleRequiredScore != null)
            {
                comp = comp && visibleRequiredScore != null && !(visibleScore < visibleRequiredScore.Value);
            }
            if (completionDate != null)
            {
                // Needs the completion date to be at least one second in the past.
                comp = comp && Singleton<TimeSyncStore>.Instance.TimeRemained(completionDate.Value).TotalSeconds <= -1;
            }
            else if (duration != null)
            {
                // A duration without a completion date always reads as not complete, whatever the
                // score.
                return false;
            }
            return comp;
        }
    }

    public int Compare(TimerQuest q1, TimerQuest q2)
    {
        if (q1.completed && !q2.completed)
        {
            return -1;
        }
        if (!q1.completed && q2.completed)
        {
            return 1;
        }
        //No sorting for completed, both are completed
        if (q1.startDate != q2.startDate)
        {
            // Quests without a start date sort after started ones; started ones go earliest first.
            if (q1.startDate == null)
            {
                return 1;
            }
            else if (q2.startDate == null)
            {
                return -1;
            }
            else
            {
                return q1.startDate.Value - q2.startDate.Value;
            }
        }
        else if (q1.sortRank != q2.sortRank)
        {
            return (q1.sortRank.GetValueOrDefault() - q2.sortRank.GetValueOrDefault());
        }
        else
        {
            // If all else is the same, sort alphabetically
            if(q1.title != q2.title)
            {
                return q1.title.CompareTo(q2.title);
            }
            else
            {
                // Equal titles fall back to instance id so distinct quests still get a fixed
                // order.
                return q1.questInstanceId - q2.questInstanceId;
            }
        }
    }

    public int CompareTo(TimerQuest other)
    {
        return Compare(this, other);
    }
}
