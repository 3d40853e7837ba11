/*
 * Holds the game's shared UI colors and TextMeshPro gradients as an asset edited in the inspector,
 * grouped under headers and nested serializable classes. Most fields are read directly by callers.
 * Fifteen plain colors can also be fetched by integer key through GetColor, which maps each
 * ColorAssetMapping value to its field. This lets code that stores a color choice as a number,
 * rather than as a field reference, resolve it at runtime.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

public class ColorAssetContainer : ScriptableObject 
{
	/// <summary>
	/// Values fall into bands with gaps: 0–3 for titles, 10 for username, 20–25 for text and 30–33
	/// for clan. GetColor looks colors up by these numbers, so renumbering a member changes which
	/// stored keys resolve.
	/// </summary>
	public enum ColorAssetMapping
	{
		TITLE_NORMAL = 0,
		TITLE_MINOR = 1,
		TITLE_CLAN = 2,
		TITLE_OTHER = 3,

		USERNAME_OTHER = 10,

		TEXT_NORMAL = 20,
		TEXT_MINOR = 21,
		TEXT_META = 22,
		TEXT_WARNING = 23,
		TEXT_BENEFIT = 24,
		
		OUT_OF_ENERGY_TEXT = 25,

		TEXT_CLAN = 30,
		TEXT_OTHER = 31,
		TEXT_PUBLIC_CLAN = 32,
		TEXT_CURRENT_RANK = 33,
	}
	[Header("Generic Gradient")]
	public TMP_ColorGradient blueGradient;
	public TMP_ColorGradient goldGradient;
	public TMP_ColorGradient purpleGradient;
	public TMP_ColorGradient redGradient;
	[Header("Reward")]
	public TMP_ColorGradient rewardOwned;

	[Header("Title")]
	public Color titleNormal;
	public Color titleMinor;
	public Color titleClan;
	public Color titleOther;

	[Header("Username")]
	public Color usernameOther;

	[Header("Text")]
	public Color textNormal;
	public Color textMinor;
	public Color textMeta;
	public Color textWarning;
	public Color textBenefit;
	public Color outOfEnergyText;
	
	[Header("Clan")]
	public Color textClan;
	public Color textOther;
	public Color textPublicClan;
	public Color textCurrentRank;

	[System.Serializable]
	public class ClanColor
	{
		public Color memberName;
		public Color memberRole;		
	}

	[System.Serializable]
	public class ChatColor
	{
		public Color chatCellColorClanTag;
		public Color chatCellColorUsername;
		public Color chatCellColorTimestampOwn;
		public Color chatCellColorTimestampOther;
		public Color chatCellColorMessageOwn;
		public Color chatCellColorMessageOther;

		public Color chatCellColorSystemOk;
		public Color chatCellColorSystemWarning;

		public Color chatTopicTitle;

		public Color chatCostAvailable;
		public Color chatCostUnavailable;
	}

	[Header("Troop")]
	public Color troopClan;
	public Color troopEnemy;
	public Color troopOther;
	public Color outlinedTextOffensive;
	public Color outlinedTextDefensive;

	[Header("Ally Info Stats")]
	public Color allyInfoStatNameText;
	public Color allyInfoStatNameTextOutline;
	public Color allyInfoStatValueBonusText;
	public Color allyInfoStatValueBonusTextOutline;

	[Header("Stats")]
	public Color statNameText;
	public Color statValueAbsoluteText;
	public Color statValueBonusText;

	[Header("Button")]
	public Color resourceNotMet;

	[Header("Tabs")]
	public Color activeTabText;
	public Color inactiveTabText;

	public ClanColor clan;
	public ChatColor chat;

	/// <summary>
	/// Built on the first GetColor call and never rebuilt. Color is a struct, so the map holds the
	/// field values as they were at that moment, and later edits to the fields are not seen through
	/// GetColor.
	/// </summary>
	private Dictionary<int, Color> colorAssetMappings;

	/// <summary>
	/// Takes an int so callers can pass stored numbers; for example, 21 resolves to textMinor. A
	/// key with no entry, such as 5, returns Color.clear (fully transparent), and so does every
	/// gradient, troop, chat or other color that is not in the map.
	/// </summary>
	public Color GetColor(int colorAssetMappingKey)
	{
		if (colorAssetMappings == null)
		{
			colorAssetMappings = new Dictionary<int, Color>
			{
				{ (int)ColorAssetMapping.TITLE_NORMAL, titleNormal },
				{ (int)ColorAssetMapping.TITLE_MINOR, titleMinor },
				{ (int)ColorAssetMapping.TITLE_CLAN, titleClan },
				{ (int)ColorAssetMapping.TITLE_OTHER, titleOther },
				{ (int)ColorAssetMapping.USERNAME_OTHER, usernameOther },

				{ (int)ColorAssetMapping.TEXT_NORMAL, textNormal },
				{ (int)ColorAssetMapping.TEXT_MINOR, textMinor },
				{ (int)ColorAssetMapping.TEXT_META, textMeta },
				{ (int)ColorAssetMapping.TEXT_WARNING, textWarning },
				{ (int)ColorAssetMapping.TEXT_BENEFIT, textBenefit },
				{ (int)ColorAssetMapping.OUT_OF_ENERGY_TEXT, outOfEnergyText },
		
				{ (int)ColorAssetMapping.TEXT_CLAN, textClan },
				{ (int)ColorAssetMapping.TEXT_OTHER, textOther },
				{ (int)ColorAssetMapping.TEXT_PUBLIC_CLAN, textPublicClan },
				{ (int)ColorAssetMapping.TEXT_CURRENT_RANK, textCurrentRank },
			};
		}

		if (colorAssetMappings.ContainsKey(colorAssetMappingKey))
		{
			return colorAssetMappings[colorAssetMappingKey];
		}

		return Color.clear;
	}

	public RarityColor rarity;
	public RarityColor rarityLight;
	[System.Serializable]
	public class RarityColor
	{
		public Color common;
		public Color rare;
		public Color epic;
	}

	[Header("Leaderboard")]
	public Color leaderboardUsername;
}
