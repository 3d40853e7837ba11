/*
 * Forwards analytics events to the Facebook SDK. Each named event helper adds its own key to the
 * caller's dictionary, or to a fresh one, and then goes through LogEvent. LogEvent sanitizes the
 * parameters and logs any SDK exception instead of letting it escape. LogPurchase calls the SDK
 * purchase API directly, with no try block. The user id and user property calls do nothing.
 */
using System;
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.Utility;
using Facebook.Unity;
using UnityEngine;

public class FacebookAnalyticsService : IBaseAnalyticsService
{
	public const string SERVICE_NAME = "FacebookAnalytics";
	/// <summary>
	/// Applies to the string form of each value, e.g. a 250-character string keeps only its first
	/// 100 characters.
	/// </summary>
	public const int MAX_PARAMETER_VALUE_LENGTH = 100;

	public void SetUserId(int userId) {}
	public void SetUserProperty(string propertyName, string propertyValue) {}

	public void LogEvent(string eventName, Dictionary<string, object> parameters = null)
	{
		// Sanitizing rewrites the caller's dictionary in place, so a dictionary reused after this
		// call holds strings instead of the original values.
		parameters = SanitizeParameters(parameters);

		try
		{
			FB.LogAppEvent(eventName, null, parameters);
		}
		catch (Exception e)
		{
			Logging.LogError("{0}: Exception logging event to Facebook: {1}\nEvent: {2} Params: {3}",
				Logging.GetLogPrefix(this), e, eventName, BaseUtility.DictToString(parameters));
		}
	}

	public void LogError(string errorKey, Dictionary<string, object> additionalParameters = null)
	{
		// Error events share the normal event stream and are told apart by the Error_ prefix, e.g.
		// key Timeout becomes Error_Timeout.
		errorKey = "Error_" + errorKey;
		LogEvent(errorKey, additionalParameters);
	}

	public void LogScreen(string screenName, Dictionary<string, object> additionalParameters = null)
	{
		// When a dictionary is supplied, ScreenName is written into it, so the caller sees the
		// added key afterwards.
		var parameters = additionalParameters != null ? additionalParameters : new Dictionary<string, object>();
		parameters["ScreenName"] = screenName;
		LogEvent("ViewedScreen", parameters);	// Make the screen name part of the event and also a parameter (gets somewhat obscured when occurring in group of events or in a funnel).
	}

	public void LogJoinGroup(string groupId, Dictionary<string, object> additionalParameters = null)
	{
		var parameters = additionalParameters != null ? additionalParameters : new Dictionary<string, object>();
		parameters["GroupID"] = groupId;
		LogEvent("JoinGroup", parameters);
	}

	public void LogLevelUp(int newLevel, Dictionary<string, object> additionalParameters = null)
	{
		var parameters = additionalParameters != null ? additionalParameters : new Dictionary<string, object>();
		parameters["fb_level"] = newLevel;		// Logging parameter to match internal FB conversions.
		LogEvent("fb_mobile_level_achieved", parameters);
	}

	public void LogPresentOffer(string itemId, Dictionary<string, object> additionalParameters = null)
	{
		var parameters = additionalParameters != null ? additionalParameters : new Dictionary<string, object>();
		parameters["ItemID"] = itemId;
		LogEvent("PresentOffer", parameters);
	}

	public void LogPurchase(string productId, float amount, string currencyCode, string transactionId = null, Dictionary<string, object> additionalParameters = null)
	{
		// ProductID and TransactionID are added after sanitizing, so they are neither cut to 100
		// characters nor removed when null.
		var parameters = additionalParameters != null ? SanitizeParameters(additionalParameters) : new Dictionary<string, object>();
		parameters["ProductID"] = productId;
		parameters["TransactionID"] = transactionId;

		FB.LogPurchase(amount, currencyCode, parameters);	// FB.LogPurchase is the recommended API to sum total revenue.
	}

	public void LogTutorialBegin(Dictionary<string, object> additionalParameters = null)
	{
		LogEvent("StartedTutorial", additionalParameters);
	}

	public void LogTutorialStage(int stageId, Dictionary<string, object> additionalParameters = null)
	{
		var parameters = additionalParameters != null ? additionalParameters : new Dictionary<string, object>();
		parameters["TutorialStageID"] = stageId;
		LogEvent("CompletedTutorialStage", parameters);
	}

	public void LogTutorialComplete(Dictionary<string, object> additionalParameters = null)
	{
		LogEvent("fb_mobile_tutorial_completion", additionalParameters);	// Event name chosen to match internal FB conversions.
	}

	public void LogUnlockedAchievement(string achievementId, Dictionary<string, object> additionalParameters = null)
	{
		var parameters = additionalParameters != null ? additionalParameters : new Dictionary<string, object>();
		parameters["fb_content_id"] = achievementId;	// Parameter name chosen to match internal FB conversions.
		LogEvent("fb_mobile_achievement_unlocked", parameters);
	}

	/// <summary> Converts parameter values to strings cut to at most 100 characters and removes parameters whose value is null. </summary>
	private Dictionary<string, object> SanitizeParameters(Dictionary<string, object> parameters)
	{
		if (parameters != null)
		{
			// Keys are copied to a list first because the loop replaces and removes entries, which
			// is not allowed while enumerating the dictionary itself. Example: {a: 42, b: null}
			// becomes {a: "42"}.
			var keys = new List<string>(parameters.Keys);
			for (var i = 0; i < keys.Count; i++)
			{
				string key = keys[i];
				string value = null;
				if (parameters[key] != null)
				{
					value = parameters[key].ToString();

					if (value.Length > MAX_PARAMETER_VALUE_LENGTH)
					{
						value = value.Substring(0, MAX_PARAMETER_VALUE_LENGTH);
					}
					parameters[key] = value;
				}
				else
				{
					parameters.Remove(key);
				}
			}
		}
		// A null input comes back as null, and LogEvent passes it on unchanged.
		return parameters;
	}
}
