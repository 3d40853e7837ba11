/*
 * ScriptableObject that holds editor import toggles, server settings, the asset bundle version and
 * game tuning values such as slot counts and the sync period. It is exposed as a singleton
 * registered with SingletonUtility, which can clear it.
 */
using UnityEngine;

[System.Serializable]
public class KrakenConfig : ScriptableObject, IClearableSingleton
{

	public static string CONFIG_ASSET_PATH = "Assets\\Config\\KrakenConfig.asset";
	
	private static KrakenConfig instance;

	[Header("Editor")]
	public bool dragonImporterEnabled = false;
	public bool troopImporterEnabled = false;
	
	[Header("Server")]
	public RemoteClientConfiguration serverConfiguration;
	public string assetBundleVersion;


	[Header("Game")]
	public float maxCreationSyncPeriod = 30f; // in seconds
	public int constructionSlots = 1;
	public int explorationSlots = 1;
	public int maxLockedRewardContainer = 3;

	private KrakenConfig() {
	}
	
	/// <summary>
	/// If nothing has been assigned, the getter searches loaded objects. When none is found, it
	/// registers and returns null and searches again on the next access. The setter unregisters the
	/// previous instance before registering the new one.
	/// </summary>
	public static KrakenConfig Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType(typeof(KrakenConfig)) as KrakenConfig;
				SingletonUtility.RegisterSingleton(instance);
			}
			return instance;
		}
		set {
			if (instance != null) {
				SingletonUtility.UnregisterSingleton(instance);
			}
			instance = value;
			SingletonUtility.RegisterSingleton(instance);
		}
	}

	/// <summary>
	/// Drops the reference without unregistering it.
	/// </summary>
	public void ClearSingletonInstance() {
		instance = null;
	}

	public string AssetBundleVersion 
	{
		get 
		{
			return assetBundleVersion;
		}
	}
}
