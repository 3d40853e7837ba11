using JALMELIO.Utility;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Clan chests: the clan hub opened on its chest tab (with the player's chest progress fetched
/// fresh) and collecting a chest, whose rewards are then revealed.
/// </summary>
public class ClanRewardService
{
	public static void ClanChestLink()
	{
		KrakenScreenController.Instance.HideAll();
		KrakenScreenController.Instance.ShowDialog<ClanHubDialogController>(ClanHubDialogController.Tab.ClanChestTab);

		ClanRewardManager.GetClanChestRewardStats(
			stats => Singleton<ClanRewardStore>.Instance.OnRewardStatsUpdate(stats),
			(JObject data, string message) => Logging.LogWarning("ClanRewardService: chest stats not loaded: {0}", message));
	}

	/// <summary>
	/// Collects the chest; on success it leaves the store and its rewards are shown.
	/// </summary>
	public static void CollectClanChest(GameObject requestingController, UserClanChest userClanChest)
	{
		if (userClanChest == null)
		{
			return;
		}

		ActivityIndicatorController.StartActivityIndicator(requestingController, true);
		ClanChest clanChest = userClanChest.ClanChest;
		ClanRewardManager.CollectClanChest(userClanChest.instanceId,
			(RewardCollectingPacket packet) =>
			{
				ActivityIndicatorController.StopActivityIndicator(requestingController);

				UserClanChest collected = (UserClanChest)userClanChest.Clone();
				collected.collected = true;
				Singleton<ClanRewardStore>.Instance.OnClanChestsUpdate(new System.Collections.Generic.List<UserClanChest> { collected });

				KrakenScreenController.Instance.ShowModal<ChestRevealModalController>(clanChest != null ? clanChest.displayedAsset : null, packet);
			},
			KrakenUtility.GetDefaultFailureCallback(requestingController));
	}
}
