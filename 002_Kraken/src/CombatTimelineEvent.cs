/// <summary>
/// One line of a battle report's timeline: a participant engaging or withdrawing, the result, or
/// garrisoned troops reviving.
/// </summary>
public class CombatTimelineEvent
{
	public enum Type
	{
		ENGAGE,
		WITHDRAW,
		RESULT,
		REVIVE
	}

	public readonly Type type;
	public readonly CombatParticipant participant;
	public readonly int timestamp;

	public CombatTimelineEvent(Type type, CombatParticipant participant, int timestamp)
	{
		this.type = type;
		this.participant = participant;
		this.timestamp = timestamp;
	}
}
