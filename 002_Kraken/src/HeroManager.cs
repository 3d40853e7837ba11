/*
 * Sends hero actions to game/hero/ routes. Each static method fills a request dictionary and calls
 * KrakenApplication.Instance.remoteClient.PerformRemoteCall. Every success callback here takes a
 * raw JObject and is forwarded without Wrap, so callers read the reply as JSON. Tier-up and
 * rank-up requests carry the tier or rank the caller expects, and the three speedup calls pass one
 * extra argument, false, after retry. Feeding has two overloads on separate routes: one sends a
 * single unit and amount, the other a whole map serialised to JSON.
 */
using JALMELIO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class HeroManager : BaseManager
{
    /// <summary>
    /// When heroType is null, requestData stays null and is passed as null, so no hero_type field
    /// is sent. With a value, it becomes a one-key dictionary, and boxing a non-null int? stores a
    /// plain boxed int.
    /// </summary>
    public static void GetHeroGamestate(int? heroType, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = null;
        if (heroType != null)
        {
            requestData = new Dictionary<string, object> {
                { "hero_type", heroType }
            };
        }

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/hero/gamestate/", requestData, success, failure, retry);
    }

    public static void HireHero(int heroType, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            { "hero_type", heroType }
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/hero/hire/", requestData, success, failure, retry);
    }

    /// <summary>
    /// The map is sent as one JSON string, not as a nested object. Json.NET writes the int keys as
    /// strings, so {101: 5, 102: 3} travels as the text {"101":5,"102":3} under
    /// counter_unit_amount_map. This overload uses the feed_v2/ route.
    /// </summary>
    public static void FeedHero(int heroType, Dictionary<int, int> counterUnitAmountMap, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            { "hero_type", heroType },
            { "counter_unit_amount_map", JsonConvert.SerializeObject(counterUnitAmountMap) }
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/hero/feed_v2/", requestData, success, failure, retry);
    }

    /// <summary>
    /// Single-unit form on the older feed/ route: one counter_unit_id and its amount are sent as
    /// separate int fields.
    /// </summary>
    public static void FeedHero(int heroType, int counterUnitId, int amount, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            { "hero_type", heroType },
            { "counter_unit_id", counterUnitId },
            { "amount", amount }
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/hero/feed/", requestData, success, failure, retry);
    }

    /// <summary>
    /// Names the hero, the relic slot and the relic to put in it; no check is made here that the
    /// slot or relic is valid.
    /// </summary>
    public static void EquipHero(int heroType, int relicSlot, int relicId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            { "hero_type", heroType },
            { "relic_slot", relicSlot },
            { "relic_id", relicId }
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/hero/equip_relic/", requestData, success, failure, retry);
    }

    /// <summary>
    /// expected_tier is sent alongside the hero type, so the request states which tier the caller
    /// expects to reach; use_points is forwarded as a bool.
    /// </summary>
    public static void TierHero(int heroType, int expectedTier, bool usePoints, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            { "hero_type", heroType },
            { "expected_tier", expectedTier },
            { "use_points", usePoints }
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/hero/tier_up/", requestData, success, failure, retry);
    }

    /// <summary>
    /// Of the calls in this class, only the three speedup calls pass a trailing false after retry
    /// to PerformRemoteCall.
    /// </summary>
    public static void BuyTierSpeedup(int heroType, int expectedTier, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            { "hero_type", heroType },
            { "expected_tier", expectedTier }
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/hero/speedup_tier_up/", requestData, success, failure, retry, false);
    }

    /// <summary>
    /// Same fields as BuyTierSpeedup plus the token id and how many tokens to spend; it also passes
    /// the trailing false.
    /// </summary>
    public static void SpeedupTierUpWithTokens(int heroType, int expectedTier, int speedupTokenId, int amount, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            { "hero_type", heroType },
            { "expected_tier", expectedTier },
            { "speedup_token_id", speedupTokenId },
            { "amount", amount }
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/hero/speedup_tier_up_with_tokens/", requestData, success, failure, retry, false);
    }

    /// <summary>
    /// Mirrors TierHero with expected_rank in place of expected_tier, on the rank_up/ route.
    /// </summary>
    public static void RankHero(int heroType, int expectedRank, bool usePoints, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            { "hero_type", heroType },
            { "expected_rank", expectedRank },
            { "use_points", usePoints }
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/hero/rank_up/", requestData, success, failure, retry);
    }

    /// <summary>
    /// Mirrors BuyTierSpeedup for ranks, including the trailing false passed after retry.
    /// </summary>
    public static void BuyRankSpeedup(int heroType, int expectedRank, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> requestData = new Dictionary<string, object> {
            { "hero_type", heroType },
            { "expected_rank", expectedRank }
        };

        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/hero/speedup_rank_up/", requestData, success, failure, retry, false);
    }
}
