// Stand-in for the Facebook SDK (Facebook.Unity.FB): initializes, writes the app events and purchases it is given to
// the engine log, and logs in to the Facebook account the device is signed in to (its access token, which the start
// sets), or answers "not available" without one.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public class AccessToken
	{
		public AccessToken(string tokenString)
		{
			TokenString = tokenString;
		}

		public string TokenString { get; private set; }
	}

	public static class FB
	{
		private sealed class LoginResult : ILoginResult
		{
			public string Error { get; set; }
			public bool Cancelled { get; set; }
			public AccessToken AccessToken { get; set; }
		}

		public static bool IsInitialized { get; private set; }

		/// <summary>The access token of the Facebook account this device is signed in to; null when there is none.</summary>
		public static string DeviceAccessToken { get; set; }

		/// <summary>True once a login to the device's account succeeded.</summary>
		public static bool IsLoggedIn { get; private set; }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null) EngineLoop.Post(() => onInitComplete());
		}

		public static void ActivateApp()
		{
		}

		/// <summary>Answers on the next frame with the device account's token, or with an error when it has none.</summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			IsLoggedIn = DeviceAccessToken != null;
			if (callback == null) return;
			var result = IsLoggedIn ? new LoginResult { AccessToken = new AccessToken(DeviceAccessToken) } : new LoginResult { Error = "Facebook login is not available.", Cancelled = false, AccessToken = null };
			EngineLoop.Post(() => callback(result));
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			Record("app event " + logEvent, parameters);
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			Record(string.Format("purchase {0} {1}", logPurchase, currency), parameters);
		}

		static void Record(string what, Dictionary<string, object> parameters)
		{
			Debug.Log("Facebook " + what + (parameters == null ? "" : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value))));
		}
	}
}
