/// <summary>
/// State value of a realm site (RealmObject.state).
/// </summary>
public enum SiteState
{
	NONE = 0,
	SHIELD = 1,
	DAMAGE = 2,
	TELEPORTING = 3
}
