/*
 * Holds TextMeshPro font materials for titles and body text, with outline, buffed and shadow
 * variants assigned in the inspector.
 */
using UnityEngine;
using TMPro;

public class FontMaterialAssetContainer : ScriptableObject
{
	[Header("Title")]
	public Material title;
	public Material titleOutline;
	public Material titleOutline5;
	public Material titleOutline6;
	public Material titleOutlineBuffed;

	[Header("Text")]
	public Material text;
	public Material textOutline;
	public Material textOutline5;
	public Material textOutline6;
	public Material textShadow;
}
