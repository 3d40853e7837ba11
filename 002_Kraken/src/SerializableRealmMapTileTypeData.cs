using System;

/// <summary>
/// A tile type as stored in the realm map asset: ids and keys that RealmMap resolves into a
/// RealmMapTileTypeData after loading.
/// </summary>
[Serializable]
public class SerializableRealmMapTileTypeData
{
	/// <summary>
	/// Outline of one biome's area on the tile, as flat x,y pairs.
	/// </summary>
	[Serializable]
	public class Polygon
	{
		public string biome;
		public float[] points = new float[0];
	}

	public int id;
	public string name;
	public bool isBiomeTransition;
	public string spriteId;
	/// <summary>
	/// Id of the tile type's RealmMapZone.
	/// </summary>
	public string zone;
	/// <summary>
	/// Biome key (see RealmMapBiomeVariation.FromKey) of the tile and of its four neighbours.
	/// </summary>
	public string biomeData;
	public string[] adjacentBiomes = new string[4];
	public Polygon[] polygons = new Polygon[0];
}
