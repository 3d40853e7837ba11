using System;

/// <summary>
/// One realm map tile as stored in the map asset; tile types are referred to by id.
/// </summary>
[Serializable]
public class SerializableRealmMapTileData
{
	public int id;
	public int baseTileType;
	/// <summary>
	/// Zero or below when the tile has no elevation layer.
	/// </summary>
	public int elevationTileType;
	public int islandId;
	public bool shouldRender;
	public bool teleportable;
	public int parentTileX;
	public int parentTileY;
	/// <summary>
	/// Bit masks of the biomes and cliffs around the tile.
	/// </summary>
	public int nearbyBiomes;
	public int nearbyCliffs;
}
