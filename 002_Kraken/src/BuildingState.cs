/// <summary>
/// How a building stands on a land, for the building dialog.
/// </summary>
public enum BuildingState
{
	NOTOWNED,
	UNDERCONSTRUCTION,
	OWNED,
}
