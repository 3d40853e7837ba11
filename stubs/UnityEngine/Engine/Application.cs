// Stand-in for Unity's Application, Screen and SleepTimeout: paths under UnityData/ (or KRAKEN_DATA_DIR), platform facts, log events.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static bool s_IsQuitting;
		static readonly List<string> s_OpenedUrls = new List<string>();

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event Action quitting;

		internal static void RaiseLog(string message, string stackTrace, LogType type)
		{
			LogCallback a = logMessageReceived, b = logMessageReceivedThreaded;
			try
			{
				if (a != null) a(message, stackTrace, type);
				if (b != null) b(message, stackTrace, type);
			}
			catch (Exception e) { Console.Error.WriteLine("Exception in log callback: " + e); }
		}

		// <current directory>/UnityData, or the folder named by KRAKEN_DATA_DIR.
		static string DataRoot
		{
			get
			{
				string env = Environment.GetEnvironmentVariable("KRAKEN_DATA_DIR");
				return string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "UnityData") : env;
			}
		}
		static string Folder(string name)
		{
			string p = Path.Combine(DataRoot, name);
			Directory.CreateDirectory(p);
			return p.Replace('\\', '/');
		}

		public static string persistentDataPath { get { return Folder("persistent"); } }
		public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }
		public static string dataPath { get { return Folder("Data"); } }

		// A mobile build (Android) unless the Player says otherwise.
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		/// <summary>
		/// Fixed false in this stub, where Unity answers true while running in the editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static string version { get; set; } = "1.0.0";
		public static string identifier { get; set; } = "com.jalmelio.kraken";
		public static string bundleIdentifier { get { return identifier; } }
		public static string productName { get; set; } = "Kraken";
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;
		// True once Quit was asked for (OnApplicationQuit has been sent).
		public static bool isQuitting { get { return s_IsQuitting; } }

		// What OpenURL was asked to open (nothing is opened here).
		public static IList<string> OpenedUrls { get { return s_OpenedUrls; } }
		/// <summary>
		/// Only records and logs the URL in this stub; Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { s_OpenedUrls.Add(url); Debug.Log("OpenURL: " + url); }

		public static void Quit() { Quit(0); }
		/// <summary>
		/// The exit code is ignored in this stub, unlike Unity, which ends the player with that
		/// code.
		/// </summary>
		public static void Quit(int exitCode)
		{
			if (s_IsQuitting) return;
			EngineLoop.Quit();
			if (quitting != null) quitting();
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
