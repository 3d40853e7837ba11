/*
 * Polls the server for chat, notices, mail, research, troop training and healing, equipment,
 * unlocking, world user state, quests and competitions. Every call passes false as the trailing
 * PerformRemoteCall argument. Several methods send a last-seen id or time that the caller must
 * keep between polls, since this class stores nothing. The typed research and troop results go
 * through Wrap<T>, and the rest arrive as raw JObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using JALMELIO;

public class PollManager : BaseManager {

    /// <summary>
    /// Sends three separate cursors in one request: global message id, group chat id and group
    /// comment modify time.
    /// </summary>
    public static void PollChat(int globalMessagesLastId, int groupChatLastId, int groupCommentLastModifyTime, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "global_messages_last_id", globalMessagesLastId },
            { "group_chat_last_id", groupChatLastId },
            { "group_comment_last_modify_time", groupCommentLastModifyTime }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/poll/chat/", requestParams, success, failure, retry, false);
    }

    /// <summary>
    /// Sends the caller's notice cursor as notices_last_id, the same key PollWorldUserState uses.
    /// </summary>
    public static void PollNotices(int noticesLastId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "notices_last_id", noticesLastId }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/poll/notices/", requestParams, success, failure, retry, false);
    }

    //Mail

    public static void PollMail(int lastId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        // The mail cursor is sent under the plain key last_id.
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "last_id", lastId }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/poll/mail/", requestParams, success, failure, retry, false);
    }

    // Research
    public static void PollResearch(RemoteSuccessCallback<PollResearchPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        // Sends no parameters, and success receives a PollResearchPacket through Wrap.
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/poll/research/", Wrap<PollResearchPacket>(success), failure, retry, false);
    }

    // Troop Tranining
    public static void PollTroopTraining(RemoteSuccessCallback<PollTroopTrainingPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        // Sends no parameters, and success receives a PollTroopTrainingPacket through Wrap.
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/poll/troop_training/", Wrap<PollTroopTrainingPacket>(success), failure, retry, false);
    }

    // Troop Healing
    public static void PollTroopHealing(RemoteSuccessCallback<PollTroopHealingPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        // Sends no parameters, and success receives a PollTroopHealingPacket through Wrap.
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/poll/troop_healing/", Wrap<PollTroopHealingPacket>(success), failure, retry, false);
    }

    // Equipment
    public static void PollEquipment(RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        // Sends no parameters, and the JObject success callback is passed unwrapped.
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/poll/equipment/", success, failure, retry, false);
    }

    // Unlocking
    public static void PollUnlocking(RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/poll/unlocking/", success, failure, retry, false);
    }

    // World
    public static void PollWorldUserState(int objectType, int objectId, int noticesLastId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        // Combines a world object reference with the notice cursor under the same notices_last_id
        // key as PollNotices.
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "object_type", objectType },
            { "object_id", objectId },
            { "notices_last_id", noticesLastId },
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/poll/world_user_state/", requestParams, success, failure, retry, false);
    }

    public static void PollQuests(int? lastUpdated, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        // A null lastUpdated sends null instead of an empty dictionary. For example, 1200 sends
        // last_updated 1200, while null sends no parameters at all.
        var requestParams = lastUpdated == null ? null : new Dictionary<string, object>() {
            { "last_updated", lastUpdated.Value },
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/poll/quests/", requestParams, success, failure, retry, false);
    }

    public static void PollCompetitions(IEnumerable<int> existingCompetitionInstanceIds, int? lastUpdatedDate, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        var requestParams = new Dictionary<string, object>();
        // Count() walks the sequence once to check that it is not empty. The ids are then stored
        // as the enumerable itself, not as a JSON string like LinkUsers does, and null or empty
        // input leaves the key out.
        if (existingCompetitionInstanceIds != null && existingCompetitionInstanceIds.Count() > 0) {
            requestParams["existing_competition_instance_ids"] = existingCompetitionInstanceIds;
        }
        // Zero is treated like null: either one leaves last_updated_date out, while 1500 is sent
        // as 1500.
        if (lastUpdatedDate != null && lastUpdatedDate != 0) {
            requestParams["last_updated_date"] = lastUpdatedDate.Value;
        }
        // May send an empty dictionary, whereas PollQuests sends null when it has nothing to send.
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/poll/competitions/", requestParams, success, failure, retry, false);
    }
}
