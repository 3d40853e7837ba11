/// <summary>
/// The level a dragon starts at.
/// </summary>
public enum BaseHeroLevelType
{
	TIER_ONE = 1,
}
