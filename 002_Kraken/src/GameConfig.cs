using System.Collections.Generic;

/// <summary>
/// Game settings the server sends at login and resume: poll periods, prices, feature switches and
/// combat tuning. The defaults hold until the first packet arrives.
/// </summary>
public class GameConfig
{
	// Polling, in seconds
	public float pingPeriod = 10f;
	public float chatPollPeriod = 5f;
	public float userCityPollPeriod = 30f;
	public float worldPollPeriod = 5f;
	public float noticesPollPeriod = 30f;
	public float mailPollPeriod = 60f;
	public float questsPollPeriod = 60f;
	public float competitionsPollPeriod = 60f;
	public float rallyPollPeriod = 10f;
	public float worldSegmentSubscriptionExpiryPeriod = 60f;
	/// <summary>Wait before polling an activity's data after its timer ends.</summary>
	public float activityDataPollDelay = 1f;
	/// <summary>Wait before polling a world timer's completion while subscribed.</summary>
	public float worldCompletionPollDelay = 2f;

	// Connection
	/// <summary>Pings go over the open subscription socket instead of HTTP.</summary>
	public bool wsPingEnabled = false;
	/// <summary>Requests may be routed over the open subscription socket.</summary>
	public bool wsRouteRequest = false;

	// Features
	public bool storeEnabled = true;
	public bool storeIapPurchasesEnabled = true;
	public bool storePointsPurchasesEnabled = true;
	public bool forumEnabled = false;
	/// <summary>Resource price of a diplomacy board comment, by resource id from 1; null turns
	/// the board off.</summary>
	public List<int> postGroupCommentPrice;

	// World
	public int startingLandId = 1;
	public int realmUnlockTownhallLevel = 1;
	public float marchSpeedBase = 1f;
	public int maxBookmarkSlots = 10;
	/// <summary>Marches a player may have out at once.</summary>
	public int marchSlots = 3;
	/// <summary>Rally wait times offered, in seconds (the server's list: a list set here would be added to).</summary>
	public List<int> rallyDurations;
	public int keysForClanChest = 10;

	public PricingConfig pricing = new PricingConfig();
	public CombatConfig combat = new CombatConfig();

	public class PricingConfig
	{
		public int marchSpeedupPointCost = 10;
		public int rallyMarchSpeedupPointCost = 20;
		/// <summary>Gold a scout march costs.</summary>
		public int scoutCost = 0;
		/// <summary>Points per unit of resource, by resource id from 1 (gold, food, stone,
		/// villagers).</summary>
		public List<float> resourcePointPrices = new List<float> { 0.01f, 0.01f, 0.01f, 0.1f };
	}

	public class CombatConfig
	{
		/// <summary>How much a countered troop type loses (and a countering one gains), 0..1.</summary>
		public float rpsCounterEfficiency = 0.25f;
		/// <summary>The largest bonus the rock-paper-scissors match-up can give.</summary>
		public float rpsMaxBonus = 0.5f;
		/// <summary>Shape of the bonus curve between no and full advantage.</summary>
		public float rpsBonusCurvature = 0.5f;
	}
}
