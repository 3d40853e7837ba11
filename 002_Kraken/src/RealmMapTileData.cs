/// <summary>
/// One realm map tile after loading: its base and elevation tile types, the island it belongs to,
/// whether it is drawn and can be teleported to, and the tile of the site covering it (-1, -1 for
/// none).
/// </summary>
public class RealmMapTileData
{
	public RealmMapTileTypeData baseTileType;
	public RealmMapTileTypeData elevationTileType;
	public int islandId;
	public bool shouldRender;
	public bool teleportable;
	public int parentTileX = -1;
	public int parentTileY = -1;
	public int nearbyBiomes;
	public int nearbyCliffs;

	public RealmMapTileTypeData tileType
	{
		get
		{
			return baseTileType;
		}
	}
}
