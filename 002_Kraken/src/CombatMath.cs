using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Client-side estimates for a march being set up, from the tech-tree troop stats with the
/// player's attribute modifiers: its attack power and carry load, its speed (the slowest troop's)
/// and its gathering rate at a resource node. Troops are given as troop id to amount.
/// </summary>
public static class CombatMath
{
	/// <summary>
	/// Sums attack (power) and load over the troops; troops unknown to the tech tree or of amount 0
	/// add nothing.
	/// </summary>
	public static void CalculateMarchStats(Dictionary<int, ulong> troops, List<int> heroIds, AttributeContext context, int biome, Site site, out float power, out long load)
	{
		power = 0f;
		load = 0;
		if (troops == null)
		{
			return;
		}

		var techTreeTroops = Singleton<TechTreeStore>.Instance.techTree.troops;
		float totalLoad = 0f;
		foreach (KeyValuePair<int, ulong> entry in troops)
		{
			Troop troop;
			if (entry.Value == 0 || !techTreeTroops.TryGetValue(entry.Key, out troop) || troop == null)
			{
				continue;
			}

			power += TroopService.GetTroopAttributeSingle(troop, AttributeType.ATTACK, entry.Value, context, heroIds, biome);
			totalLoad += TroopService.GetTroopAttributeSingle(troop, AttributeType.LOAD, entry.Value, context, heroIds, biome);
		}
		load = (long)totalLoad;
	}

	/// <summary>
	/// A march moves at its slowest troop's speed (tiles per second); without troops it uses the
	/// default march speed.
	/// </summary>
	public static float CalculateMarchSpeed(Dictionary<int, ulong> troops, List<int> heroIds, AttributeContext context)
	{
		float speed = float.MaxValue;
		if (troops != null)
		{
			var techTreeTroops = Singleton<TechTreeStore>.Instance.techTree.troops;
			foreach (KeyValuePair<int, ulong> entry in troops)
			{
				Troop troop;
				if (entry.Value == 0 || !techTreeTroops.TryGetValue(entry.Key, out troop) || troop == null)
				{
					continue;
				}

				float troopSpeed = TroopService.GetTroopAttributeSingle(troop, AttributeType.MARCH_SPEED, 1f, context, heroIds);
				if (troopSpeed > 0f)
				{
					speed = Mathf.Min(speed, troopSpeed);
				}
			}
		}

		return speed == float.MaxValue ? March.DEFAULT_MARCH_SPEED : speed;
	}

	/// <summary>
	/// Resources gathered per second at the site's resource node: the node's rate per minute with
	/// the player's gathering modifiers; 0 without troops or without a resource node.
	/// </summary>
	public static void CalculateGatherRate(Dictionary<int, ulong> troops, List<int> heroIds, AttributeContext context, int biome, Site site, out float rate)
	{
		rate = 0f;
		if (site == null || site.resourceNode == null || troops == null)
		{
			return;
		}

		bool hasTroops = false;
		foreach (ulong amount in troops.Values)
		{
			if (amount > 0)
			{
				hasTroops = true;
				break;
			}
		}
		if (!hasTroops)
		{
			return;
		}

		float baseRate = site.resourceNode.gatheringRatePerMin / 60f;
		rate = Singleton<AttributeStore>.Instance.Query(AttributeType.GATHERING_RATE, baseRate, context, AttributeTarget.GENERAL);
	}
}
