/// <summary>
/// The four city resources. The server numbers them 1 to 4 (resource ids, the "res1".."res4" cost
/// fields and the RESn attribute names); RES_n is the same value under its numeric name.
/// </summary>
public enum ResourceType
{
	GOLD = 1,
	FOOD = 2,
	STONE = 3,
	VILLAGER = 4,

	RES_1 = GOLD,
	RES_2 = FOOD,
	RES_3 = STONE,
	RES_4 = VILLAGER,
}
