/*
 * Concrete timer quests; each compares through TimerQuest.Compare, and only realm quests can be
 * cancelled, while started and not yet completed.
 */
using System;

public class CityTimerQuest : TimerQuest, IComparable<CityTimerQuest>
{
    public int CompareTo(CityTimerQuest other)
    {
        return Compare(this, other);
    }

    public override bool cancellable { get { return false; } }
}

public class ClanTimerQuest : TimerQuest, IComparable<ClanTimerQuest>
{
    public int CompareTo(ClanTimerQuest other)
    {
        return Compare(this, other);
    }

    public override bool cancellable { get { return false; } }
}

public class RealmQuest : TimerQuest, IComparable<RealmQuest>
{
    public int CompareTo(RealmQuest other)
    {
        return Compare(this, other);
    }

    /// <summary>
    /// Once completed, a realm quest is no longer cancellable even though it remains started.
    /// </summary>
    public override bool cancellable { get { return started && !completed; } }
}
