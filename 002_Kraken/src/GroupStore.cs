using System.Collections.Generic;
using JALMELIO.Observation;

/// <summary>
/// Holds the player's clan: the membership info from "group_info" (a pending join request counts as
/// no clan yet), the members by user id from "group_members", and the pending join requests of the
/// clan, from responses and game-state snapshots. Leaving or changing clan clears the clan chat.
/// </summary>
public class GroupStore : KrakenBaseStore<GroupStore> {

    public readonly ObservableObject<GroupInfo> groupInfo;
    public readonly ObservableDictionary<int, GroupMember> members;
    public readonly ObservableDictionary<int, User> joinRequests;

    private int? lastGroupId;
    private bool groupKnown;

    public GroupStore() {
        storeTrx.Add(groupInfo = new ObservableObject<GroupInfo>());
        storeTrx.Add(members = new ObservableDictionary<int, GroupMember>());
        storeTrx.Add(joinRequests = new ObservableDictionary<int, User>());

        RemoteClient remote = KrakenApplication.Instance.remoteClient;
        remote.AddResponseHook<GroupInfo>("group_info", this, HandleGroupUpdate);
        remote.AddResponseHook<List<GroupMember>>("group_members", this, HandleMembersUpdate);
    }

    public void OnGameStateUpdate(GameState gameState) {
        HandleGroupUpdate(gameState.groupInfo);
        HandleMembersUpdate(gameState.groupMembers);
    }

    /// <summary>
    /// The clan the player is a member of; null without one or while the request is pending.
    /// </summary>
    public int? groupId {
        get { return groupInfo.val != null ? groupInfo.val.ActiveGroupId : null; }
    }

    public string groupTag {
        get { return groupInfo.val != null ? groupInfo.val.ActiveGroupTag : null; }
    }

    /// <summary>
    /// The clan the player asked to join and waits for.
    /// </summary>
    public int? requestedGroupId {
        get { return groupInfo.val != null && groupInfo.val.role == Role.PENDING ? (int?)groupInfo.val.groupId : null; }
    }

    public bool isInGroup {
        get { return groupId.HasValue; }
    }

    /// <summary>
    /// Officers and the owner manage the clan.
    /// </summary>
    public bool isAdminInGroup {
        get { return isInGroup && groupInfo.val.role <= Role.OFFICER; }
    }

    /// <summary>
    /// A payload with group id 0 means the player has no clan.
    /// </summary>
    public void HandleGroupUpdate(GroupInfo info) {
        if (info == null) {
            return;
        }
        groupInfo.val = info.groupId > 0 ? info : null;
        // The first clan seen is the one the session starts with; later changes of clan drop what
        // was kept of the previous one.
        if (groupKnown && groupId != lastGroupId) {
            members.Clear();
            joinRequests.Clear();
            if (Singleton<ChatStore>.Instance != null) {
                Singleton<ChatStore>.Instance.ClearGroupChat();
            }
        }
        groupKnown = true;
        lastGroupId = groupId;
    }

    /// <summary>
    /// The clan itself changed (for example its owner, after a transfer of ownership). The player's
    /// link takes the clan's name, tag and avatar, and the owner rank moves to ownerId: the new
    /// owner becomes OWNER and the one who held it steps down to OFFICER. Another clan is ignored.
    /// </summary>
    public void HandleGroupUpdate(Group group) {
        if (group == null || groupInfo.val == null || groupInfo.val.groupId != group.id) {
            return;
        }
        GroupInfo info = groupInfo.val;
        info.groupName = group.name;
        info.groupTag = group.tag;
        info.groupAvatarId = group.groupAvatarId;
        var user = UserStore.Instance != null ? UserStore.Instance.gameUser : null;
        if (user != null && info.role != Role.PENDING) {
            if (user.userId == group.ownerId) {
                info.role = Role.OWNER;
            } else if (info.role == Role.OWNER) {
                info.role = Role.OFFICER;
            }
        }

        var hasTrx = members.BeginTransaction();
        foreach (var member in new List<GroupMember>(members.Values)) {
            if (member.userId == group.ownerId) {
                member.role = Role.OWNER;
            } else if (member.role == Role.OWNER) {
                member.role = Role.OFFICER;
            } else {
                continue;
            }
            members[member.userId] = member;
        }
        if (hasTrx) {
            members.CommitTransaction();
        }
        groupInfo.NotifyObservers();
    }

    /// <summary>
    /// Members of the player's clan; members of another clan are ignored.
    /// </summary>
    public void HandleMembersUpdate(List<GroupMember> groupMembers) {
        if (groupMembers == null) {
            return;
        }
        var hasTrx = members.BeginTransaction();
        foreach (var member in groupMembers) {
            HandleUpdateMember(member);
        }
        if (hasTrx) {
            members.CommitTransaction();
        }
    }

    /// <summary>
    /// One member changed (for example a new rank). A member of another clan, or the player's own
    /// entry leaving, is removed.
    /// </summary>
    public void HandleUpdateMember(GroupMember member) {
        if (member == null) {
            return;
        }
        if (groupId.HasValue && member.groupId == groupId.Value && member.role != Role.PENDING) {
            members[member.userId] = member;
            joinRequests.Remove(member.userId);
        } else {
            members.Remove(member.userId);
        }
        var user = UserStore.Instance != null ? UserStore.Instance.gameUser : null;
        if (user != null && member.userId == user.userId && groupInfo.val != null && member.groupId == groupInfo.val.groupId) {
            groupInfo.val.role = member.role;
            groupInfo.NotifyObservers();
        }
    }

    /// <summary>
    /// A member was dropped from the clan.
    /// </summary>
    public void HandleKickMember(int userId) {
        members.Remove(userId);
    }

    /// <summary>
    /// The players waiting to join the clan; a reply about another clan is ignored.
    /// </summary>
    public void HandleJoinRequestsUpdate(int forGroupId, List<User> users) {
        if (users == null || groupInfo.val == null || groupInfo.val.groupId != forGroupId) {
            return;
        }
        var hasTrx = joinRequests.BeginTransaction();
        joinRequests.Clear();
        foreach (var user in users) {
            if (user != null) {
                joinRequests[user.userId] = user;
            }
        }
        if (hasTrx) {
            joinRequests.CommitTransaction();
        }
    }
}
