using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the game and device configuration received at login and resume, and answers the values
/// and prices read from them. Until the first packet the defaults of GameConfig and DeviceConfig
/// apply; a packet without a configuration keeps the current one.
/// </summary>
public class ConfigStore : KrakenBaseStore<ConfigStore>
{
	public GameConfig GameConfig { get; private set; }
	public DeviceConfig DeviceConfig { get; private set; }

	public ConfigStore()
	{
		GameConfig = new GameConfig();
		DeviceConfig = new DeviceConfig();
	}

	public void UpdateConfig(GameConfig config)
	{
		if (config != null)
		{
			GameConfig = config;
		}
	}

	public void UpdateDeviceConfig(DeviceConfig deviceConfig)
	{
		if (deviceConfig != null)
		{
			DeviceConfig = deviceConfig;
		}
	}

	public float pingPeriod { get { return GameConfig.pingPeriod; } }
	public float chatPollPeriod { get { return GameConfig.chatPollPeriod; } }
	public float userCityPollPeriod { get { return GameConfig.userCityPollPeriod; } }
	public float worldPollPeriod { get { return GameConfig.worldPollPeriod; } }
	public float noticesPollPeriod { get { return GameConfig.noticesPollPeriod; } }
	public float mailPollPeriod { get { return GameConfig.mailPollPeriod; } }
	public float questsPollPeriod { get { return GameConfig.questsPollPeriod; } }
	public float competitionsPollPeriod { get { return GameConfig.competitionsPollPeriod; } }
	public float worldSegmentSubscriptionExpiryPeriod { get { return GameConfig.worldSegmentSubscriptionExpiryPeriod; } }

	public bool storeEnabled { get { return GameConfig.storeEnabled; } }
	public bool storeIapPurchasesEnabled { get { return GameConfig.storeEnabled && GameConfig.storeIapPurchasesEnabled; } }
	public bool storePointsPurchasesEnabled { get { return GameConfig.storeEnabled && GameConfig.storePointsPurchasesEnabled; } }
	public bool forumEnabled { get { return GameConfig.forumEnabled; } }
	public List<int> postGroupCommentPrice { get { return GameConfig.postGroupCommentPrice; } }

	public int startingLandId { get { return GameConfig.startingLandId; } }
	public int maxBookmarkSlots { get { return GameConfig.maxBookmarkSlots; } }
	public List<int> rallyDurations { get { return GameConfig.rallyDurations ?? new List<int>(); } }
	public int keysForClanChest { get { return GameConfig.keysForClanChest; } }

	/// <summary>
	/// Gold it costs to scout the site; nothing without a site.
	/// </summary>
	public int GetScoutCost(Site site)
	{
		if (site == null || GameConfig.pricing == null)
		{
			return 0;
		}
		return Mathf.Max(0, GameConfig.pricing.scoutCost);
	}

	/// <summary>
	/// Points it costs to buy the given amounts: each amount times its resource's point price,
	/// rounded up. Negative amounts count as none.
	/// </summary>
	public int GetResourcesPrice(int gold, int food, int stone, int villager)
	{
		var prices = GameConfig.pricing != null ? GameConfig.pricing.resourcePointPrices : null;
		if (prices == null)
		{
			return 0;
		}
		int[] amounts = { gold, food, stone, villager };
		float total = 0f;
		for (int i = 0; i < amounts.Length && i < prices.Count; i++)
		{
			total += Mathf.Max(0, amounts[i]) * prices[i];
		}
		return Mathf.CeilToInt(total);
	}
}
