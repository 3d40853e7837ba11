/// <summary>
/// Tech-tree model a realm component's id refers to.
/// </summary>
public enum RealmComponentModelType
{
	NONE = 0,
	TROOP = 1,
	HERO = 2,
	RESOURCE = 3,
	SPELL = 4
}
