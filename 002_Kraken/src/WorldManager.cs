/*
 * Static wrappers around the remote client for world, march, spell and bookmark requests. Most
 * methods pack their arguments into a string-keyed dictionary using the server's field names, then
 * call PerformRemoteCall with a game/world endpoint, the callbacks and a retry flag. Success
 * callbacks that take a typed packet pass through Wrap, while JObject callbacks go straight
 * through. Retry defaults to true for most lookups, recalls and bookmark edits, and to false for
 * march sends, spell casts, bookmark creation and GetUserCity.
 */
using JALMELIO.Utility;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

public class WorldManager : JALMELIO.BaseManager {
	/// <summary>
	/// segmentIds goes into the data as the enumerable itself rather than as a JSON string; only
	/// the two poll methods pass the extra trailing false.
	/// </summary>
	public static void PollWorldStateBySegments(IEnumerable<int> segmentIds, bool includeFutureObjects, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"segment_ids", segmentIds},
			{"include_future_objects", includeFutureObjects},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/poll_world_state_by_segments", data, success, failure, retry, false);
	}

	/// <summary>
	/// Same call shape as the segment poll, but it carries only include_future_objects.
	/// </summary>
	public static void PollClanRallyStateState(bool includeFutureObjects, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"include_future_objects", includeFutureObjects},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/poll_clan_rally_state", data, success, failure, retry, false);
	}

	/// <summary>
	/// No data dictionary is sent, and the response arrives as a UserCityPacket through Wrap.
	/// </summary>
	public static void GetUserCity(RemoteSuccessCallback<UserCityPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = false) {
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/get_user_city", Wrap(success), failure, retry);
	}

	/// <summary>
	/// Sends the march_type and march_id pair, the same fields that RecallUserMarch and
	/// SendbackOtherUserMarch use.
	/// </summary>
	public static void GetUserMarch(int marchType, int marchId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"march_type", marchType},
			{"march_id", marchId},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/get_user_march", data, success, failure, retry: retry);
	}

	/// <summary>
	/// Same shape as GetUserMarch, with activity_type and activity_id.
	/// </summary>
	public static void GetUserActivity(int activityType, int activityId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"activity_type", activityType},
			{"activity_id", activityId},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/get_user_activity", data, success, failure, retry: retry);
	}

	/// <summary>
	/// heroes and troops are serialized to JSON strings before going into the data, so they travel
	/// as string fields in the payload; troops maps an int key to a UInt64 value.
	/// </summary>
	public static void SendUserOffensiveMarch(int targetType, int targetId, int targetX, int targetY, List<int> heroes, Dictionary<int, UInt64> troops, int departureDelay, int? rallyDuration, RemoteSuccessCallback<UserMarchPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = false) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"target_type", targetType},
			{"target_id", targetId},
			{"target_x", targetX},
			{"target_y", targetY},
			{"heroes", JsonConvert.SerializeObject(heroes)},
			{"troops", JsonConvert.SerializeObject(troops)},
			{"departure_delay", departureDelay},
		};
		// rally_duration is added only when a value is given; with null, the key is left out
		// rather than sent as null.
		if (rallyDuration.HasValue) { data["rally_duration"] = rallyDuration.Value; }
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/send_user_offensive_march", data, Wrap(success), failure, retry);
	}

	/// <summary>
	/// Like the offensive march, but without heroes, departure delay or rally duration.
	/// </summary>
	public static void SendUserDefensiveMarch(int targetType, int targetId, int targetX, int targetY, Dictionary<int, UInt64> troops, RemoteSuccessCallback<UserMarchPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = false) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"target_type", targetType},
			{"target_id", targetId},
			{"target_x", targetX},
			{"target_y", targetY},
			{"troops", JsonConvert.SerializeObject(troops)},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/send_user_defensive_march", data, Wrap(success), failure, retry);
	}

	/// <summary>
	/// combat_instance_id is required here, whereas the gathering march makes it optional.
	/// </summary>
	public static void SendUserRallyJoinMarch(int targetType, int targetId, int targetX, int targetY, Dictionary<int, UInt64> troops, int combatInstanceId, RemoteSuccessCallback<UserMarchPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = false) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"target_type", targetType},
			{"target_id", targetId},
			{"target_x", targetX},
			{"target_y", targetY},
			{"troops", JsonConvert.SerializeObject(troops)},
			{"combat_instance_id", combatInstanceId},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/send_user_rally_join_march", data, Wrap(success), failure, retry);
	}

	public static void SendUserGatheringMarch(int targetType, int targetId, int targetX, int targetY, List<int> heroes, Dictionary<int, UInt64> troops, int? combatInstanceId, RemoteSuccessCallback<UserMarchPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = false) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"target_type", targetType},
			{"target_id", targetId},
			{"target_x", targetX},
			{"target_y", targetY},
			{"heroes", JsonConvert.SerializeObject(heroes)},
			{"troops", JsonConvert.SerializeObject(troops)},
		};
		// The key is present only when combatInstanceId has a value.
		if (combatInstanceId.HasValue) { data["combat_instance_id"] = combatInstanceId.Value; }
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/send_user_gathering_march", data, Wrap(success), failure, retry);
	}

	/// <summary>
	/// Sends only the target type, id and coordinates, with no troops or heroes.
	/// </summary>
	public static void SendUserScoutingMarch(int targetType, int targetId, int targetX, int targetY, RemoteSuccessCallback<UserMarchPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = false) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"target_type", targetType},
			{"target_id", targetId},
			{"target_x", targetX},
			{"target_y", targetY},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/send_user_scouting_march", data, Wrap(success), failure, retry);
	}

	/// <summary>
	/// Targets a coordinate pair only, with no target type or id.
	/// </summary>
	public static void SendUserCastingMarch(int targetX, int targetY, int spellId, int spellLevel, RemoteSuccessCallback<UserMarchPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = false) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"target_x", targetX},
			{"target_y", targetY},
			{"spell_id", spellId},
			{"spell_level", spellLevel},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/send_user_casting_march", data, Wrap(success), failure, retry);
	}

	/// <summary>
	/// The four amounts go as Int64 fields res1 to res4, and no target type is sent.
	/// </summary>
	public static void SendUserResourceMarch(int targetId, int targetX, int targetY, Int64 res1, Int64 res2, Int64 res3, Int64 res4, RemoteSuccessCallback<UserMarchPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = false) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"target_id", targetId},
			{"target_x", targetX},
			{"target_y", targetY},
			{"res1", res1},
			{"res2", res2},
			{"res3", res3},
			{"res4", res4},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/send_user_resource_march", data, Wrap(success), failure, retry);
	}

	/// <summary>
	/// Retry defaults to true here, unlike the march send methods.
	/// </summary>
	public static void RecallUserMarch(int marchType, int marchId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"march_type", marchType},
			{"march_id", marchId},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/recall_user_march", data, success, failure, retry: retry);
	}

	/// <summary>
	/// Calls the return_other_user_march endpoint with the same march_type and march_id pair that
	/// RecallUserMarch sends.
	/// </summary>
	public static void SendbackOtherUserMarch(int marchType, int marchId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"march_type", marchType},
			{"march_id", marchId},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/return_other_user_march", data, success, failure, retry: retry);
	}

	/// <summary>
	/// Unlike the casting march, this passes a raw JObject to success and defaults to no retry.
	/// </summary>
	public static void ApplyInstantSpell(int spellId, int targetX, int targetY, System.Collections.Generic.Dictionary<string, object> clientState, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = false) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"spell_id", spellId},
			{"target_x", targetX},
			{"target_y", targetY},
		};
		// client_state is left out for a null or empty dictionary; otherwise the whole dictionary
		// is serialized into one JSON string.
		if (clientState != null && clientState.Count > 0) {
			data["client_state"] = JsonConvert.SerializeObject(clientState);
		}

		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/apply_instant_spell", data, success, failure, retry);
	}

	/// <summary>
	/// The response reaches success as a SmallPvePacket through Wrap.
	/// </summary>
	public static void GetSmallPve(int pveInstanceId, RemoteSuccessCallback<SmallPvePacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"pve_instance_id", pveInstanceId},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/get_small_pve", data, Wrap(success), failure, retry: retry);
	}

	/// <summary>
	/// Same pattern, with resource_node_instance_id and a ResourceNodeInstancePacket.
	/// </summary>
	public static void GetResourceNodeInstance(int resourceNodeInstanceId, RemoteSuccessCallback<ResourceNodeInstancePacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"resource_node_instance_id", resourceNodeInstanceId},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/get_resource_node_instance", data, Wrap(success), failure, retry: retry);
	}

	/// <summary>
	/// Sends no data dictionary, like GetUserCity.
	/// </summary>
	public static void GetBookmarks(RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/get_bookmarks", success, failure, retry: retry);
	}

	/// <summary>
	/// The bookmark type enum is sent as its integer value; the response arrives as a
	/// BookmarksPacket through Wrap.
	/// </summary>
	public static void CreateBookmark(int x, int y, string name, Bookmark.Type bookmarkType, RemoteSuccessCallback<BookmarksPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = false) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"x", x},
			{"y", y},
			{"name", name},
			{"bookmark_type", (int)bookmarkType},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/create_bookmark", data, Wrap(success), failure, retry);
	}

	/// <summary>
	/// Sends bookmark_id with the new name and passes a raw JObject to success.
	/// </summary>
	public static void RenameBookmark(int bookmarkId, string name, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"bookmark_id", bookmarkId},
			{"name", name},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/rename_bookmark", data, success, failure, retry: retry);
	}

	/// <summary>
	/// Sends only bookmark_id, and retry defaults to true.
	/// </summary>
	public static void DeleteBookmark(int bookmarkId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
		var data = new System.Collections.Generic.Dictionary<string, object>() {
			{"bookmark_id", bookmarkId},
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/world/delete_bookmark", data, success, failure, retry: retry);
	}
}
