using System;

/// <summary>
/// Food that gives a dragon value experience. A food of a biome feeds only dragons of that biome;
/// biome 0 feeds every dragon.
/// </summary>
[Serializable]
public class DragonFoodCounterUnit : InventoryCounterUnit
{
	public int biome;

	public bool ValidForHero(int heroType)
	{
		return biome == 0 || HeroService.GetHeroBiome(heroType) == biome;
	}
}
