/*
 * Response carrying a list of clan members.
 */
using System.Collections.Generic;

public class GroupMembersPacket
{
    public List<GroupMember> groupMembers;
}
