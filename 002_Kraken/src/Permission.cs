/// <summary>
/// Clan actions a role may be granted (TechTree.rolesAndPermissions).
/// </summary>
public enum Permission
{
	CHANGE_ROLE = 0,
	KICK_MEMBER = 1,
	ACCEPT_JOIN = 2,
	UPDATE_TOPIC = 3,
	UPDATE_DESCRIPTION = 4,
	CHANGE_OWNER = 5
}
