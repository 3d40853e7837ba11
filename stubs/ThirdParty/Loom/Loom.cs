// Stand-in for Frankfort's Loom threading kit: worker threads, and a main-thread queue that the frame loop runs.
using System;
using System.Threading;
using UnityEngine;

namespace Frankfort.Threading
{
	public static class Loom
	{
		/// <summary>Starts a background thread running the given method with the given argument.</summary>
		public static Thread StartSingleThread(ParameterizedThreadStart targetMethod, object argument, System.Threading.ThreadPriority priority = System.Threading.ThreadPriority.Normal, bool autoStartThread = true)
		{
			var thread = new Thread(targetMethod) { IsBackground = true, Priority = priority };
			if (autoStartThread) thread.Start(argument);
			return thread;
		}

		/// <summary>
		/// Runs the call on the main (frame loop) thread: at once when already on it, otherwise at the
		/// start of the next frame; waitForExecution blocks the calling thread until it has run.
		/// </summary>
		public static void DispatchToMainThread(Action dispatchCall, bool waitForExecution = false, bool safeMode = true)
		{
			if (dispatchCall == null) return;
			if (CheckIfMainThread())
			{
				Run(dispatchCall, safeMode);
				return;
			}
			if (!waitForExecution)
			{
				EngineLoop.Post(() => Run(dispatchCall, safeMode));
				return;
			}
			using (var done = new ManualResetEventSlim(false))
			{
				EngineLoop.Post(() =>
				{
					try { Run(dispatchCall, safeMode); }
					finally { done.Set(); }
				});
				done.Wait();
			}
		}

		/// <summary>Blocks the calling (worker) thread for the given time.</summary>
		public static void WaitForSeconds(float seconds)
		{
			if (seconds > 0f) Thread.Sleep(TimeSpan.FromSeconds(seconds));
		}

		public static bool CheckIfMainThread()
		{
			return EngineLoop.MainThread == Thread.CurrentThread;
		}

		private static void Run(Action call, bool safeMode)
		{
			if (!safeMode)
			{
				call();
				return;
			}
			try
			{
				call();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
