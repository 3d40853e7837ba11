/*
 * Turns the city and land actions into server calls: attacking a land, exploring it, building on
 * it, speeding either timer up with points or tokens, collecting drops, assigning defending heroes
 * and polling a land's state. Each method packs its arguments into a parameter dictionary and
 * hands it to the remote client with raw JObject callbacks. Every call except PollLand passes true
 * as the argument that Ping labels check for redirect. DefenceLink is the one member that opens a
 * dialog instead of calling the server.
 */
using JALMELIO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class CityManager : BaseManager
{
	/// <summary>
	/// Heroes and troops are sent as JSON strings, not nested objects. Heroes [3, 7] becomes
	/// "[3,7]", and troops {5: 100} becomes {"5":100} because Json.NET writes dictionary keys as
	/// strings. The notice store's current last id is read at the moment of the call.
	/// </summary>
	public static void AttackLandPve(int landId, List<int> heroes, Dictionary<int, ulong> troops, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "land_id", landId },
			{ "heroes", JsonConvert.SerializeObject(heroes) },
			{ "troops", JsonConvert.SerializeObject(troops) },
			{ "notices_last_id", Singleton<NoticeStore>.Instance.lastId }
		};

		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/city/attack_land_pve", parameters, success, failure, retry, true);
	}

	/// <summary>
	/// usePoints is forwarded as a boolean next to the land id; the same flag appears on building
	/// construction.
	/// </summary>
	public static void StartLandExploration(int landId, bool usePoints, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "land_id", landId },
			{ "use_points", usePoints }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/city/start_land_exploration/", parameters, success, failure, retry, true);
	}

	public static void SpeedupLandExploration(int landId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "land_id", landId }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/city/speedup_land_exploration/", parameters, success, failure, retry, true);
	}

	/// <summary>
	/// The token variant names which speedup token to spend and how many, alongside the land id.
	/// </summary>
	public static void SpeedupLandExplorationToken(int landId, int speedupTokenId, int amount, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "land_id", landId },
			{ "speedup_token_id", speedupTokenId },
			{ "amount", amount }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/city/speedup_land_exploration_token/", parameters, success, failure, retry, true);
	}

	public static void CollectLandDrops(int landId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "land_id", landId }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/city/collect_land_drops/", parameters, success, failure, retry, true);
	}

	public static void StartBuildingConstruction(int landId, int buildingId, int buildingLevel, bool usePoints, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "land_id", landId },
			{ "building_id", buildingId },
			{ "building_level", buildingLevel },
			{ "use_points", usePoints }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/city/start_building_construction/", parameters, success, failure, retry, true);
	}

	public static void SpeedupBuildingConstruction(int landId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "land_id", landId }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/city/speedup_building_construction/", parameters, success, failure, retry, true);
	}

	/// <summary>
	/// Mirrors the exploration token speedup, but targets the land's building construction
	/// endpoint.
	/// </summary>
	public static void SpeedupBuildingConstructionToken(int landId, int speedupTokenId, int amount, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "land_id", landId },
			{ "speedup_token_id", speedupTokenId },
			{ "amount", amount }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/city/speedup_building_construction_token/", parameters, success, failure, retry, true);
	}

	/// <summary>
	/// Only the hero list is sent, serialized to a JSON string in the same way as in AttackLandPve.
	/// </summary>
	public static void AssignDefence(List<int> heroes, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "heroes", JsonConvert.SerializeObject(heroes) }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/city/assign_defence", parameters, success, failure, retry, true);
	}

	/// <summary>
	/// Opens the city defence dialog through the screen controller and makes no server request.
	/// </summary>
	public static void DefenceLink()
	{
		KrakenScreenController.Instance.ShowDialog<CityDefenceDialogController>();
	}

	/// <summary>
	/// Unlike AttackLandPve, the caller supplies the notice last id here, and this call passes
	/// false for the redirect flag.
	/// </summary>
	public static void PollLand(int landId, int noticesLastId, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "land_id", landId },
			{ "notices_last_id", noticesLastId }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/city/poll_land/", parameters, success, failure, retry, false);
	}
}
