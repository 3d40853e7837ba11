/*
 * Data shapes for resource nodes: the static node definition, a placed instance that resolves its
 * definition from the tech tree, the gathering activity at a node, and a packet bundling them with
 * world state. GatheringUtility estimates a node's remaining amount over time and maps reward
 * kinds to attribute contexts. SegmentEventData records an object's identity with its original and
 * destination coordinates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class ResourceNode
{
	public int id;
	public string name;
	public string displayedAsset;
	public string displayedPreviewBannerAsset;
	public string displayedResultBannerAsset;
	public int level;
	public int rewardType;
	public int rewardId;
	public int amount;
	public int gatheringRatePerMin;
	public int experience;
	public List<RewardDescription> rewardDescriptions;

	public Reward.Type RewardType
	{
		get
		{
			return (Reward.Type)rewardType;
		}
	}
}

public class ResourceNodeInstance
{
	public int resourceNodeId;
	public int instanceId;
	public int rewardType;
	public int rewardId;
	public int amount;

	private ResourceNode _resourceNode = null;

	public Reward.Type RewardType
	{
		get
		{
			return (Reward.Type)rewardType;
		}
	}

	public ResourceNode ResourceNode
	{
		get
		{
			// The lookup is repeated when nothing is cached or resourceNodeId changed since the
			// last lookup.
			if (_resourceNode == null || _resourceNode.id != resourceNodeId)
			{
				_resourceNode = Singleton<TechTreeStore>.Instance.techTree.resourceNodes.GetValueOrDefault(resourceNodeId, false);

				if (_resourceNode == null)
				{
					// When the definition is missing, the cache stays null, so every read repeats
					// both the lookup and this report.
					KrakenApplication.Instance.feedbackManager.SendDebugInfo("ResourceNodeInstance - TechTreeStore does not have resource node for id: " + resourceNodeId, null, null, true);
				}
			}

			return _resourceNode;
		}
	}
}

public class ResourceGathering : ActivityModel
{
	public int instanceId;
	public int resNodeId;
	public string ownerName;
	public string ownerGroupName;
	public int rewardType;
	public int rewardId;
	public int x;
	public int y;
	public int? resultGatheringInstanceId;
	public int originalAmount;
	public int amountGathered;
	public float gatheringRate;
	public int endTime;
	public int? lastCombatInstanceId;
	public int lastUpdateTime;
	public bool collected;
	public Dictionary<int, CombatHero> heroes;
	public List<CombatLoot> rewards;
	public bool viewed;
	public bool completed;

	public Reward.Type RewardType
	{
		get
		{
			return (Reward.Type)rewardType;
		}
	}

	private DateTime? _endDateTime;
	public DateTime? EndDateTime
	{
		get
		{
			if (!_endDateTime.HasValue)
			{
				// Converted once and then kept. Later changes to endTime are not reflected.
				_endDateTime = KrakenUtility.TimestampToDateTime(endTime);
			}

			return _endDateTime;
		}
	}

	public bool IsEnded
	{
		get
		{
			// Ended either by the completed flag or once the end time is at or before the current
			// server time.
			return completed || (EndDateTime.HasValue && EndDateTime.Value <= Singleton<TimeSyncStore>.Instance.CurrentServerTime);
		}
	}

	private List<CombatLoot> droppedRewards;
	public List<CombatLoot> DroppedRewards
	{
		get
		{
			if (droppedRewards == null)
			{
				droppedRewards = new List<CombatLoot>();
				foreach (var reward in rewards)
				{
					// Rewards of another type or id count as dropped in full. A reward of the
					// node's own kind counts only for the part above amountGathered.
					if (reward.rewardType != RewardType || reward.rewardId != rewardId)
					{
						droppedRewards.Add(reward);
					}
					else if (reward.amount > amountGathered)
					{
						// Example: 500 of the node's resource with 350 gathered gives a dropped
						// entry of 150.
						var dropped = new CombatLoot(reward.rewardType, reward.rewardId, reward.amount - amountGathered, reward.amountNotCollected);
						droppedRewards.Add(dropped);
					}
				}
			}
			return droppedRewards;
		}
	}
}

public class ResourceNodeInstancePacket
{
	public ResourceNodeInstance resourceNodeInstance;
	public ResourceGathering resourceGathering;
	public List<RewardDescription> rewardDescriptions;
	public WorldStatePacket worldState;
}

public class GatheringUtility
{
	///
	/// Gets the resource gathering current node amount
	/// PARAM:
	/// gatheringActivity: Activity containing the gathering instance   	
	/// startingAmountOfGatheringActivity: Starting amount of the gathering activity
	/// RETURN: Float of current node amount	
	/// 
	public static float GetCurrentNodeAmount(Activity gatheringActivity, float startingAmountOfGatheringActivity)
	{
		float currentAmount = startingAmountOfGatheringActivity;

		if (gatheringActivity != null)
		{
			if (gatheringActivity.startTime.HasValue)
			{
				if (gatheringActivity.endTime.HasValue)
				{
					// Whole seconds between the start and end timestamps. Zero or negative
					// durations leave the starting amount unchanged.
					int totalDuration = gatheringActivity.endTime.Value - gatheringActivity.startTime.Value;

					if (totalDuration > 0 && currentAmount > 0)
					{
						float amountRemainingAtEndTime = (float)gatheringActivity.size.GetValueOrDefault();
						float timeDurationFromStart = (float)(Singleton<TimeSyncStore>.Instance.CurrentServerTime - gatheringActivity.StartDateTime.Value).TotalSeconds;
						// Linear decline from the starting amount toward the activity size at end
						// time. Example: start 1000, size 200, duration 400 s and 100 s elapsed
						// give 1000 - (800/400)*100 = 800.
						currentAmount -= ((currentAmount - amountRemainingAtEndTime) / totalDuration) * timeDurationFromStart;
					}
				}
			}
		}
		// Negative estimates are clamped to zero.
		return Mathf.Max(currentAmount, 0.0f);
	}

	///
	/// Convert resource node type and amount to a AttributeContext
	/// PARAM:
	/// rewardType: Reward types e.g JEWEL, RESOURCE
	/// rewardId: Type of reward like steel for resource
	/// RETURN: Corresponding Attribute context
	/// 
	public static AttributeContext GetAttributeContext(Reward.Type rewardType, int rewardId)
	{
		AttributeContext attributeContext = AttributeContext.NONE;

		if (rewardType == Reward.Type.RESOURCE)
		{
			// Resource ids other than the four listed leave the context at NONE.
			switch (rewardId)
			{
				case (int)ResourceType.RES_1:
					attributeContext = AttributeContext.RES1;
					break;
				case (int)ResourceType.RES_2:
					attributeContext = AttributeContext.RES2;
					break;
				case (int)ResourceType.RES_3:
					attributeContext = AttributeContext.RES3;
					break;
				case (int)ResourceType.RES_4:
					attributeContext = AttributeContext.RES4;
					break;
			}
		}
		else if (rewardType == Reward.Type.JEWEL)
		{
			attributeContext = AttributeContext.JEWEL;
		}
		else
		{
			// Every reward type other than RESOURCE and JEWEL maps to SPECIAL.
			attributeContext = AttributeContext.SPECIAL;
		}
		return attributeContext;
	}
}

public class SegmentEventData
{
	public int segmentId;
	public int objectType;
	public int objectId;
	public int? originalX;
	public int? originalY;
	public int? originalDestinationX;
	public int? originalDestinationY;
}
