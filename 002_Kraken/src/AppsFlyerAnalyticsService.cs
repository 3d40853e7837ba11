/*
 * Implements the analytics service interface for AppsFlyer, but only the constructor does any
 * work: it sets the developer key and app id, then starts the SDK. Every logging and user method
 * has an empty body. Events routed to this service are accepted and dropped without any call to
 * AppsFlyer.
 */
using JALMELIO;

/// <summary>
/// The analytics service for using AppsFlyer.
/// </summary>
public class AppsFlyerAnalyticsService : IBaseAnalyticsService
{
	public const string SERVICE_NAME = "AppsFlyerAnalytics";
	
	/// <summary>
	/// Each new instance runs the full setup, including the init call, so creating a second
	/// instance repeats SDK initialization.
	/// </summary>
	public AppsFlyerAnalyticsService()
	{
		InitializeAppsFlyer();
	}

	/// <summary>
	/// The key and app id are set before init, which receives the same key string again.
	/// </summary>
	private void InitializeAppsFlyer()
	{
		AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
		AppsFlyer.setAppID("YOUR_APP_ID");
		AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY"); // Make sure init is called only once
	}

	public void SetUserId(int userId) {}
	public void SetUserProperty(string propertyName, string propertyValue) {}

	public void LogEvent(string eventName, System.Collections.Generic.Dictionary<string, object> parameters = null) {}
	public void LogError(string errorKey, System.Collections.Generic.Dictionary<string, object> additionalParameters = null) {}
	public void LogScreen(string screenName, System.Collections.Generic.Dictionary<string, object> additionalParameters = null) {}
	public void LogJoinGroup(string groupId, System.Collections.Generic.Dictionary<string, object> additionalParameters = null) {}
	public void LogLevelUp(int newLevel, System.Collections.Generic.Dictionary<string, object> additionalParameters = null) {}
	public void LogPresentOffer(string itemId, System.Collections.Generic.Dictionary<string, object> additionalParameters = null) {}
	public void LogPurchase(string productId, float amount, string currencyCode, string transactionId = null, System.Collections.Generic.Dictionary<string, object> additionalParameters = null) {}
	public void LogTutorialBegin(System.Collections.Generic.Dictionary<string, object> additionalParameters = null) {}
	public void LogTutorialStage(int stageId, System.Collections.Generic.Dictionary<string, object> additionalParameters = null) {}
	public void LogTutorialComplete(System.Collections.Generic.Dictionary<string, object> additionalParameters = null) {}
	public void LogUnlockedAchievement(string achievementId, System.Collections.Generic.Dictionary<string, object> additionalParameters = null) {}
}
