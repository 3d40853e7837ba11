using System.Collections.Generic;
using JALMELIO;
using UnityEngine;

namespace Kraken.Utility
{
	/// <summary>
	/// Times the login and user creation steps and reports each finished attempt as an analytics
	/// event with its method, outcome and duration in milliseconds.
	/// </summary>
	public class KrakenAnswers : Singleton<KrakenAnswers>
	{
		public const string LOGIN_EVENT = "Login";
		public const string CREATE_USER_EVENT = "Create User";

		readonly Dictionary<string, float> startTimes = new Dictionary<string, float>();

		public KrakenAnswers()
		{
			_instance = this;
		}

		public void StartLogin(string method)
		{
			startTimes[Key(LOGIN_EVENT, method)] = Time.realtimeSinceStartup;
		}

		/// <summary>
		/// requestSucceeded tells whether the server answered; loginSucceeded whether that answer
		/// opened a session.
		/// </summary>
		public void EndLogin(string method, bool requestSucceeded, bool loginSucceeded = false)
		{
			var parameters = End(LOGIN_EVENT, method, requestSucceeded);
			parameters["login_success"] = requestSucceeded && loginSucceeded;
			SharedAnalyticsManager.LogEvent(LOGIN_EVENT, parameters);
		}

		public void StartCreateUser(string method)
		{
			startTimes[Key(CREATE_USER_EVENT, method)] = Time.realtimeSinceStartup;
		}

		public void EndCreateUser(string method, bool succeeded)
		{
			SharedAnalyticsManager.LogEvent(CREATE_USER_EVENT, End(CREATE_USER_EVENT, method, succeeded));
		}

		/// <summary>
		/// The event parameters; an end without a start reports no duration.
		/// </summary>
		Dictionary<string, object> End(string eventName, string method, bool succeeded)
		{
			var parameters = new Dictionary<string, object>
			{
				{ "method", method },
				{ "success", succeeded },
			};
			float startTime;
			string key = Key(eventName, method);
			if (startTimes.TryGetValue(key, out startTime))
			{
				startTimes.Remove(key);
				parameters["duration_ms"] = Mathf.RoundToInt((Time.realtimeSinceStartup - startTime) * 1000f);
			}
			return parameters;
		}

		static string Key(string eventName, string method)
		{
			return eventName + ":" + method;
		}
	}
}
