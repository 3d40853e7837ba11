using UnityEngine;

/// <summary>
/// Badland spawn settings; this biome reads both the sharp and the smooth noise maps, so it holds
/// two offsets.
/// </summary>
[System.Serializable]
public class BadlandSettings {

	[Tooltip ("Every biome should have a unique origin point on the noise map, to prevent undesired continuity between biomes.")]
	/// <summary>
	/// The offset from the sharp noise map.
	/// Every biome should have a unique offset. 
	/// This prevents the noise map from both producing undesired results. First it ensures that forest and cliffs do not form continuity beteen biomes forest values will not lead to spontaneous cliffs. 
	/// It also prevents boundary abruption, were you could find a cliff next to a forest which persisted between biomes.
	/// </summary>
	public Vector2 sharpNoiseMapOffset;
	[Tooltip ("The badlands uses both noise maps to generate it's props.")]
	/// <summary>
	/// The offset of the smooth noise map.
	/// Every biome should have a unique offset. 
	/// This prevents the noise map from both producing undesired results. First it ensures that forest and cliffs do not form continuity beteen biomes forest values will not lead to spontaneous cliffs. 
	/// It also prevents boundary abruption, were you could find a cliff next to a forest which persisted between biomes.
	/// </summary>
	public Vector2 smoothNoiseMapOffset;

	[Header ("Props")]
	public PropSet largeRockFeatures;
	public PropSet smallRockFeatures;
	public PropSet smallRocks;
	public PropSet tinyRocks;
	public PropSet bones;
	public PropSet cacti;
	public PropSet palmTrees;
	public PropSet grassTufts;

	[Header("Decal")]
	public PropSet cracks;
	public PropSet mesaFalloff;
	public PropSet grassPatches;

	[Range(0, 1)]
	[Tooltip("The frequence with which random small props will spawn.")]
	[Space]
	public float detailDensity = 0.0005f;

	[Header ("Oasis")]
	[Tooltip ("The size of jungle on a scale from 0 to 1. Jungle only spawns adjacent to swamp and water. Specifically this refers to what values on the noise map will be considered jungle.")]
	[Range (0, 2)]
	public float jungleSize = 0.5f;
	/// <summary>
	/// Minimum above zero keeps palm trees possible in any palm forest zone.
	/// </summary>
	[Range (0.001f, 1)]
	[Tooltip ("The chance of spawning a tree, in a palm forest zone. This is not a straight % chance, areas with a higher noise map value will have denser trees.")]
	public float treeDensity = 0.005f;
	[Tooltip ("The chance of spawning grass, in a palm forest zone. This is not a straight % chance, areas with a higher noise map value will have denser grass.")]
	[Range (0, 1)]
	public float jungleGrassDensity = 0.3f;
	[Range (0, 1)]
	[Tooltip ("The chance of spawning grass when immediately adjace to swamp or water.")]
	public float coastGrassDensity = 0.8f;
	[Tooltip ("The number of props that spawn around jungle trees, and in clusters on grass.")]
	public IntRange junglePropQuantity = new IntRange (1, 3);

	[Header ("Canyons")]
	[Tooltip ("The % chance of spawning cracks in the lower levels of the badlands.")]
	[Range (0, 1)]
	public float cracksDensity = 0.02f;

	[Range (0, 1)]
	[Tooltip ("The width of rock formation lines. Specifically this refersto what values of the noise map will be valid for rock formations to spawn on.")]
	public float rockFormationSize = 0.14f;
	[Range (0, 1)]
	[Tooltip ("The % chance of a rock feature spawning in the rock formation zone.")]
	public float rockFeatureDensity = 0.2f;
	[Tooltip ("The number of props that can spawn around rock features.")]
	public IntRange rockFeatureSubPropQuantity = new IntRange (0, 2);
	[Tooltip ("The % chance of smaller props spawning in the rock formation zone.")]
	[Range (0, 1)]
	public float rockFormationPropDensity = 0.1f;
	[Tooltip ("The number of props that will spawn in prop clusters in the rock formation zone.")]
	public IntRange rockFormationClusterQuantity = new IntRange (1, 3);


	[Header ("Mesa")]
	[Range (0, 1)]
	[Tooltip ("The % chance of spawning fall off props around the badland cliffs.")]
	public float mesaFalloffDensity = 0.5f;
	[Range (0, 1)]
	[Tooltip ("The % chance of prop clusters spawning on top of cliffs.")]
	public float mesaPropDensity = 0.05f;
	[Tooltip ("The number of props that will spawn in prop clusters on top of cliffs.")]
	public IntRange mesaClusterQuantity = new IntRange (1, 3);

}
