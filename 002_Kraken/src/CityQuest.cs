using System;
using JetBrains.Annotations;

public class CityQuestProperties : BaseQuestProperties
{
    // shown when in progress
    public string completeMessage;
    public string completeMessageAudioAsset;
    public string displayedAsset;
}

public class CityQuest : BaseQuest, IComparable<CityQuest>
{
    /// <summary>
    /// Typed properties returned through GetProperties.
    /// </summary>
    public CityQuestProperties properties;

    public override BaseQuestProperties GetProperties()
    {
        return properties;
    }

    public override bool started { get { return  true; } }

    /// <summary>
    /// Complete once the visible score reaches the visible required score; without a required score
    /// it never completes.
    /// </summary>
    public override bool completed { get { return visibleRequiredScore != null && !(visibleScore < visibleRequiredScore.Value); } }

    public int CompareTo(CityQuest other)
    {
        return BaseQuest.Compare(this, other);
    }

}

// Used to get the progress on the city quest
// Handles modifications from TechTree (T90LeagueProgressAsLevel)
[Serializable]
public class TechTreeCityQuest
{
    public int id;
    public int buildingId;
}
