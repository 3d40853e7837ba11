/*
 * Holds the HUD icon that AssetBundleService loads under QuestRewardTier "HUD".
 */
using UnityEngine;

public class QuestRewardTierHUDAsset : ScriptableObject {
	public Sprite hudIcon;
}
