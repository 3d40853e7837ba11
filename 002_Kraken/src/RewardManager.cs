/*
 * Unlocks and collects a user's reward container on the server, and each request names the
 * container by the same instance_id key. Unlocking hands back the raw JObject, whereas collecting
 * passes the caller's RewardCollectingPacket callback through the inherited Wrap helper, as quest
 * and store rewards do.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using JALMELIO;

public class RewardManager : BaseManager
{
    /*
     * UnlockChest
     */
    public static void UnlockChest(int instanceId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> args = new Dictionary<string, object> { { "instance_id", instanceId } };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/reward/unlock_user_reward_container/", args, success, failure, retry);
    }

    /*
     * CollectChest
     */
    public static void CollectChest(int instanceId, RemoteSuccessCallback<RewardCollectingPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> args = new Dictionary<string, object> { { "instance_id", instanceId } };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/reward/collect_user_reward_container/", args, Wrap<RewardCollectingPacket>(success), failure, retry);
    }
}
