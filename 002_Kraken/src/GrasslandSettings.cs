using UnityEngine;

/// <summary>
/// Inspector-editable record of grassland spawn settings, serialized so it can be stored and edited
/// as a nested field.
/// </summary>
[System.Serializable]
public class GrasslandSettings {

	[Tooltip ("Every biome should have a unique origin point on the noise map, to prevent undesired continuity between biomes.")]
	/// <summary>
	/// The offset from the sharp noise map.
	/// Every biome should have a unique offset. 
	/// This prevents the noise map from both producing undesired results. First it ensures that forest and cliffs do not form continuity beteen biomes forest values will not lead to spontaneous cliffs. 
	/// It also prevents boundary abruption, were you could find a cliff next to a forest which persisted between biomes.
	/// </summary>
	public Vector2 sharpNoiseMapOffset;

	/// <summary>
	/// Each PropSet holds the candidates for one category; the spawner picks from these, so leaving
	/// one unassigned removes that category.
	/// </summary>
	[Header ("Props")]
	public PropSet terrainFeatures;
	public PropSet trees;
	public PropSet largeProps;
	public PropSet mediumProps;
	public PropSet smallProps;

	[Header ("Decals")]
	public PropSet flowerPatches;
	public PropSet forestShadows;

	[Space]
	[Range (0, 1)]
	[Tooltip ("The frequence with which terrain features will spawn.")]
	public float terrainFeatureDensity = 0.002f;
	[Tooltip ("The frequence with which random small props will spawn.")]
	[Range (0, 1)]
	public float detailDensity = 0.01f;
	[Tooltip ("The number of props that will spawn around trees and terrain features.")]
	public IntRange subPropQuantity = new IntRange (0, 3);
	[Header("Forests")]
	[Tooltip ("The size of forests on a scale from 0 to 1. Specifically this refers to what values on the noise map will be considered forest.")]
	[Range (0, 2)]
	public float forestSize = 0.5f;
	/// <summary>
	/// Lower bound is kept above zero, so a forest zone can never be left with no chance of trees.
	/// </summary>
	[Range (0.001f, 1)]
	[Tooltip ("The chance of spawning a tree, in a forest zone. This is not a straight % chance, areas with a higher noise map value will have denser trees.")]
	public float treeDensity = 0.2f;
	[Range (0, 1)]
	[Tooltip ("The % chance of spawning each extra shadow around a tree. Every tree will always spawn one shadow underneath.")]
	public float shadowDensity = 0.1f;
	/// <summary>
	/// Header and Tooltip take effect on the following field, so this Range applies to fieldSize as
	/// well.
	/// </summary>
	[Range (0, 2)]
	[Header("Flower Fields")]
	[Tooltip ("The size of fields on a scale from 0 to 1. Specifically this refers to what values on the noise map will be considered field. This is the inverse of forest size")]
	public float fieldSize = 0.5f;
	[Tooltip ("The chance of spawning a flower patch, in a field zone. This is not a straight % chance, areas with a lower noise map value will have denser flowers.")]
	[Range (0, 1)]
	public float flowerDensity = 0.1f;
}
