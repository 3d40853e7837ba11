using UnityEngine;

/// <summary>
/// Swamp spawn settings, covering lily pad zones, tree and ridge features, and ridge grass.
/// </summary>
[System.Serializable]
public class SwampSettings {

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
	public PropSet stumps;
	public PropSet roots;
	public PropSet tallPlants;
	public PropSet smallPlants;
	public PropSet reeds;
	public PropSet ridgeFeatures;
	public PropSet grassTufts;

	[Header ("Decals")]
	public PropSet lilyPads;
	public PropSet ridgeFalloff;
	public PropSet grassPatches;

	[Tooltip ("The % chance of random small prop clusters spawning.")]
	[Space]
	[Range (0, 1)]
	public float detailDensity = 0.04f;
	[Tooltip ("The number of props that will spawn in detail prop clusters.")]
	public IntRange detailClusterQuantity = new IntRange (1, 3);

	[Header ("Lily Pads")]
	[Tooltip ("The size of lilypad zones on a scale from 0 to 1. Specifically this refers to what values on the noise map will be considered a lilypad zone.")]
	[Range (0, 1)]
	public float lilyPadZoneSize = 0.6f;
	[Range (0, 1)]
	[Tooltip ("The chance of spawning a lilypad, in a lilypad zone. This is not a straight % chance, areas with a higher noise map value will have denser lilypads.")]
	public float lilyPadDensity = 0.3f;
	[Range (0, 1)]
	[Tooltip ("Near ridge and tundra falloff, lilypad chances will be reduced by this % amount.")]
	public float lilyPadFalloff = 0.5f;

	[Header ("Features")]
	[Tooltip ("The % chance of a tree or ridge feature spawning.")]
	[Range (0, 1)]
	public float featureDensity = 0.4f;
	[Tooltip ("The number of plants that will spawn around a feature..")]
	public IntRange plantQuantity = new IntRange (2, 8);
	[Tooltip ("How spread out the plants around a feature will be. This is a factor of the plant radius. So a value of 5, means up to 5 times the plant radius away.")]
	[Range (1, 15)]
	public float plantSpread = 5;

	[Header ("Tree Features")]
	[Tooltip ("The % chance of spawning an extra stump next to a tree.")]
	[Range (0, 1)]
	public float extraStumpChance = 0.1f;
	[Tooltip ("The number of root props that will spawn around a tree.")]
	public IntRange rootQuantity = new IntRange (0, 2);

	[Header ("Ridges")]
	[Range (0, 1)]
	[Tooltip ("The % chance that any given feature will be a ridge feature.")]
	public float ridgeFeatureChance = 0.05f;
	[Tooltip ("The size of grassy patches on a scale from 0 to 1. Specifically this refers to what values on the noise map will be considered grassy.")]
	[Range (0, 1)]
	public float ridgeGrassSize = 0.6f;
	[Range (0, 1)]
	[Tooltip ("The % chance of a grass patch spawning in the grazzy zone.")]
	public float ridgeGrassDensity = 0.6f;
	[Tooltip ("The number of props that spawn in clusters on top of grass patches.")]
	public IntRange ridgePropQuantity = new IntRange (2, 4);
	[Range (0, 1)]
	[Tooltip ("The % chance of spawning fall off props around the swamp cliffs.")]
	public float ridgeFalloffDensity = 1.0f;

}
