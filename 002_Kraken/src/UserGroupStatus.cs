/*
 * Snapshot of the user's clan, membership, members, join request count and recommended clans.
 */
using System.Collections.Generic;

public class UserGroupStatus
{
    public Group group;
    public GroupInfo groupInfo;
    public List<GroupMember> groupMembers;
    public int? joinRequestCount;
    public List<Group> recommendedGroups;
}
