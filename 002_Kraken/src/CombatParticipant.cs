using System.Collections.Generic;

/// <summary>
/// One army in a combat: whose it is, which side it fought on, when it engaged and withdrew, its
/// troops per troop id and its dragons, and the attack and bonus numbers the server computed.
/// </summary>
public class CombatParticipant
{
	/// <summary>
	/// What happened to one troop type of the participant; survivedAmount includes the garrisoned
	/// troops.
	/// </summary>
	public class Troop
	{
		public int level;
		public long amount;
		public long survivedAmount;
		public long injuredAmount;
		public long killedAmount;
		public long garrisonedAmount;
	}

	public SiteType ownerType;
	public int ownerId;
	public string ownerName;
	public int? ownerGroupId;
	public string ownerGroupName;

	public CombatSide side;
	public CombatAction action;

	public int? engageTime;
	public int? withdrawTime;

	public Dictionary<int, Troop> troops = new Dictionary<int, Troop>();
	public List<CombatHero> heroes = new List<CombatHero>();

	public long troopSurvivedCount;
	public long troopInjuredCount;
	public long troopKilledCount;
	public long troopGarrisonedCount;

	public long attackBase;
	public long attackTotal;
	public long attackLoss;

	public int allyCount;
	public int allyResourceBonus;
	public int heroAttackMultiplier;
	public int allyAttackMultiplier;

	/// <summary>
	/// "[group]name" for a clan member, the bare name otherwise.
	/// </summary>
	public string displayName
	{
		get
		{
			if (ownerGroupId.HasValue && !string.IsNullOrEmpty(ownerGroupName))
			{
				return string.Format("[{0}]{1}", ownerGroupName, ownerName);
			}
			return ownerName;
		}
	}
}
