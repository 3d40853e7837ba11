/*
 * Story character art, both as an assembled quest icon and as separate layered pieces, loaded by
 * AssetBundleService.
 */
using UnityEngine;

public class StoryCharacterAsset : ScriptableObject {
	public string name;
	
	[Header("Assembled icon")]
	public Sprite questIcon;

	[Header("Individual pieces")]
	public Sprite character;
	public Sprite shadow;
	public Sprite background;
	public Sprite mask;

}
