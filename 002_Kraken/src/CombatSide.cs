/// <summary>
/// Side a participant or character fights on; NONE for characters outside a combat.
/// </summary>
public enum CombatSide
{
	NONE = 0,
	ATTACKER = 1,
	DEFENDER = 2
}
