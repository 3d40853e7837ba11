/// <summary>
/// ResourceType plus the premium currency; the shared members keep ResourceType's numbers so the
/// two convert by cast (ResourceTypeExtension).
/// </summary>
public enum ExtendedResourceType
{
	GOLD = ResourceType.GOLD,
	FOOD = ResourceType.FOOD,
	STONE = ResourceType.STONE,
	VILLAGER = ResourceType.VILLAGER,
	JADE = 5,
}
