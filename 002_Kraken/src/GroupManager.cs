/*
 * Wraps each group operation on the game server as a static call. Every method packs its arguments
 * into a string-keyed dictionary under snake_case field names. It hands that dictionary, with a
 * route under game/group/, to the shared remoteClient on KrakenApplication.Instance. Results come
 * back only through the callbacks: nothing is returned or stored here, and the methods share no
 * state, so they can be called in any order. Methods with a typed success result pass it through
 * Wrap, while DropMember and RejectJoin hand their JObject callback over as is. failure defaults
 * to null and retry to true, and both are forwarded unchanged.
 */
using JALMELIO;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class GroupManager : BaseManager
{
    /// <summary>
    /// Sends a single group_id field. The Group-typed success callback is handed on through Wrap,
    /// the same step every typed-result method in this class uses, while failure stays a raw
    /// JObject callback.
    /// </summary>
    public static void GetGroup(int groupId, RemoteSuccessCallback<Group> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/get_group/", requestData, Wrap(success), failure, retry);
    }

    public static void GetGroupForUser(RemoteSuccessCallback<Group> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        // Uses the PerformRemoteCall overload that takes no request dictionary, so no group id or
        // other field is sent and the route alone identifies the request.
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/get_group_for_user/", Wrap(success), failure, retry);
    }

    /// <summary>
    /// Unlike GetGroup, success here is typed GroupInfoPacket, the same result type as RequestJoin,
    /// LeaveGroup and CreateGroup.
    /// </summary>
    public static void DeleteGroup(int groupId, RemoteSuccessCallback<GroupInfoPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/delete_group/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// Sends the group id and the new owner's id as two separate int fields; the reply is typed
    /// Group.
    /// </summary>
    public static void ChangeGroupOwner(int groupId, int newOwnerId, RemoteSuccessCallback<Group> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId},
            {"new_owner_id", newOwnerId}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/change_group_owner/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// name goes into the dictionary as given, with no check here, so an empty or null string is
    /// forwarded unchanged.
    /// </summary>
    public static void GetGroupByName(string name, RemoteSuccessCallback<Group> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"name", name}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/get_group_by_name/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// role is a plain int passed straight through; nothing here limits its range, so any value
    /// reaches the remote call.
    /// </summary>
    public static void SetMemberRole(int groupId, int memberId, int role, RemoteSuccessCallback<GroupMember> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId},
            {"member_id", memberId},
            {"role", role}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/set_member_role/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// Only the group id is sent; the reply comes back as a GroupMembersPacket rather than a Group.
    /// </summary>
    public static void GetMembers(int groupId, RemoteSuccessCallback<GroupMembersPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/get_members/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// Pending join requests come back typed as UsersPacket, not as group members.
    /// </summary>
    public static void GetJoinRequests(int groupId, RemoteSuccessCallback<UsersPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/get_join_requests/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// Only group_id is sent, with no user id, so the route and the remote session decide who is
    /// asking to join.
    /// </summary>
    public static void RequestJoin(int groupId, RemoteSuccessCallback<GroupInfoPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/request_join/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// Sends the same two fields as RejectJoin, but here success is typed GroupMember and goes
    /// through Wrap. RejectJoin instead returns a raw JObject.
    /// </summary>
    public static void AcceptJoin(int groupId, int memberId, RemoteSuccessCallback<GroupMember> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId},
            {"member_id", memberId}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/accept_join/", requestData, Wrap(success), failure, retry);
    }

    public static void LeaveGroup(int groupId, RemoteSuccessCallback<GroupInfoPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/leave_group/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// The success callback is a JObject and is passed to PerformRemoteCall directly, without Wrap.
    /// </summary>
    public static void DropMember(int groupId, int memberId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId},
            {"member_id", memberId}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/drop_member/", requestData, success, failure, retry);
    }

    /// <summary>
    /// Same fields as AcceptJoin, but the JObject success callback is forwarded without Wrap.
    /// </summary>
    public static void RejectJoin(int groupId, int memberId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId},
            {"member_id", memberId}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/reject_join/", requestData, success, failure, retry);
    }

    /// <summary>
    /// Sends the description text as given alongside the group id; the reply is typed Group.
    /// </summary>
    public static void SetDescription(int groupId, string description, RemoteSuccessCallback<Group> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId},
            {"description", description}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/set_description/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// allowJoin is sent as a bool value under allow_join, not converted to a number or string.
    /// </summary>
    public static void SetAllowJoin(int groupId, bool allowJoin, RemoteSuccessCallback<Group> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId},
            {"allow_join", allowJoin}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/set_allow_join/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// Pairs with SetAllowJoin: same shape, but it sets the auto_accept_join field.
    /// </summary>
    public static void SetAutoAcceptJoin(int groupId, bool autoAcceptJoin, RemoteSuccessCallback<Group> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId},
            {"auto_accept_join", autoAcceptJoin}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/set_auto_accept_join/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// Builds the six creation fields into one dictionary. Their order in the initializer does not
    /// match the parameter order, which has no effect because fields are looked up by key.
    /// use_points and the two join flags are sent as bools.
    /// </summary>
    public static void CreateGroup(string name, string tag, string description, bool autoAcceptJoin, bool allowJoin, bool usePoints, RemoteSuccessCallback<GroupInfoPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"name", name},
            {"description", description},
            {"tag", tag},
            {"auto_accept_join", autoAcceptJoin},
            {"allow_join", allowJoin},
            {"use_points", usePoints}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/create_group/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// Sends the search text under name, the same key GetGroupByName uses, but expects a
    /// GroupsPacket of possibly several groups.
    /// </summary>
    public static void SearchGroups(string name, RemoteSuccessCallback<GroupsPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"name", name}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/search_groups/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// No fields are sent; the route alone selects the recommendation list, returned as a
    /// GroupsPacket.
    /// </summary>
    public static void GetRecommendedGroups(RemoteSuccessCallback<GroupsPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/get_recommended_groups/", Wrap(success), failure, retry);
    }

    /// <summary>
    /// No fields are sent; the reply is typed UserGroupStatus and goes through Wrap like the other
    /// typed results.
    /// </summary>
    public static void GetUserGroupStatus(RemoteSuccessCallback<UserGroupStatus> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group/get_user_group_status/", Wrap(success), failure, retry);
    }
}
