/*
 * Static helpers that load themed ScriptableObject assets through AssetStore and hand them to a
 * callback. Each public method can first fetch a default asset synchronously, then build an asset
 * name from a channel and path segments and pass it, the callback and that default to
 * AssetStore.Instance.GetAssetAsync. When the requested name is null, no lookup is made and the
 * callback runs at once with the default, or with null when withDefault is false.
 */
using UnityEngine;
using System;
using Kraken;
using Newtonsoft.Json.Linq;
using Kraken.Utility;

public class AssetBundleService {

	public static void GetStoryCharacterAssetAsync(object caller, String characterName, Action<StoryCharacterAsset> callback, bool withDefault = false)
	{
		// The default is resolved before the null check so that both branches can pass it on,
		// either as the value handed to GetAssetAsync or directly to the callback.
		StoryCharacterAsset defaultTheme = withDefault? GetDefaultStoryCharacterAsset(caller): null;
		if (characterName != null) {
			string assetName = AssetStore.GetAssetName(AssetChannel.Story, "Character", characterName, null);
			AssetStore.Instance.GetAssetAsync(caller, assetName, callback, defaultTheme);
		}
		else {
			// This runs synchronously inside the caller's own call, unlike the asynchronous path
			// above.
			callback(defaultTheme);
		}
	}

	private static StoryCharacterAsset GetDefaultStoryCharacterAsset(object caller) //gets the default "locked" character
	{
		StoryCharacterAsset result = AssetStore.Instance.GetAsset<StoryCharacterAsset>(caller, AssetChannel.Story, "Character", "Default", null);
		return result;
	}

	public static void GetQuestRewardTierDialogAssetAsync(object caller, String assetName, Action<QuestRewardTierDialogAsset> callback, bool withDefault = false, bool sendRequestImmediately = true)
	{
		QuestRewardTierDialogAsset defaultTheme = withDefault? GetDefaultQuestRewardTierDialogAsset(caller): null;
		if (assetName != null) {
			string assetPath = AssetStore.GetAssetName(AssetChannel.QuestRewardTier, "Dialog", assetName, null);
			// Only this method forwards sendRequestImmediately; the other methods leave
			// GetAssetAsync to use its own default for that argument.
			AssetStore.Instance.GetAssetAsync(caller, assetPath, callback, defaultTheme, sendRequestImmediately);
		}
		else {
			callback(defaultTheme);
		}
	}

	/// <summary>
	/// Returns null, so calling with withDefault set to true still gives a null default for dialog
	/// assets.
	/// </summary>
	private static QuestRewardTierDialogAsset GetDefaultQuestRewardTierDialogAsset(object caller) 
	{
		return null;
	}

	public static void GetQuestRewardTierHUDAssetAsync(object caller, String assetName, Action<QuestRewardTierHUDAsset> callback, bool withDefault = false)
	{
		QuestRewardTierHUDAsset defaultTheme = withDefault? GetDefaultQuestRewardHUDDialogAsset(caller): null;
		if (assetName != null) {
			string assetPath = AssetStore.GetAssetName(AssetChannel.QuestRewardTier, "HUD", assetName, null);
			AssetStore.Instance.GetAssetAsync(caller, assetPath, callback, defaultTheme);
		}
		else {
			callback(defaultTheme);
		}
	}

	/// <summary>
	/// Returns null in the same way, so HUD lookups never carry a default.
	/// </summary>
	private static QuestRewardTierHUDAsset GetDefaultQuestRewardHUDDialogAsset(object caller) 
	{
		return null;
	}

	public static void GetQuestThemeAsset(object caller, String assetName, Action<QuestThemeAsset> callback, bool withDefault = false)
	{
		QuestThemeAsset defaultTheme = withDefault? GetDefaultQuestThemeAsset(caller): null;
		if (assetName != null) {
			// Unlike the other lookups, the asset name is the second segment here, with no
			// category folder such as "Character", "Dialog" or "HUD".
			string assetPath = AssetStore.GetAssetName(AssetChannel.QuestTheme, assetName, null, null);
			AssetStore.Instance.GetAssetAsync(caller, assetPath, callback, defaultTheme);
		}
		else {
			callback(defaultTheme);
		}
	}

	private static QuestThemeAsset GetDefaultQuestThemeAsset(object caller)
	{
		// The default theme is the asset named "Default" on the QuestTheme channel.
		QuestThemeAsset result = AssetStore.Instance.GetAsset<QuestThemeAsset>(caller, AssetChannel.QuestTheme, "Default", null, null);
		return result;
	}

}
