// Stand-in for Fabric's Crashlytics: crash reporting with nowhere to report to, so keys, user and logs are dropped.
using System;

namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		public static void SetDebugMode(bool debugMode) { }
		public static void SetKeyValue(string key, string value) { }
		public static void SetUserIdentifier(string identifier) { }
		public static void SetUserName(string name) { }
		public static void Log(string message) { }
		public static void RecordCustomException(string name, string reason, string stackTrace) { }

		/// <summary>Crashlytics' test crash: throws, as the real one brings the app down.</summary>
		public static void Crash()
		{
			throw new InvalidOperationException("Crashlytics.Crash() was called.");
		}
	}
}
