/*
 * Sends Unity log output and app logger messages to Crashlytics, and tags reports with the current
 * user and build number. Awake hooks the threaded Unity log callback and adds a CrashlyticsLogger
 * to Logging.loggers, but only outside the editor unless logOnEditor is set. Start subscribes to
 * user updates and sets an initial memory-warning value. The logger methods and SetKeyValue queue
 * their Crashlytics calls through Loom.DispatchToMainThread, so they can be called from any
 * thread.
 */
using Fabric.Crashlytics;
using Frankfort.Threading;
using JALMELIO.Utility;
using System;
using UnityEngine;

public class CrashlyticsHelper : MonoBehaviour
{
	[NonSerialized]
	public static string MemoryWarningKey = "LowMemoryWarning";
	
	private void Awake()
	{
		// This is a local switch: setting it to true also forwards logs while running in the
		// editor.
		var logOnEditor = false;
		if (!Application.isEditor || logOnEditor)
		{
			Application.logMessageReceivedThreaded += CrashlyticsLogger.OnLogMessageReceived;
		
			Logging.loggers.Add(new CrashlyticsLogger());	
		}
		
		Crashlytics.SetDebugMode(false);
	}
	
	private void Start()
	{
		// OnUserUpdated runs on every change of the observed user and resends the id, name and
		// build number.
		Singleton<BaseUserStore>.Instance.observableGameUser.Observe(OnUserUpdated);
		Crashlytics.SetKeyValue(MemoryWarningKey, "No");
	}
	
	private void OnUserUpdated()
	{
		var user = Singleton<BaseUserStore>.Instance.gameUser;
		Crashlytics.SetUserIdentifier(user.userId.ToString());
		Crashlytics.SetUserName(user.username);
		
		Crashlytics.SetKeyValue("BuildNumber", KrakenApplication.Instance.ClientVersion);
	}

	/// <summary>
	/// An empty key is dropped silently, and a null or empty value is sent as "None".
	/// </summary>
	public static void SetKeyValue(string key, string value)
	{
		if(string.IsNullOrEmpty(key))
			return;

		if(string.IsNullOrEmpty(value))
			value = "None";	

		Loom.DispatchToMainThread(()=>
		{
			InternalSetKeyValue(key, value);
		});
	}

	private static void InternalSetKeyValue(string key, string value)
	{
		Crashlytics.SetKeyValue(key, value);
	}
	
	private class CrashlyticsLogger :  IAppLogger
	{
		private void InternalLog(LogLevel logLevel, string message)
		{
			Crashlytics.Log(message);
		}
		
		private void InternalLogException(Exception e, string message)
		{
			Crashlytics.RecordCustomException("CaughtException", message, e.StackTrace);
		}
		
		/// <summary>
		/// Exceptions become custom exception records, with the condition used as both name and
		/// message. Every other log type becomes one plain log line shaped as "Type: condition", a
		/// newline, then the stack.
		/// </summary>
		private static void InternalOnLogMessageReceived(string condition, string stackTrace, LogType type)
		{
			 if(type == LogType.Exception)
			 {
				Crashlytics.RecordCustomException(condition, condition, stackTrace);
			 }
			 else
			 {
				Crashlytics.Log(type + ": " + condition + "\n" + stackTrace);
			}
		}
		
		public void Log(LogLevel logLevel, string message)
		{
			Loom.DispatchToMainThread(()=>
			{
				InternalLog(logLevel, message);
			});
		}
		
		public void LogException(Exception e, string message)
		{
			Loom.DispatchToMainThread(()=>
			{
				InternalLogException(e, message);
			});
		}
		
		/// <summary>
		/// This is static so Awake can subscribe it to Application.logMessageReceivedThreaded,
		/// which Unity may raise off the main thread.
		/// </summary>
		public static void OnLogMessageReceived(string condition, string stackTrace, LogType type)
		{
			Loom.DispatchToMainThread(()=>
			{
				InternalOnLogMessageReceived(condition, stackTrace, type);
			});
		}
	}
}
