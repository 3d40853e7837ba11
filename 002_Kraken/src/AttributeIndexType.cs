/// <summary>
/// What the numeric suffix of an indexed attribute ("NAME_5") stands for.
/// </summary>
public enum AttributeIndexType
{
	NONE,
	TROOP,
	BIOME,
	PVE_LEVEL,
	HERO_BIOME,
}
