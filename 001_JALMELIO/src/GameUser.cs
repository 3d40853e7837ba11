/// <summary>
/// A player account as the server sends it (e.g. under "user"): id, name and chosen avatar. The
/// avatar id is read as a picture index when avatarType is 1.
/// </summary>
public class GameUser
{
	public int userId;
	public string username;
	public int avatarType;
	public int avatarId;
}
