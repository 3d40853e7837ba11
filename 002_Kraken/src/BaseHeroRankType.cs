/// <summary>
/// Dragon ranks with a meaning of their own: not hired yet, and the first rank (the tech tree
/// keys a dragon's ranks from 1).
/// </summary>
public enum BaseHeroRankType
{
	NOT_HIRED = 0,
	ONE = 1,
}
