// Stand-in for Google Play Games (GooglePlayGames.PlayGamesPlatform): keeps the configuration and signs in to the Play
// Games account the device is signed in to (its server auth code, which the start sets), or fails without one.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform instance;

		private PlayGamesPlatform(PlayGamesClientConfiguration configuration)
		{
			Configuration = configuration;
		}

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get { return instance ?? (instance = new PlayGamesPlatform(PlayGamesClientConfiguration.DefaultConfiguration)); }
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			instance = new PlayGamesPlatform(configuration);
		}

		public PlayGamesClientConfiguration Configuration { get; private set; }

		/// <summary>The server auth code of the Play Games account this device is signed in to; null when there is none.</summary>
		public static string DeviceAuthCode { get; set; }

		private bool authenticated;

		/// <summary>Answers on the next frame whether the device's account signed in.</summary>
		public void Authenticate(Action<bool> callback)
		{
			authenticated = DeviceAuthCode != null;
			if (callback != null) EngineLoop.Post(() => callback(authenticated));
		}

		public void Authenticate(Action<bool, string> callback, bool silent)
		{
			authenticated = DeviceAuthCode != null;
			if (callback != null) EngineLoop.Post(() => callback(authenticated, authenticated ? null : "Google Play Games is not available."));
		}

		public bool IsAuthenticated() { return authenticated; }
		public string GetServerAuthCode() { return authenticated && Configuration.IsRequestingAuthCode ? DeviceAuthCode : null; }
		public string GetIdToken() { return null; }
		public string GetUserId() { return "0"; }
	}
}
