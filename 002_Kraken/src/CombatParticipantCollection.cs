using System.Collections.Generic;

/// <summary>
/// Sums of a group of combat participants (a side's initiator, its reinforcers, all of it, or the
/// viewed player's own army) for the battle report: troop counts, troop stacks per outcome,
/// dragons, attack and bonus numbers.
/// </summary>
public class CombatParticipantCollection
{
	public string ownerName;

	public readonly List<CombatParticipant> participants = new List<CombatParticipant>();

	public long troopSurvivedCount;
	public long troopInjuredCount;
	public long troopKilledCount;
	public long troopGarrisonedCount;
	public long troopWithdrewCount;

	public int heroCount;

	public long attackBase;
	public long attackTotal;
	public long attackLoss;

	public int allyCount;
	public int allyResourceBonus;
	public int heroAttackMultiplier;
	public int allyAttackMultiplier;

	public readonly List<TroopItem> troopSurvivedList = new List<TroopItem>();
	public readonly List<TroopItem> troopInjuredList = new List<TroopItem>();
	public readonly List<TroopItem> troopKilledList = new List<TroopItem>();
	public readonly List<TroopItem> troopGarrisonedList = new List<TroopItem>();

	/// <summary>
	/// Every troop that went in: survivors (garrisoned ones included), injured and killed.
	/// </summary>
	public long troopTotalCount
	{
		get
		{
			return troopSurvivedCount + troopInjuredCount + troopKilledCount;
		}
	}

	/// <summary>
	/// The dragons of all participants in the collection, in participant order.
	/// </summary>
	public List<CombatHero> heroes
	{
		get
		{
			var heroes = new List<CombatHero>();
			foreach (var participant in participants)
			{
				if (participant.heroes != null)
				{
					heroes.AddRange(participant.heroes);
				}
			}
			return heroes;
		}
	}

	public List<TroopItem> GetTroopList(TroopState state)
	{
		switch (state)
		{
			case TroopState.INJURED:
				return troopInjuredList;
			case TroopState.KILLED:
				return troopKilledList;
			case TroopState.GARRISONED:
				return troopGarrisonedList;
			default:
				return troopSurvivedList;
		}
	}

	/// <summary>
	/// Adds troops to the stack of the same troop and level in the list for the outcome, or starts
	/// a new stack; nothing is added for an amount of zero or less.
	/// </summary>
	public void AddTroop(TroopState state, int troopId, int level, long amount)
	{
		if (amount <= 0)
		{
			return;
		}

		var list = GetTroopList(state);
		foreach (var item in list)
		{
			if (item.troopId == troopId && item.level == level)
			{
				item.amount += (ulong)amount;
				return;
			}
		}
		list.Add(new TroopItem(troopId, level, (ulong)amount));
	}
}
