using System.Collections.Generic;

/// <summary>
/// One side of a processed combat: its participants, split into the initiator's army and the
/// reinforcers, their totals, the viewed player's own share, and the troops still standing per
/// troop id.
/// </summary>
public class CombatSideCollection
{
	public readonly List<CombatParticipant> participants = new List<CombatParticipant>();

	public CombatParticipant initiatorParticipant;

	public readonly CombatParticipantCollection initiator = new CombatParticipantCollection();
	public readonly CombatParticipantCollection reinforcers = new CombatParticipantCollection();
	public readonly CombatParticipantCollection all = new CombatParticipantCollection();
	public readonly CombatParticipantCollection viewingTarget = new CombatParticipantCollection();

	public readonly Dictionary<int, long> currentTroops = new Dictionary<int, long>();

	public bool HasTroops
	{
		get
		{
			foreach (var amount in currentTroops.Values)
			{
				if (amount > 0)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Orders the participants as the timeline shows them: by engage time (none first), then by
	/// owner name.
	/// </summary>
	public void SortParticipants()
	{
		participants.Sort(CompareParticipants);
	}

	private static int CompareParticipants(CombatParticipant p1, CombatParticipant p2)
	{
		int t1 = p1.engageTime ?? int.MinValue;
		int t2 = p2.engageTime ?? int.MinValue;
		if (t1 != t2)
		{
			return t1.CompareTo(t2);
		}
		return string.CompareOrdinal(p1.ownerName, p2.ownerName);
	}
}
