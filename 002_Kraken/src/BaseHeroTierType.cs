/// <summary>
/// The tier of a dragon not hatched yet.
/// </summary>
public enum BaseHeroTierType
{
	NONE = 0,
}
