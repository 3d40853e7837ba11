/*
 * Wraps chat, group, feedback, notice, mail and block-list server calls as static methods. Each
 * method packs its arguments into a dictionary under snake_case keys. It then hands that
 * dictionary, an endpoint path and the caller's callbacks to the shared remote client, and nothing
 * is kept between calls. Typed results such as GlobalMessage, GroupChat and GroupTopic go through
 * Wrap<T>. JObject results are passed either through Wrap<JObject> or directly, depending on the
 * method. Failure callbacks always take a raw JObject.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using JALMELIO;

public class MessageManager : BaseManager {

    /// <summary>
    /// Sends only the message text, and success receives a GlobalMessage.
    /// </summary>
    public static void SendGlobalMessage(string message, RemoteSuccessCallback<GlobalMessage> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "message", message }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/message/send_global_message/", requestParams, Wrap<GlobalMessage>(success), failure, retry);
    }
    /// <summary>
    /// Targets one group by id, and success receives the resulting GroupChat.
    /// </summary>
    public static void SendGroupChat(int groupId, string message, RemoteSuccessCallback<GroupChat> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "group_id", groupId },
            { "message", message }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/message/send_group_chat/", requestParams, Wrap<GroupChat>(success), failure, retry);
    }
    /// <summary>
    /// Only the scout report sends shallow, and always as true; the combat report below has no such
    /// flag. Both reports name an instance id rather than sending report content, and both return a
    /// GroupChat.
    /// </summary>
    public static void SendGroupScoutReport(int groupId, int scoutInstanceId, RemoteSuccessCallback<GroupChat> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "group_id", groupId },
            { "scout_instance_id", scoutInstanceId },
            { "shallow", true }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/message/send_group_scout_result/", requestParams, Wrap<GroupChat>(success), failure, retry);
    }
    /// <summary>
    /// Identifies the report by combat_instance_id, with the same group_id key and GroupChat result
    /// as the scout report.
    /// </summary>
    public static void SendGroupCombatReport(int groupId, int combatInstanceId, RemoteSuccessCallback<GroupChat> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "group_id", groupId },
            { "combat_instance_id", combatInstanceId }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/message/send_group_combat_result/", requestParams, Wrap<GroupChat>(success), failure, retry);
    }

    /// <summary>
    /// Sends the new topic for the given group, and success receives a GroupTopic.
    /// </summary>
    public static void UpdateGroupTopic(int groupId, string topic, RemoteSuccessCallback<GroupTopic> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "group_id", groupId },
            { "topic", topic }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/message/update_group_topic/", requestParams, Wrap<GroupTopic>(success), failure, retry);
    }

    /// <summary>
    /// The success callback is passed without Wrap, unlike the send-message methods above.
    /// </summary>
    public static void SendFeedback(string feedback, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "feedback", feedback }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/message/send_feedback/", requestParams, success, failure, retry);
    }

    /// <summary>
    /// The id is sent as given; nothing here compares it with an earlier value.
    /// </summary>
    public static void SetNoticesLastViewedId(int lastViewedId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "last_viewed_id", lastViewedId }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/message/set_notices_last_viewed_id/", requestParams, success, failure, retry);
    }

    //Mail

    public static void SendMail(string recipientUsername, string subject, string message, int parentMailId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = false) {
        // Retry defaults to false here, the only method in this file that does so.
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "recipient_username", recipientUsername },
            { "subject", subject },
            { "message", message }
        };
        // A negative parentMailId means no parent. For example, -1 leaves parent_mail_id out,
        // while 0 or any higher value is sent, so 0 counts as a real parent id.
        if (parentMailId >= 0) {
            requestParams["parent_mail_id"] = parentMailId;
        }
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/message/send_mail/", requestParams, success, failure, retry);
    }

    /// <summary>
    /// Sends only the mail id, and the success callback is passed unwrapped.
    /// </summary>
    public static void MarkMailRead(int mailId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "mail_id", mailId }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/message/mark_mail_read/", requestParams, success, failure, retry);
    }

    /// <summary>
    /// Sends the same single mail_id key as MarkMailRead, to a different endpoint.
    /// </summary>
    public static void RemoveMail(int mailId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "mail_id", mailId }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/message/remove_mail/", requestParams, success, failure, retry);
    }

    /// <summary>
    /// One endpoint both sets and clears a block: blocked true adds it, and false sends the same
    /// call with false.
    /// </summary>
    public static void SetBlockedUser(int fromUserId, bool blocked, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "from_user_id", fromUserId },
            { "blocked", blocked },
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/message/set_blocked_user/", requestParams, Wrap<JObject>(success), failure, retry);
    }

    /// <summary>
    /// Parameter names differ from the keys sent: userId goes out as receiver_user_id and
    /// fromUserId as blocked_user_id.
    /// </summary>
    public static void IsBlockedUser(int userId, int fromUserId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "receiver_user_id", userId },
            { "blocked_user_id", fromUserId },
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/message/is_blocked_user/", requestParams, Wrap<JObject>(success), failure, retry);
    }

    /// <summary>
    /// Asks for the block list of the given user id, and the result arrives as a wrapped JObject.
    /// </summary>
    public static void GetBlockedUsers(int userId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "user_id", userId }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/message/get_blocked_users/", requestParams, Wrap<JObject>(success), failure, retry);
    }
}
