/*
 * Plaque sprite and text colors for research items, with an outline toggle that defaults to on.
 */
using UnityEngine;

public class ResearchPlaqueAsset : ScriptableObject {
	[Header("Plaque Data")]
	public Sprite plaque;
	public Color textColor;
	public Color outlineColor;
	public bool isOutline = true;
}
