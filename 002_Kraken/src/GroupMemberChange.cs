/// <summary>
/// Clan join, kick or leave event decoded from chat messages.
/// </summary>
public class GroupMemberChange
{
    public int userId;
    public int avatarId;
    public string username;
    public bool joined;
    public bool kicked;
}
