/// <summary>
/// One clan member; power, world and x/y position are nullable and may be absent.
/// </summary>
public class GroupMember
{
    public int userId;
    public string username;
    public Role role;
    public string groupName;
    public int groupId;
    public long? power;
    public int? worldId;
    public int? x;
    public int? y;
    public string title;
    public int avatarId;
    public int avatarType;
}
