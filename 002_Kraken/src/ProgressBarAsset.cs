/*
 * ScriptableObject holding a progress bar's style: mask sprite, material, gradient colors, outline
 * color, highlight opacity, and an overlay amount the inspector limits to 0–1.
 */
using UnityEngine;

public class ProgressBarAsset : ScriptableObject
{
	[Header ("Bar Style")]
	[Tooltip ("Masking sprite")]
	public Sprite maskSprite;

	[Tooltip ("Material")]
	public Material material;

	[Tooltip ("Colors for gradient/overlay")]
	public Color[] colors;

	[Tooltip ("Color of the outline")]
	public Color borderColor;

	[Tooltip ("Opacity of the highlight")]
	public float highlightAlpha;


	[Range (0, 1)]
	[Tooltip ("Opacity of overlay texture")]
	public float overlayAmount;
}
