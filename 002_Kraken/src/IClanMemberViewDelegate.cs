/// <summary>
/// Opens a member of a clan member list.
/// </summary>
public interface IClanMemberViewDelegate
{
    void ViewGroupMember(GroupMember groupMember);
}
