// Stand-in for Unity's Time: the clock of the frame loop (EngineLoop advances it).
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch s_Real = Stopwatch.StartNew();
		static float s_TimeScale = 1f;

		internal static float s_Time;
		internal static float s_UnscaledTime;
		internal static float s_DeltaTime;
		internal static float s_UnscaledDeltaTime;
		internal static int s_FrameCount;
		internal static float s_LevelLoadTime;
		internal static float s_RealOffset;

		internal static void Advance(float step)
		{
			s_UnscaledDeltaTime = step;
			s_DeltaTime = step * s_TimeScale;
			s_UnscaledTime += step;
			s_Time += s_DeltaTime;
			s_FrameCount++;
			// The simulated clock never runs behind the wall clock's reading of realtimeSinceStartup.
			float wall = (float)s_Real.Elapsed.TotalSeconds + s_RealOffset;
			if (wall < s_UnscaledTime) s_RealOffset += s_UnscaledTime - wall;
		}

		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return s_DeltaTime; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
		/// <summary>
		/// Unity averages this over recent frames; this stub returns the current frame's deltaTime
		/// unchanged.
		/// </summary>
		public static float smoothDeltaTime { get { return s_DeltaTime; } }
		public static int frameCount { get { return s_FrameCount; } }
		public static float realtimeSinceStartup { get { return (float)s_Real.Elapsed.TotalSeconds + s_RealOffset; } }
	}
}
