/// <summary>
/// Biome of a building or dragon tier; UNKNOWN when none is known. Other biomes are numbered by
/// the data (WorldService.GetBiomeName).
/// </summary>
public enum BuildingBiomeType
{
	UNKNOWN = 0,
}
