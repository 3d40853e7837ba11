/// <summary>
/// Kind of a march; a march's objectType on the realm map holds this value (300 and up, apart from
/// site and activity types).
/// </summary>
public enum MarchType
{
	NONE = 0,
	USER_OFFENSIVE_STATIC = 300,
	USER_DEFENSIVE = 301,
	USER_GATHERING = 302,
	USER_SCOUTING = 303,
	USER_RESOURCE = 304,
	USER_CASTING = 305,
	USER_RALLY_JOIN = 306,
	USER_SITE_COLLECTION = 307,
	USER_DEPOSIT = 308,
	ATTACK_LAND_PVE = 309,
	OCCUPY_CITY = 310
}
