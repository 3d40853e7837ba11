/*
 * Opens and closes server subscriptions for notices, global messages, group chat, mail and map
 * segments through the remote client's Subscribe and Unsubscribe methods rather than
 * PerformRemoteCall. Each pair shares one path, so an unsubscribe must send the same identifying
 * parameters as the matching subscribe. Only SetSubscribedSegements accepts callbacks; the others
 * fire without reporting success or failure to the caller.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JALMELIO;

public class SubscriptionManager : BaseManager
{
    /*
     * Notices
     */
    public static void SubscribeNotices()
    {
        KrakenApplication.Instance.remoteClient.Subscribe("game/subscribe/notices/");
    }

    public static void UnsubscribeNotices()
    {
        KrakenApplication.Instance.remoteClient.Unsubscribe("game/subscribe/notices/");
    }

    /*
     * GlobalMessage
     */
    public static void SubscribeGlobalMessage(int worldId)
    {
        // UnsubscribeGlobalMessage rebuilds this same single-key dictionary for the matching
        // unsubscribe.
        Dictionary<string, object> param = new Dictionary<string, object> { { "world_id", worldId } };
        KrakenApplication.Instance.remoteClient.Subscribe("game/subscribe/global_message/", param);
    }

    public static void UnsubscribeGlobalMessage(int worldId)
    {
        Dictionary<string, object> param = new Dictionary<string, object> { { "world_id", worldId } };
        KrakenApplication.Instance.remoteClient.Unsubscribe("game/subscribe/global_message/", param);
    }

    /*
     * GroupChat
     */
    public static void SubscribeGroupChat(int groupId)
    {
        Dictionary<string, object> param = new Dictionary<string, object> { { "group_id", groupId } };
        KrakenApplication.Instance.remoteClient.Subscribe("game/subscribe/group_chat/", param);
    }

    public static void UnsubscribeGroupChat(int groupId)
    {
        Dictionary<string, object> param = new Dictionary<string, object> { { "group_id", groupId } };
        KrakenApplication.Instance.remoteClient.Unsubscribe("game/subscribe/group_chat/", param);
    }

    /*
     * Mails
     */
    public static void SubscribeMails()
    {
        KrakenApplication.Instance.remoteClient.Subscribe("game/subscribe/mails/");
    }

    public static void UnsubscribeMails()
    {
        KrakenApplication.Instance.remoteClient.Unsubscribe("game/subscribe/mails/");
    }

    /*
     * Segment
     */
    public static void SubscribeSegment(int worldId, int segmentId)
    {
        Dictionary<string, object> param = new Dictionary<string, object> { { "world_id", worldId }, { "segment_id", segmentId } };
        KrakenApplication.Instance.remoteClient.Subscribe("game/subscribe/segment/", param);
    }

    public static void SetSubscribedSegements(int worldId, IEnumerable<int> segmentIds, RemoteSuccessCallback<SubscriptionResponse> success = null, RemoteFailureCallback<JObject> failure = null)
    {
        // Shares the single-segment subscribe path but adds replace set to true, and the request
        // carries a segment_ids list in place of one segment_id.
        Dictionary<string, object> param = new Dictionary<string, object> { { "replace", true }, { "world_id", worldId } };
        // A null list omits segment_ids entirely, leaving only replace and world_id, while an
        // empty list is still sent. The sequence is stored as given rather than serialized to a
        // JSON string, as HealTroops and CreateResource do.
        if(segmentIds != null)
        {
            param["segment_ids"] = segmentIds;
        }
        KrakenApplication.Instance.remoteClient.Subscribe("game/subscribe/segment/", param, success, failure);
    }

    public static void UnsubscribeSegment(int worldId, int segmentId)
    {
        Dictionary<string, object> param = new Dictionary<string, object> { { "world_id", worldId }, { "segment_id", segmentId } };
        KrakenApplication.Instance.remoteClient.Unsubscribe("game/subscribe/segment/", param);
    }
}
