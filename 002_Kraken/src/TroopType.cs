/// <summary>
/// Troop class of a tech-tree troop.
/// </summary>
public enum TroopType
{
	NONE = 0,
	INFANTRY = 1,
	RANGED = 2,
	CAVALRY = 3,
	SIEGE = 4
}
