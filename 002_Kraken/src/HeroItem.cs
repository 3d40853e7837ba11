/// <summary>
/// A dragon in a troop row (a march, a scout report). Made from a march component only level and
/// type are known, and tier and rank are the player's own dragon's when it is one, else the
/// first ones.
/// </summary>
public class HeroItem : TroopRowItem
{
	public int heroType;
	public int heroTier;
	public int heroRank;
	public int level;

	public HeroItem(int heroType, int heroTier, int heroRank, int level)
	{
		this.heroType = heroType;
		this.heroTier = heroTier;
		this.heroRank = heroRank;
		this.level = level;
	}

	public HeroItem(int level, int heroType)
	{
		this.level = level;
		this.heroType = heroType;
		this.heroRank = (int)BaseHeroRankType.ONE;
		this.heroTier = 1;

		UserHero hero;
		if (HeroStore.Instance.userHeroes.TryGetValue(heroType, out hero) && hero != null)
		{
			if (hero.heroRank > 0)
				this.heroRank = hero.heroRank;
			if (hero.heroTier > 0)
				this.heroTier = hero.heroTier;
		}
	}
}
