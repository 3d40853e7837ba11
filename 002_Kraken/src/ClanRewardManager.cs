/*
 * Requests clan chest reward data from the server: stats for the current user, stats for a given
 * group, and collecting one chest instance. The typed success callbacks are passed through Wrap,
 * while failures arrive as raw JObject.
 */
using JALMELIO;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class ClanRewardManager : BaseManager
{
	public static void GetClanChestRewardStats(RemoteSuccessCallback<ClanChestRewardStats> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		// Uses the PerformRemoteCall overload that takes no parameter dictionary, so this request
		// sends no parameters.
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/clan_reward/get_user_clan_chest_reward_stats/", Wrap(success), failure, retry, true);
	}

	public static void GetClanChestRewardStatsForGroup(int groupId, RemoteSuccessCallback<ClanChestRewardStats> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "group_id", groupId }
		};

		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/clan_reward/get_group_clan_chest_reward_stats/", parameters, Wrap(success), failure, retry, true);
	}

	/// <summary>
	/// instanceId names the chest to collect, and the reply is read as a reward collecting packet.
	/// </summary>
	public static void CollectClanChest(int instanceId, RemoteSuccessCallback<RewardCollectingPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "instance_id", instanceId }
		};

		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/clan_reward/collect_user_clan_chest/", parameters, Wrap(success), failure, retry, true);
	}
}
