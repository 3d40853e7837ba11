/*
 * Sends resource actions to the game server: recording tapped resource creation, buying a resource
 * type, claiming recovery or unlootable resources, and spending token or energy items. Each method
 * builds a small argument dictionary, or none for the two claim calls, and passes it with a fixed
 * path and the caller's callbacks to the shared remote client. None of the methods returns
 * anything itself.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using JALMELIO;

public class ResourceManager : BaseManager
{
    /*
     * CreateResource
     */
    public static void CreateResource(int totalTaps, Dictionary<int, float> creationsByType, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        // The per-type amounts travel as a single JSON string produced by Json.NET, while
        // total_taps stays a plain integer; for example {1: 2.5} is sent as the text {"1":2.5}.
        Dictionary<string, object> args = new Dictionary<string, object>
        {
            { "total_taps", totalTaps},
            { "creations_by_type", JsonConvert.SerializeObject(creationsByType) },
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/resource/create_resources/", args, success, failure, retry);
    }

    /*
     * BuyResource
     */
    public static void BuyResource(int resourceType, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> args = new Dictionary<string, object> { { "resource_type", resourceType } };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/resource/buy_resource/", args, success, failure, retry);
    }

    /*
     * ClaimRecoveryResources
     */
    public static void ClaimRecoveryResources(RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        // Uses the PerformRemoteCall overload without an argument dictionary, since the request
        // carries no parameters beyond the endpoint path.
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/resource/claim_recovery_resources/", success, failure, retry);
    }

    /*
     * UseResourceTokens
     */
    public static void UseResourceTokens(int resourceTokenId, int amount, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        // The amount is sent exactly as given, and nothing here keeps it positive.
        Dictionary<string, object> args = new Dictionary<string, object>{ { "resource_token_id", resourceTokenId }, { "amount", amount } };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/resource/use_resource_tokens/", args, success, failure, retry);
    }

    /*
     * UsePveEnergy
     */
    public static void UsePveEnergyItems(int energyItemId, int amount, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        // Has the same shape as UseResourceTokens, an item id plus a count, but is sent to a
        // separate path.
        Dictionary<string, object> args = new Dictionary<string, object>{ { "energy_item_id", energyItemId }, { "amount", amount } };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/resource/use_pve_energy_items/", args, success, failure, retry);
    }

    /*
     * CollectUnlootableResources
     */
    public static void CollectUnlootableResources(RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/resource/collect_unlootable_resources/", success, failure, retry);
    }
}
