/*
 * Spends points on speedups, items, energy refills and reward containers through server calls.
 * Each method builds request parameters from its arguments and forwards them, with the caller's
 * callbacks, to the shared remote client. Methods without arguments use the overload that takes no
 * parameter dictionary. Only the march speedup and the chest purchase pass their success callback
 * through Wrap<T>; the rest pass a JObject callback directly.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using JALMELIO;

public class PointsManager : BaseManager {

    /// <summary>
    /// Sends both the research id and a level, so the call names one specific level of that
    /// research.
    /// </summary>
    public static void BuyResearchSpeedup(int researchId, int level, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "research_id", researchId },
            { "level", level }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/points/buy_research_speedup/", requestParams, success, failure, retry);
    }

    /// <summary>
    /// Sends no identifiers at all, only the endpoint, the callbacks and retry.
    /// </summary>
    public static void BuyTroopTrainingSpeedup(RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/points/buy_troop_training_speedup/", success, failure, retry);
    }

    /// <summary>
    /// Like the training speedup, this call has no parameters.
    /// </summary>
    public static void BuyTroopHealingSpeedup(RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/points/buy_troop_healing_speedup/", success, failure, retry);
    }

    /// <summary>
    /// Sends the item id with a count, so several of one item can be bought in a single call.
    /// </summary>
    public static void BuyItem(int itemId, int count, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "item_id", itemId },
            { "count", count }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/points/buy_item/", requestParams, success, failure, retry);
    }

    /// <summary>
    /// Sends both march_type and march_id, and success receives a UserMarchPacket through Wrap.
    /// </summary>
    public static void BuyMarchSpeedup(int marchType, int marchId, RemoteSuccessCallback<UserMarchPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "march_type", marchType },
            { "march_id", marchId },
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/points/buy_march_speedup/", requestParams, Wrap<UserMarchPacket>(success), failure, retry);
    }

    /// <summary>
    /// Passes an extra trailing false argument, as every PollManager call does; no other purchase
    /// in this file passes it.
    /// </summary>
    public static void BuyPveEnergyRefill(RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/points/buy_pve_energy_refill", success, failure, retry, false);
    }

    /// <summary>
    /// Identifies the hero by type rather than by an instance id.
    /// </summary>
    public static void BuyHeroRecoverySpeedup(int heroType, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "hero_type", heroType }
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/points/buy_hero_recovery_speedup", requestParams, success, failure, retry);
    }

    /// <summary>
    /// Sends only the equipment id.
    /// </summary>
    public static void BuyCraftingSpeedup(int equipmentId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "equipment_id", equipmentId },
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/points/buy_crafting_speedup/", requestParams, success, failure, retry);
    }

    /// <summary>
    /// The chest instance id is sent under the generic key instance_id.
    /// </summary>
    public static void BuyUnlockingSpeedup(int chestInstanceId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        var requestParams = new Dictionary<string, object>() {
            { "instance_id", chestInstanceId },
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/points/buy_unlocking_speedup/", requestParams, success, failure, retry);
    }

    /// <summary>
    /// The key and endpoint speak of a reward container rather than a chest, and success receives a
    /// RewardCollectingPacket.
    /// </summary>
    public static void BuyChest(int rewardContainerId, RemoteSuccessCallback<RewardCollectingPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        var requestParams = new Dictionary<string, object>() {
            { "reward_container_id", rewardContainerId },
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/points/buy_reward_container/", requestParams, Wrap<RewardCollectingPacket>(success), failure, retry);
    }
}
