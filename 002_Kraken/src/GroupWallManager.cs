/*
 * Sends group wall actions to game/group_wall/ routes through the shared remote client: posting,
 * listing and deleting comments, and setting or querying blocked users. Each method only builds a
 * field dictionary and forwards it with the callbacks and retry flag. In this class every success
 * callback is passed through Wrap, including the ones typed as raw JObject.
 */
using JALMELIO;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class GroupWallManager : BaseManager
{
    /// <summary>
    /// The comment text is sent unchecked next to the group id; the reply is typed
    /// GroupCommentUpdate.
    /// </summary>
    public static void PostGroupComment(int groupId, string comment, RemoteSuccessCallback<GroupCommentUpdate> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId},
            {"comment", comment}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group_wall/post_comment/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// response_package is sent as true on every call, alongside the
    /// ResponsePacket&lt;List&lt;GroupComment&gt;&gt; result type. The three optional filters are
    /// added only when non-null, so an absent one is left out rather than sent as null. For
    /// example, lastModifyTime null, limit 20 and offset 40 send group_id, response_package,
    /// limit=20 and offset=40.
    /// </summary>
    public static void GetOtherGroupComments(int groupId, int? lastModifyTime, int? limit, int? offset, RemoteSuccessCallback<ResponsePacket<List<GroupComment>>> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId},
            {"response_package", true}
        };

        if (lastModifyTime != null) requestData["last_modify_time"] = lastModifyTime.Value;
        if (limit != null) requestData["limit"] = limit.Value;
        if (offset != null) requestData["offset"] = offset.Value;

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group_wall/get_comments/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// Needs both the group id and the comment id; success is a JObject but still goes through
    /// Wrap.
    /// </summary>
    public static void DeleteGroupComment(int groupId, int commentId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId},
            {"comment_id", commentId}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group_wall/delete_comment/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// Takes no group id: it names the blocked user, the user doing the blocking, and a bool that
    /// sets or clears the block.
    /// </summary>
    public static void SetBlockedUser(int userId, int fromUserId, bool blocked, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"user_id", userId},
            {"from_user_id", fromUserId},
            {"blocked", blocked}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group_wall/set_blocked_user/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// Unlike SetBlockedUser, this check is scoped by group_id instead of a from_user_id.
    /// </summary>
    public static void IsBlockedUser(int userId, int groupId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"user_id", userId},
            {"group_id", groupId}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group_wall/is_blocked_user/", requestData, Wrap(success), failure, retry);
    }

    /// <summary>
    /// Sends only the group id; the list comes back as a raw JObject through Wrap.
    /// </summary>
    public static void GetBlockedUsers(int groupId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"group_id", groupId}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/group_wall/get_blocked_users/", requestData, Wrap(success), failure, retry);
    }
}
