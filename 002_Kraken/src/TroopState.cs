/// <summary>
/// What happened to troops in a combat report.
/// </summary>
public enum TroopState
{
	SURVIVED,
	INJURED,
	KILLED,
	GARRISONED
}
