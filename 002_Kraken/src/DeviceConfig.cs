using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Settings the server sends for this kind of device: memory handling, asset variants, how marches
/// look on the realm map and which metrics errors are worth sending.
/// </summary>
public class DeviceConfig
{
	public bool shouldUnloadScenes = false;
	public bool shouldPollQuests = true;
	public RealmUnitDisplay realmTroopDisplay;
	public RealmUnitDisplay realmDragonDisplay;
	public List<string> assetBundleVariantPreferredList = new List<string>();
	public List<string> assetBundleVariantUndesirableList = new List<string>();
	/// <summary>Error keys sent as metrics; "*" lets every key through.</summary>
	public List<string> metricsErrorKeys = new List<string>();

	/// <summary>
	/// How realm units are drawn: each type and level with its own asset, or all with one shared
	/// asset.
	/// </summary>
	public class RealmUnitDisplay
	{
		public bool showUnique = true;
		public string commonDisplayedAsset;
	}

	[JsonIgnore]
	public bool ShouldUnloadScenes
	{
		get { return shouldUnloadScenes; }
	}

	[JsonIgnore]
	public bool ShouldPollQuests
	{
		get { return shouldPollQuests; }
	}

	[JsonIgnore]
	public List<string> AssetBundleVariantPreferredList
	{
		get { return assetBundleVariantPreferredList; }
	}

	[JsonIgnore]
	public List<string> AssetBundleVariantUndesirableList
	{
		get { return assetBundleVariantUndesirableList; }
	}

	public bool IsMetricsErrorKeyValid(string errorKey)
	{
		if (string.IsNullOrEmpty(errorKey) || metricsErrorKeys == null)
		{
			return false;
		}
		return metricsErrorKeys.Contains("*") || metricsErrorKeys.Contains(errorKey);
	}
}
