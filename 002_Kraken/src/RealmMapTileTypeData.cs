using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A realm map tile type after loading: its art, zone, biome and the biomes of its four
/// neighbours, and one collider per biome outline drawn on it.
/// </summary>
public class RealmMapTileTypeData
{
	public string name;
	public bool isBiomeTransition;
	public string spriteId;
	public RealmMapZone zone;
	public RealmMapBiomeVariation biomeData;
	public RealmMapBiomeVariation[] adjacentBiomes = new RealmMapBiomeVariation[4];
	public Dictionary<string, PolygonCollider2D> polygons;
}
