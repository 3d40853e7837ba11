/// <summary>
/// Terrain biome of a realm map tile type. Tile biome keys name these members (any case); the
/// values are packed into the map data, so the largest must stay below 128.
/// </summary>
public enum RealmMapBiome
{
	Unknown = 0,
	Water = 1,
	Grassland = 2,
	Forest = 3,
	Desert = 4,
	Snow = 5,
	Mountain = 6,
	Swamp = 7
}
