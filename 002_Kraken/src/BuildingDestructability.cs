/// <summary>
/// Whether the building on a land can be knocked down: there must be a building with data for
/// its level, and the town hall stays.
/// </summary>
public class BuildingDestructability
{
	public bool available;

	public static BuildingDestructability Get(int landId)
	{
		BuildingDestructability result = new BuildingDestructability();

		Land land;
		if (!Singleton<LandStore>.Instance.lands.TryGetValue(landId, out land) || land == null || land.userBuilding == null || land.userBuilding.level <= 0)
		{
			return result;
		}

		Building building;
		if (!Singleton<TechTreeStore>.Instance.techTree.buildings.TryGetValue(land.userBuilding.levelRegenUnitId, out building) || building == null || building.stats == null)
		{
			return result;
		}

		result.available = building.type != Building.Type.TOWN_HALL && building.stats.ContainsKey(land.userBuilding.level);
		return result;
	}
}
