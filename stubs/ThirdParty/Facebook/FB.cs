// Stand-in for the Facebook SDK (Facebook.Unity.FB): initializes, writes the app events and purchases it is given to
// the engine log, and answers every login "not logged in".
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

		/// <summary>Never true: there is no Facebook account to sign in to.</summary>
		public static bool IsLoggedIn { get { return false; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null) EngineLoop.Post(() => onInitComplete());
		}

		public static void ActivateApp()
		{
		}

		/// <summary>Answers on the next frame with an error: Facebook login is not available here.</summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (callback == null) return;
			var result = new LoginResult { Error = "Facebook login is not available.", Cancelled = false, AccessToken = null };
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
