/// <summary>
/// Kind of world model: whether a march is stationed in a site or an activity, and the site models
/// fetched on their own (same numbers as the matching SiteType).
/// </summary>
public enum WorldModelType
{
	SITE = 1,
	ACTIVITY = 2,
	PVE_SMALL = 101,
	RESOURCE_NODE = 102
}
