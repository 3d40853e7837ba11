/*
 * Response carrying a list of clans.
 */
using System.Collections.Generic;

public class GroupsPacket
{
    public List<Group> groups;
}
