using UnityEngine;

/// <summary>
/// Tundra spawn settings for glaciers, snow banks, forests and ice flow.
/// </summary>
[System.Serializable]
public class TundraSettings {

	[Tooltip ("Every biome should have a unique origin point on the noise map, to prevent undesired continuity between biomes.")]
	/// <summary>
	/// The offset from the sharp noise map.
	/// Every biome should have a unique offset. 
	/// This prevents the noise map from both producing undesired results. First it ensures that forest and cliffs do not form continuity beteen biomes forest values will not lead to spontaneous cliffs. 
	/// It also prevents boundary abruption, were you could find a cliff next to a forest which persisted between biomes.
	/// </summary>
	public Vector2 sharpNoiseMapOffset;

	[Header ("Props")]
	public PropSet trees;
	public PropSet largeGlacierFeatures;
	public PropSet smallGlacierFeatures;
	public PropSet largeIceSlabs;
	public PropSet smallIceSlabs;
	public PropSet largeIceSpikes;
	public PropSet smallIceSpikes;

	[Header ("Decals")]
	public PropSet snowBanks;
	public PropSet iceFlowFalloff;

	[Header("Terrain Features")]
	[Range (0, 1)]
	[Tooltip ("The % chance of spawning a chunk of glacier.")]
	public float glacierFeatureDensity = 0.015f;
	[Tooltip ("The number of extra glaciers that will spawned next to a glacier feature.")]
	public IntRange glacierOffshootQuantity = new IntRange (0, 1);
	[Range (0, 1)]
	[Tooltip ("The % chance of spawning a snow bank cluster.")]
	public float snowBankDensity = 0.07f;
	[Tooltip ("The number of decals in a snow bank cluster.")]
	public IntRange snowBankClusterQuantity = new IntRange (3, 8);

	[Header ("Forests")]
	[Tooltip ("The size of forests on a scale from 0 to 1. Specifically this refers to what values on the noise map will be considered forest.")]
	[Range (0, 2)]
	public float forestSize = 0.5f;
	/// <summary>
	/// Minimum above zero keeps trees possible in every forest zone.
	/// </summary>
	[Range (0.001f, 1)]
	[Tooltip ("The chance of spawning a tree, in a forest zone. This is not a straight % chance, areas with a higher noise map value will have denser trees.")]
	public float treeDensity = 0.08f;

	[Header ("Ice Flow")]
	[Range (0, 1)]
	[Tooltip ("The % chance of spawning a cluster of ice shards, in the ice flow area.")]
	public float shardClusterDensity = 0.08f;
	[Tooltip ("The number of shards in a cluster.")]
	public IntRange shardClusterQuantity = new IntRange (3, 5);
	[Range (0, 1)]
	[Tooltip ("The % chance of spawning a ice flow decal in areas around the tundra. (Which currently means in swamp areas)")]
	public float falloffDensity = 0.6f;

}
