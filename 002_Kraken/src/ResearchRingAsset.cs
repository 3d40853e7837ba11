/*
 * Ring sprite, default mask, geometry and materials for the default, blocked and locked research
 * states.
 */
using UnityEngine;

public class ResearchRingAsset : ScriptableObject {
	[Header("Ring Data")]

	public Sprite ring;
	public Sprite mask;
	public float radius;
	public Vector2 offset;
	public Material defaultMaterial;
	public Material blockedMaterial;
	public Material lockedMaterial;
}
