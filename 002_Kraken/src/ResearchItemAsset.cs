/*
 * Describes how a research item is drawn. It holds a ring asset, an icon with an optional mask
 * override, an addon sprite placed at an offset, and separate plaques for the normal and blocked
 * states.
 */
using UnityEngine;

public class ResearchItemAsset : ScriptableObject {
	#region Components

	[Header("Icon Data")]
	public ResearchRingAsset ringAsset;

	[Tooltip("If left null, the default mask for the ring will be used.")]
	public Sprite maskOverride;
	public Sprite icon;

	[Header("Icon Modifier")]
	public Sprite addon;
	public Vector2 addonPosition;

	[Tooltip("Default plaque is used in all cases except for blocked.")]
	[Space]
	public ResearchPlaqueAsset defaultPlaque;

	[Tooltip("Plaque for blocked state.")]
	public ResearchPlaqueAsset blockedPlaque;

	#endregion
}
