// Stand-in for Unity's Debug, LogType and UnityException: messages go to the standard error stream and to Application.logMessageReceived.
using System;
using System.Globalization;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	public static class Debug
	{
		static readonly object s_Lock = new object();

		/// <summary>
		/// Always true in this stub, while Unity gives false in non-development player builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		static void Write(LogType type, string message, string stackTrace)
		{
			string prefix = type == LogType.Log ? "" : "[" + type + "] ";
			lock (s_Lock) Console.Error.WriteLine(prefix + message);
			Application.RaiseLog(message, stackTrace, type);
		}

		static string Str(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { Write(LogType.Log, Str(message), ""); }
		/// <summary>
		/// The context object is ignored in this stub, while Unity uses it to highlight that object
		/// from the console.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Write(LogType.Warning, Str(message), ""); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Write(LogType.Error, Str(message), ""); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(CultureInfo.InvariantCulture, format, args), ""); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace, exception.StackTrace ?? ""); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
	}
}

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
	}
}
