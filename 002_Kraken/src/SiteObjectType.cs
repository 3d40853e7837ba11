/// <summary>
/// Realm object type numbers of the sites a march starts from or goes to (same values as SiteType).
/// </summary>
public enum SiteObjectType
{
	NONE = 0,
	PLAYER = 100,
	WORLD_PVE = 101,
	RESOURCE_NODE = 102,
	RALLY_POINT = (int)SiteType.RALLY_POINT
}
