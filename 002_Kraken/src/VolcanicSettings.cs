/*
 * Serializable volcanic tuning that pairs three decal prop sets with spawn chances, each shown in
 * the Inspector as a 0 to 1 slider.
 */
using UnityEngine;

[System.Serializable]
public class VolcanicSettings {

	/// <summary>
	/// Each set below has a matching density field further down.
	/// </summary>
	[Header ("Decals")]
	public PropSet caulderaFalloff;
	public PropSet ashPatches;
	public PropSet rockyFalloff;

	[Tooltip ("The % chance of spawning an lava cracks around the volcanic cliffs.")]
	[Range (0, 1)]
	public float caulderaFalloffDensity = 0.5f;

	[Tooltip ("The % chance of spawning an ash patch in lava lowlands.")]
	[Range (0, 1)]
	public float ashPatchDensity = 0.1f;

	[Tooltip ("The % chance of spawning a rock decal in areas around the volcanic area. (Which currently means in beach areas)")]
	[Range (0, 1)]
	public float falloffDensity = 0.6f;
}
