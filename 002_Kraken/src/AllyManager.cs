/*
 * Gives the game's ally features one static method per server endpoint under game/ally/, and none
 * of them keeps state between calls. Each method builds an optional dictionary body with
 * snake_case keys, passes its typed success callback through Wrap and hands the request to the
 * application's shared remote client. The caller's retry flag is forwarded unchanged and defaults
 * to true, while the last argument is always true. Read-only lookups such as GetStatus, GetAllies
 * and GetAllyStatsInfo send no body. Buying, dropping and the refund query identify the ally by
 * its integer user id.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using JALMELIO;

public class AllyManager: BaseManager {
	public static void GetStatus(RemoteSuccessCallback<AllyStatusPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		KrakenApplication.Instance.remoteClient.PerformRemoteCall(
			"game/ally/get_status/", Wrap(success), failure,
			retry, true
		);
	}

	public static void GetAllies(RemoteSuccessCallback<AllyListPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		KrakenApplication.Instance.remoteClient.PerformRemoteCall(
			"game/ally/get_allies/", Wrap(success), failure,
			retry, true
		);
	}

	/// <summary>
	/// Unlike the admin reset, even a raw JObject success callback is routed through Wrap here.
	/// </summary>
	public static void GetAllyStatsInfo(RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		KrakenApplication.Instance.remoteClient.PerformRemoteCall(
			"game/ally/get_ally_stats_info/", Wrap(success), failure,
			retry, true
		);
	}

	/// <summary>
	/// The cost bounds and the paging values go to the server exactly as given, with no range or
	/// order check on this side, so a minCost above maxCost is still sent.
	/// </summary>
	public static void SearchAllies(long maxCost, long minCost, int limit, int offset, RemoteSuccessCallback<AllyListPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var body = new Dictionary<string, object> {
			{ "max_cost", maxCost },
			{ "min_cost", minCost },
			{ "limit", limit },
			{ "offset", offset }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall(
			"game/ally/search_allies/", body, Wrap(success), failure,
			retry, true
		);
	}

	/// <summary>
	/// The username is sent as given, so an empty or null string reaches the server unchanged.
	/// </summary>
	public static void SearchAlliesByUsername(string allyUsername, RemoteSuccessCallback<AllyListPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var body = new Dictionary<string, object> {
			{ "ally_username", allyUsername }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall(
			"game/ally/search_allies_by_username/", body, Wrap(success), failure,
			retry, true
		);
	}

	public static void GetAlly(int allyUserId, RemoteSuccessCallback<Ally> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var body = new Dictionary<string, object> {
			{ "ally_user_id", allyUserId }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall(
			"game/ally/get_ally/", body, Wrap(success), failure,
			retry, true
		);
	}

	/// <summary>
	/// expectedCost travels with the purchase as expected_cost, so the cost the caller showed is
	/// included in the request alongside the ally id.
	/// </summary>
	public static void BuyAlly(int allyUserId, long expectedCost, RemoteSuccessCallback<AllyUpdate> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var body = new Dictionary<string, object> {
			{ "ally_user_id", allyUserId },
			{ "expected_cost", expectedCost },
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall(
			"game/ally/buy_ally/", body, Wrap(success), failure,
			retry, true
		);
	}

	/// <summary>
	/// Sends the same single-key body as DropAlly, but to the refund endpoint, and returns an
	/// AllyDropRefundPacket instead of an AllyUpdate.
	/// </summary>
	public static void GetDropAllyRefund(int allyUserId, RemoteSuccessCallback<AllyDropRefundPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var body = new Dictionary<string, object> {
			{ "ally_user_id", allyUserId }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall(
			"game/ally/get_drop_ally_refund/", body, Wrap(success), failure,
			retry, true
		);
	}

	public static void DropAlly(int allyUserId, RemoteSuccessCallback<AllyUpdate> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var body = new Dictionary<string, object> {
			{ "ally_user_id", allyUserId }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall(
			"game/ally/drop_ally/", body, Wrap(success), failure,
			retry, true
		);
	}
}
