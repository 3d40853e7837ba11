/*
 * Sends purchase requests to the game server: each static method packs its arguments into a
 * string-keyed dictionary and hands it, with a fixed endpoint path and the caller's success,
 * failure and retry values, to the shared remote client on KrakenApplication.Instance. No state is
 * kept between calls, and results arrive only through the callbacks. Three methods deliver the raw
 * JObject, while the store purchase routes its typed callback through the inherited Wrap helper.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using JALMELIO;

public class PurchaseManager : BaseManager
{
    public static void BuyResearch(int researchId, int level, bool usePoints, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> args = new Dictionary<string, object> { { "research_id", researchId }, { "level", level }, { "use_points", usePoints } };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/purchase/buy_research/", args, success, failure, retry);
    }

    public static void BuyTroops(int troopId, int amount, bool usePoints, ulong? expectedTroopCap , ulong? expectedTrainingCap, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> args = new Dictionary<string, object> { { "troop_id", troopId }, { "amount", amount }, { "use_points", usePoints } };
        // Each cap is sent only when the caller supplies one: a null leaves the key out entirely,
        // and a supplied value is boxed as its underlying ulong.
        if(expectedTroopCap.HasValue)
        {
            args["expected_troop_cap"] = expectedTroopCap;
        }
        if(expectedTrainingCap.HasValue)
        {
            args["expected_training_cap"] = expectedTrainingCap;
        }
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/purchase/buy_troops/", args, success, failure, retry);
    }

    public static void HealTroops(Dictionary<int, ulong> troops, bool usePoints, bool useEnergy, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        // The troop map is sent as one JSON string, not as nested arguments, so for example {3:
        // 40} becomes the text {"3":40}, with the integer key written as a property name.
        Dictionary<string, object> args = new Dictionary<string, object> { { "troops", JsonConvert.SerializeObject(troops) }, { "use_points", usePoints }, { "use_energy", useEnergy } };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/purchase/heal_troops/", args, success, failure, retry);
    }

    public static void BuyLocalStoreProduct(string productId, RemoteSuccessCallback<RewardCollectingPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> args = new Dictionary<string, object> { { "product_id", productId } };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/purchase/buy_local_store_product/", args, Wrap<RewardCollectingPacket>(success), failure, retry);
    }
}
