/// <summary>
/// What a city land holds now. The value is summed into land-state prerequisites
/// (PrerequisiteSet.AreLandStatesMet), so the numbers are part of the data.
/// </summary>
public enum LandState
{
	UNEXPLORED = 1,
	PVE = 2,
	COLLECTABLE = 3,
	UNBUILT = 4,
	BUILT = 5,
}
