/// <summary>
/// Realm object type numbers outside the site, activity and march types, such as a bare tile.
/// </summary>
public enum ObjectType
{
	WILDERNESS = 0
}
