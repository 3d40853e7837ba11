/// <summary>
/// Realm object type numbers of activities on the map, as used in realm keys (same values as
/// ActivityType).
/// </summary>
public enum MapType
{
	COMBAT = 200,
	RESOURCE_GATHERING = 201
}
