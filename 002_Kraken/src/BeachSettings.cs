/*
 * Serializable beach tuning: the bone props and how often they spawn.
 */
using UnityEngine;

[System.Serializable]
public class BeachSettings {

	[Header ("Props")]
	public PropSet bones;

	[Tooltip ("The % chance of spawning a bone prop.")]
	[Range (0, 1)]
	public float boneDensity = 0.015f;

}
