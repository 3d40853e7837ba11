/// <summary>
/// Biome ids of the three raid targets whose ally attack bonuses the profile shows (biomes 3, 4
/// and 5).
/// </summary>
public static class RaidTarget
{
	public const int CASTLE = 3;
	public const int TEMPLE = 4;
	public const int CHAPEL = 5;
}
