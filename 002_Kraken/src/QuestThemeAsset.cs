/*
 * Frame, banner and background sprites for a quest theme, loaded by AssetBundleService.
 */
using UnityEngine;

public class QuestThemeAsset : ScriptableObject {

	public Sprite frame;
	public Sprite banner;
	public Sprite background;
}
