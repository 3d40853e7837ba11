using System;
using System.Collections.Generic;
using JALMELIO.Prerequisite;

/// <summary>
/// Tech-tree data for a land: upgrade costs, prerequisites and drops.
/// </summary>
[Serializable]
public class LandDetail
{
    public int land_id;
    public long costRes1;
    public long costRes2;
    public long costRes3;
    public long costRes4;
    public long costPoints;
    public long costTime;

    /// <summary>
    /// Starts true when the JSON omits the field.
    /// </summary>
    public bool active = true;

    /// <summary>
    /// May be null; PrerequisiteSet.ArePrerequisitesMet treats null as met.
    /// </summary>
    public PrerequisiteSet prerequisites;

    public List<Reward> drops;
}
