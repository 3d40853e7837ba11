using UnityEngine;

/// <summary>
/// The candidate sprites of one kind of prop or decal in a biome's spawn settings; the spawner picks
/// among them.
/// </summary>
[System.Serializable]
public class PropSet
{
	public Sprite[] candidates;
}
