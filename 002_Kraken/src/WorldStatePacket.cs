using System.Collections.Generic;

/// <summary>
/// Bundles marches, sites and activities keyed by string and segments keyed by int id, plus
/// separate maps of last marches, last sites and last activities.
/// </summary>
public class WorldStatePacket
{
  public Dictionary<string, March>    marches;
  public Dictionary<string, Site>     sites;
  public Dictionary<string, Activity> activities;
  public Dictionary<int, object>      segments;
  public Dictionary<string, March>    lastMarches;
  public Dictionary<string, Site>     lastSites;
  public Dictionary<string, Activity> lastActivities;
}
