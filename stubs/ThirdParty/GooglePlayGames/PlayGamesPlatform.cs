// Stand-in for Google Play Games (GooglePlayGames.PlayGamesPlatform): keeps the configuration and answers every sign-in "not signed in".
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

		/// <summary>Answers on the next frame that sign-in failed: Play Games is not available here.</summary>
		public void Authenticate(Action<bool> callback)
		{
			if (callback != null) EngineLoop.Post(() => callback(false));
		}

		public void Authenticate(Action<bool, string> callback, bool silent)
		{
			if (callback != null) EngineLoop.Post(() => callback(false, "Google Play Games is not available."));
		}

		public bool IsAuthenticated() { return false; }
		public string GetServerAuthCode() { return null; }
		public string GetIdToken() { return null; }
		public string GetUserId() { return "0"; }
	}
}
