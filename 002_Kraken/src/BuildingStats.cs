using System;
using System.Collections.Generic;

/// <summary>
/// One level of a building: names and texts, build and knock-down costs (res1..res4) and times
/// in seconds, the attributes the level gives, and the two requirements that gate it: the count
/// requirement (how many of the building may stand) and the level requirement (which levels may
/// be built).
/// </summary>
[Serializable]
public class BuildingStats
{
	public string name;
	public string descriptionText;
	public string upgradeText;
	public string destroyText;

	public int costRes1;
	public int costRes2;
	public int costRes3;
	public int costRes4;
	public int buildTime;

	public int destroyCostRes1;
	public int destroyCostRes2;
	public int destroyCostRes3;
	public int destroyCostRes4;
	public int destroyTime;

	public int countRequirementId;
	public int levelRequirementId;

	public Dictionary<string, float> attributes = new Dictionary<string, float>();
}
