/// <summary>
/// Kind of a component carried by a realm object (a march's troops, a site's resources...).
/// </summary>
public enum RealmComponentType
{
	NONE = 0,
	TROOP = 1,
	INJURED_TROOP = 2,
	DRAGON = 3,
	RESOURCE = 4,
	SPELL = 5,
	SITE_REINFORCEMENT_CAP = 6,
	SITE_REINFORCEMENT_SIZE = 7
}
