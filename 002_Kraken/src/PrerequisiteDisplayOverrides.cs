/*
 * Serialized override data for the prerequisite tooltip. It has one list of display items per
 * prerequisite category, and each item can be turned into a basic prerequisite.
 */
using System;
using System.Collections.Generic;
using JALMELIO.Prerequisite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

/// <summary>
/// Used to override which prerequisites are shown in the prereq tooltip,
/// as well as the displayed value.
/// </summary>
[Serializable]
public class PrerequisiteDisplayOverride
{
    public List<PrerequisiteDisplayOverrideItem> requirements;
    public List<PrerequisiteDisplayOverrideItem> heroLevels;
    public List<PrerequisiteDisplayOverrideItem> heroDefences;
    public List<PrerequisiteDisplayOverrideItem> landStates;
    public List<PrerequisiteDisplayOverrideItem> troopsOwned;
    public List<PrerequisiteDisplayOverrideItem> troopsInjured;
    public List<PrerequisiteDisplayOverrideItem> questsUncollected;
    public List<PrerequisiteDisplayOverrideItem> clanRanks;
}

[Serializable]
public class PrerequisiteDisplayOverrideItem
{
    /// <summary>
    /// Read and written as the enum name rather than its number; it is VALUE when the property is
    /// absent.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public PrerequisiteType prereqType = PrerequisiteType.VALUE;
    public string title;
    public int prerequisiteId;
    public int operand;
    /// <summary>
    /// Copies type, prerequisiteId and operand into a new BasicPrerequisite; title is not carried
    /// over.
    /// </summary>
    public BasicPrerequisite asBasic()
    {
        BasicPrerequisite result =
          new BasicPrerequisite();

        result.type = this.prereqType;
        result.prerequisiteId = this.prerequisiteId;
        result.operand = this.operand;

        return result;
    }
}
