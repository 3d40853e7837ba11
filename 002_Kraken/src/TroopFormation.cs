/// <summary>
/// Row a troop takes in a march formation.
/// </summary>
public enum TroopFormation
{
	FRONT = 0,
	MIDDLE = 1,
	BACK = 2
}
