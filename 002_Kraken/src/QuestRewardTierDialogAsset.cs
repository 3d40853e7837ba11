/*
 * Sprites and colors for a quest reward-tier dialog, which AssetBundleService loads from the
 * QuestRewardTier channel under "Dialog".
 */
using UnityEngine;

public class QuestRewardTierDialogAsset : ScriptableObject {

	[Header("Common Assets (needed for either tier type)")]
	public Sprite rewardPanelDisplayIcon;
	public Sprite calloutIcon;

	[Header("Leaderboard Reward Tier Assets")]
	public Color backgroundGradientTop;
	public Color backgroundGradientBottom;

	public Sprite backgroundBevelOverlay;
	public Sprite background;

	public Sprite leaderboardUserIcon;

	public bool displayRankRangeText;
}
