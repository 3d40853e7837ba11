/*
 * Keeps the state of one tutorial run for the funnel. LogTutorialBegin stamps the start on the
 * real-time clock and clears the stage and the completion flag; LogTutorialStage records the
 * latest stage; LogTutorialComplete marks the run done. Each of these writes a log line with the
 * whole seconds since the start. Stage and completion calls made before any begin still work, and
 * report 0 seconds.
 */
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.Utility;

/// <summary>
/// Tutorial funnel analytics: records when the tutorial began, each stage reached with the seconds
/// since the start, and its completion. Other analytics calls are not part of the funnel and are
/// ignored.
/// </summary>
public class ApekitTutorialAnalyticsService : IBaseAnalyticsService
{
	public const string SERVICE_NAME = "ApekitTutorialAnalytics";

	/// <summary>
	/// Null until the first LogTutorialBegin, and a later begin overwrites it, so timings count
	/// from the latest start.
	/// </summary>
	float? tutorialStartTime;

	public int? lastStageId { get; private set; }
	public bool completed { get; private set; }

	public void SetUserId(int userId) {}
	public void SetUserProperty(string propertyName, string propertyValue) {}

	public void LogEvent(string eventName, Dictionary<string, object> parameters = null) {}
	public void LogError(string errorKey, Dictionary<string, object> additionalParameters = null) {}
	public void LogScreen(string screenName, Dictionary<string, object> additionalParameters = null) {}
	public void LogJoinGroup(string groupId, Dictionary<string, object> additionalParameters = null) {}
	public void LogLevelUp(int newLevel, Dictionary<string, object> additionalParameters = null) {}
	public void LogPresentOffer(string itemId, Dictionary<string, object> additionalParameters = null) {}
	public void LogPurchase(string productId, float amount, string currencyCode, string transactionId = null, Dictionary<string, object> additionalParameters = null) {}
	public void LogUnlockedAchievement(string achievementId, Dictionary<string, object> additionalParameters = null) {}

	public void LogTutorialBegin(Dictionary<string, object> additionalParameters = null)
	{
		// realtimeSinceStartup keeps running while Time.timeScale is 0, so time spent on paused
		// tutorial screens still counts.
		tutorialStartTime = UnityEngine.Time.realtimeSinceStartup;
		lastStageId = null;
		completed = false;
		Logging.Log("{0}: tutorial begin", SERVICE_NAME);
	}

	public void LogTutorialStage(int stageId, Dictionary<string, object> additionalParameters = null)
	{
		lastStageId = stageId;
		Logging.Log("{0}: tutorial stage {1} after {2:F0}s", SERVICE_NAME, stageId, SecondsSinceStart());
	}

	public void LogTutorialComplete(Dictionary<string, object> additionalParameters = null)
	{
		completed = true;
		// When no stage was logged, lastStageId is null and the message shows an empty stage.
		Logging.Log("{0}: tutorial complete after {1:F0}s (last stage {2})", SERVICE_NAME, SecondsSinceStart(), lastStageId);
	}

	float SecondsSinceStart()
	{
		return tutorialStartTime.HasValue ? UnityEngine.Time.realtimeSinceStartup - tutorialStartTime.Value : 0f;
	}
}
