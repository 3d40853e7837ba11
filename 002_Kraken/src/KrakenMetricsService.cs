/*
 * Turns analytics events into single string keys and posts each one to the game server's metrics
 * endpoint. Only LogEvent and LogError send anything; the other interface methods are empty. Each
 * request gives no callbacks and is skipped when no application or remote client exists yet.
 */
using JALMELIO;
using System.Collections.Generic;
using System.Text;

public class KrakenMetricsService : BaseManager, IBaseAnalyticsService
{
	public const string SERVICE_NAME = "KrakenMetrics";
	
	public KrakenMetricsService()
	{
	}

	public void LogEvent(string eventName, Dictionary<string, object> parameters = null)
	{
		if (parameters == null)
		{
			parameters = new Dictionary<string, object>();
		}

		// Build key-values as string.
		StringBuilder keyBuilder = new StringBuilder();
		keyBuilder.Append(eventName);
		
		// Each pair appends __key_value, so LogEvent("Buy", {item: sword, count: 2}) yields
		// Buy__item_sword__count_2. Pairs follow the dictionary's enumeration order, and null
		// values appear as the text null.
		foreach (KeyValuePair<string, object> pair in parameters)
		{
		    keyBuilder.AppendFormat("__{0}_{1}", pair.Key, pair.Value != null ? pair.Value.ToString() : "null");
		}

		SendMetricsKey(keyBuilder.ToString());
	}

	public void LogError(string errorKey, Dictionary<string, object> additionalParameters = null)
	{
		// The validity check sees the key before the Error_ prefix is added.
		if (Singleton<ConfigStore>.Instance.DeviceConfig.IsMetricsErrorKeyValid(errorKey))	// This is to minimize metric data usage.
		{
			errorKey = "Error_" + errorKey;
			LogEvent(errorKey, additionalParameters);
		}
	}

	protected void SendMetricsKey(string key)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "key", key }
		};
		string remotePath = "game/metrics/android/event/";

		if (SingletonBehaviour<BaseApplication>.Instance != null && SingletonBehaviour<BaseApplication>.Instance.remoteClient != null)
		{
			// No callbacks are given, so the outcome is never reported back; retry is on and the
			// final argument is 0.
			SingletonBehaviour<BaseApplication>.Instance.remoteClient.PerformRemoteCall(remotePath, parameters, /*success*/ null, /*failure*/ null, /*retry*/ true, /*check for redirect*/ false, 0);
		}
	}

	public void SetUserId(int userId) {}
	public void SetUserProperty(string propertyName, string propertyValue) {}

	public void LogScreen(string screenName, Dictionary<string, object> additionalParameters = null) {}
	public void LogJoinGroup(string groupId, Dictionary<string, object> additionalParameters = null) {}
	public void LogLevelUp(int newLevel, Dictionary<string, object> additionalParameters = null) {}
	public void LogPresentOffer(string itemId, Dictionary<string, object> additionalParameters = null) {}
	public void LogPurchase(string productId, float amount, string currencyCode, string transactionId = null, Dictionary<string, object> additionalParameters = null) {}
	public void LogTutorialBegin(Dictionary<string, object> additionalParameters = null) {}
	public void LogTutorialStage(int stageId, Dictionary<string, object> additionalParameters = null) {}
	public void LogTutorialComplete(Dictionary<string, object> additionalParameters = null) {}
	public void LogUnlockedAchievement(string achievementId, Dictionary<string, object> additionalParameters = null) {}
}
