/// <summary>
/// Response wrapping a single GroupInfo.
/// </summary>
public class GroupInfoPacket
{
    public GroupInfo groupInfo;
}
