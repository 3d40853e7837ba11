/*
 * Models a quest record with score and level progress, and gives shared rules for status, ordering
 * and equality. Subclasses override the status properties such as started and completed, which
 * rewardsPending and actionable then combine. The static maps between QuestType values and quest
 * classes let callers go from a type to its display name through the string container. Equality
 * and hashing both go through one shared comparer, so the two stay in step.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

public class BaseQuest : IComparable<BaseQuest>
{
    public int questId;
    public int questInstanceId;
    public int rarity;
    public int visibleLevel;
    public int level;
    public int maxLevel;
    public ulong visibleScore;
    public ulong score;
    public int completedLevel;
    public int? lastUpdated;
    public ulong? visibleRequiredScore;
    public ulong? requiredScore;
    public int? uncollectedLevel;
    public int? sortRank;
    public int? questSortRank;
    public string title;
    public string description;
    public string visibleLevelDescription;
    public string levelDescription;
    public List<Reward> rewards;

    /// <summary>
    /// Shared by Equals and GetHashCode so that quests that compare equal also hash the same.
    /// </summary>
    public static readonly IEqualityComparer<BaseQuest> DEFAULT_EQUALITY_COMPARER = new QuestEquality.QuestDataEquality();

    public virtual BaseQuestProperties GetProperties()
    {
        // The base quest has no properties object; subclasses return their own typed one.
        return null;
    }

    public virtual bool startable { get { return false; } }

    public virtual bool started { get { return false; } }

    public virtual bool expired { get { return false; } }

    public virtual bool completed { get { return false; } }

    public virtual bool cancellable { get { return false; } }

    /// <summary>
    /// Pending when an uncollected level is set and non-zero; otherwise when completed but the
    /// collected level lags the visible one, e.g. completedLevel 2 with visibleLevel 3 gives true.
    /// </summary>
    public virtual bool rewardsPending { get { return (uncollectedLevel != null && uncollectedLevel != 0) ? true : (completed && completedLevel < visibleLevel); } }

    /// <summary>
    /// True if any one of the three holds; startable and cancellable are false unless a subclass
    /// overrides them.
    /// </summary>
    public virtual bool actionable { get { return startable || cancellable || rewardsPending; } }

    public static Type GetQuestClassByType([NotNull] QuestType questType)
    {
        // Any QuestType without a branch below, such as NON_QUEST, leaves this null.
        Type questClass = null;
        if (questType == QuestType.CITY_QUEST)
        {
            questClass = typeof(CityQuest);
        }
        else if (questType == QuestType.CITY_TIMER_QUEST)
        {
            questClass = typeof(CityTimerQuest);
        }
        else if (questType == QuestType.CLAN_TIMER_QUEST)
        {
            questClass = typeof(ClanTimerQuest);
        }
        else if (questType == QuestType.REALM_QUEST)
        {
            questClass = typeof(RealmQuest);
        }
        else if (questType == QuestType.STORY_QUEST)
        {
            questClass = typeof(StoryQuest);
        }

        return questClass;
    }

    /// <summary>
    /// Classes without a branch here map to NON_QUEST.
    /// </summary>
    public static QuestType GetQuestTypeForClass([NotNull] Type questClassType)
    {
        QuestType type = QuestType.NON_QUEST;
        if (questClassType == typeof(CityQuest))
        {
            type = QuestType.CITY_QUEST;
        }
        else if (questClassType == typeof(CityTimerQuest))
        {
            type = QuestType.CITY_TIMER_QUEST;
        }
        else if (questClassType == typeof(ClanTimerQuest))
        {
            type = QuestType.CLAN_TIMER_QUEST;
        }
        else if (questClassType == typeof(RealmQuest))
        {
            type = QuestType.REALM_QUEST;
        }
        else if (questClassType == typeof(StoryQuest))
        {
            type = QuestType.STORY_QUEST;
        }
        return type;
    }

    public static string GetNameForQuestClass([NotNull] Type questClassType)
    {
        // Looks up the plural default title for the class in the task string container.
        return SingletonBehaviour<StringContainerController>.Instance.taskStringContainer.GetTaskStrings(questClassType).taskDefaultTitlePlural;
    }

    public static string GetQuestTypeName(QuestType type)
    {
        Type questClassType = GetQuestClassByType(type);
        return GetNameForQuestClass(questClassType);
    }

    public QuestType GetQuestType()
    {
        // GetType gives the runtime subclass, so a StoryQuest resolves to STORY_QUEST even when
        // held as a BaseQuest.
        return GetQuestTypeForClass(GetType());
    }

    public string GetQuestTypeName()
    {
        Type questClassType = GetType();
        return GetNameForQuestClass(questClassType);
    }

    public static int Compare(BaseQuest q1, BaseQuest q2)
    {
        int val = 0;
        // Completed quests sort ahead of unfinished ones; only when both match do the ranks
        // decide.
        if (q1.completed && !q2.completed)
        {
            val = -1;
        }
        else if (!q1.completed && q2.completed)
        {
            val = 1;
        }
        else if (q1.sortRank != q2.sortRank)
        {
            // Sorting the city quests (first is in progress, then collapsable vs expanded, then done, with types sorted in sort rank)
            val = q1.sortRank.GetValueOrDefault() - q2.sortRank.GetValueOrDefault();
        }
        else
        {
            // Sort by quest sort rank (only used within Story Quests)
            val = q1.questSortRank.GetValueOrDefault() - q2.questSortRank.GetValueOrDefault();
        }
        // A null sortRank counts as 0 in the difference, so null against 0 yields 0 without
        // consulting questSortRank.
        return val;
    }

    /// <summary>
    /// Lists typed as BaseQuest sort through this, so timer quests in such a list use this base
    /// ordering rather than TimerQuest.Compare.
    /// </summary>
    public virtual int CompareTo(BaseQuest other)
    {
        return Compare(this ,other);
    }
    
    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        if (object.ReferenceEquals(this, obj))
        {
            return true;
        }
        // Any BaseQuest subclass passes this check; the exact runtime types are not compared here.
        if (!(obj is BaseQuest))
        {
            return false;
        }
        BaseQuest other = (BaseQuest) obj;
        return DEFAULT_EQUALITY_COMPARER.Equals(this, other);
    }

    public override int GetHashCode()
    {
        return DEFAULT_EQUALITY_COMPARER.GetHashCode(this);
    }

}
