/// <summary>
/// A dragon that fought in a combat or gathering, with its experience before and after.
/// </summary>
public class CombatHero
{
	public int heroType;
	public int heroRank;
	public int heroTier;
	public int level;
	public long experienceBefore;
	public long experienceAfter;
}
