/// <summary>
/// Where one of the player's buildings stands: the land and the building id; Level reads the
/// building's level on that land now.
/// </summary>
public class UserBuildingLocation
{
	public int landId;
	public int buildingId;

	public UserBuildingLocation(int landId, int buildingId)
	{
		this.landId = landId;
		this.buildingId = buildingId;
	}

	public int Level
	{
		get
		{
			Land land;
			if (Singleton<LandStore>.Instance.lands.TryGetValue(landId, out land) && land != null && land.userBuilding != null)
			{
				return land.userBuilding.level;
			}
			return 0;
		}
	}
}
