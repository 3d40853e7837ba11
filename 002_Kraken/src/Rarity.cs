/// <summary>
/// Rarity grades, numbered as the data's rarity field (1 is the lowest).
/// </summary>
public enum Rarity
{
	BASIC = 1,
	COMMON = 2,
	UNCOMMON = 3,
	RARE = 4,
	EPIC = 5,
}
