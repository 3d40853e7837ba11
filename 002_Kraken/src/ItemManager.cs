/*
 * Sends item-spending actions to game/item/ routes through the shared remote client: buying items
 * with points, spending speedup tokens on research, troop training or troop healing, and crafting
 * relics. Each method only builds a field dictionary and forwards it. Every success callback takes
 * a raw JObject and is passed without Wrap.
 */
using JALMELIO;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class ItemManager : BaseManager
{
    /// <summary>
    /// amount is forwarded as given; zero or negative values are not rejected here.
    /// </summary>
    public static void PurchaseItemsWithPoints(int itemId, int amount, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"item_id", itemId},
            {"amount", amount}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/item/purchase_items_with_points/", requestData, success, failure, retry);
    }

    /// <summary>
    /// The research speedup names both research_id and level, whereas the troop speedups below send
    /// only the token id and amount.
    /// </summary>
    public static void SpeedupResearch(int researchId, int level, int speedupTokenId, int amount, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"research_id", researchId},
            {"level", level},
            {"speedup_token_id", speedupTokenId},
            {"amount", amount}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/item/speedup_research/", requestData, success, failure, retry);
    }

    /// <summary>
    /// Sends no id for what is being trained; only the token type and count go out.
    /// </summary>
    public static void SpeedupTroopTraining(int speedupTokenId, int amount, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"speedup_token_id", speedupTokenId},
            {"amount", amount}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/item/speedup_troop_training/", requestData, success, failure, retry);
    }

    /// <summary>
    /// Same two fields as SpeedupTroopTraining; only the route differs.
    /// </summary>
    public static void SpeedupTroopHealing(int speedupTokenId, int amount, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"speedup_token_id", speedupTokenId},
            {"amount", amount}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/item/speedup_troop_healing/", requestData, success, failure, retry);
    }

    /// <summary>
    /// Sends the relic, the recipe and how many times to apply it, plus use_points as a bool.
    /// </summary>
    public static void CraftRelic(int relicId, int recipeId, int recipeCount, bool usePoints, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            {"relic_id", relicId},
            {"recipe_id", recipeId},
            {"recipe_count", recipeCount},
            {"use_points", usePoints}
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/item/craft_relic/", requestData, success, failure, retry);
    }
}
