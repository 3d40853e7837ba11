/*
 * Story quests use timer-quest ordering but complete only at max level and are never cancellable.
 */
using System;
using JetBrains.Annotations;

public class StoryQuestProperties : CityQuestProperties
{
    public string availableMessage;
    public string availableMessageAudioAsset;
}


public class StoryQuest : TimerQuest, IComparable<StoryQuest>
{
    public StoryQuestProperties properties;

    public override BaseQuestProperties GetProperties()
    {
        return properties;
    }

    public int CompareTo(StoryQuest other)
    {
        // Both arguments are TimerQuests, so this picks TimerQuest.Compare rather than the base
        // static one.
        return Compare(this, other);
    }

    public override bool completed { get { return completedLevel == maxLevel; } }

    public override bool cancellable { get { return false; } }
}
