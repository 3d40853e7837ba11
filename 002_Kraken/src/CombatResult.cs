/// <summary>
/// How a combat ended, as the server reports it.
/// </summary>
public enum CombatResult
{
	NORMAL = 0,
	PVE_KILL = 1,
	PVE_WITHDRAW = 2,
	PVE_INVALID = 3,
	PVP_WITHDRAW = 4,
	PVP_SHIELD = 5,
	PVP_TELEPORT = 6,
	PVP_INVALID = 7
}
