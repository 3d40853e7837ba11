/// <summary>
/// Kind of a realm site; a site's objectType on the realm map holds this value (100 and up; a user
/// city is 100 with the owner's user id as object id, a resource node 102). A rally point is where a
/// rally gathers: the rally's activity keeps its key.
/// </summary>
public enum SiteType
{
	NONE = 0,
	USER_CITY = 100,
	WORLD_PVE = 101,
	RESOURCE_NODE = 102,
	RALLY_POINT = (int)ActivityType.OFFENSIVE_REINFORCE,
	WONDER = 104,
	TITAN = 105
}
