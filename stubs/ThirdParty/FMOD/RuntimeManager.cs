// Stand-in for FMOD for Unity's RuntimeManager: hands out silent event instances and buses, and keeps a log of what was started, stopped and cued.
using System;
using System.Collections.Generic;
using FMOD.Studio;

namespace FMODUnity
{
	public class EventNotFoundException : Exception
	{
		public EventNotFoundException(string path) : base("FMOD Studio event not found '" + path + "'") { }
	}

	public static class RuntimeManager
	{
		private static readonly List<string> eventLog = new List<string>();
		private static readonly Dictionary<string, Bus> buses = new Dictionary<string, Bus>();

		/// <summary>What the audio would have done, in order: "start event:/...", "stop event:/... IMMEDIATE", "cue event:/...".</summary>
		public static IList<string> EventLog
		{
			get { lock (eventLog) return eventLog.ToArray(); }
		}

		/// <summary>Any event path ("event:/..." or a "{guid}") is known; anything else is not.</summary>
		public static EventDescription GetEventDescription(string path)
		{
			return new EventDescription(CheckEventPath(path));
		}

		public static EventInstance CreateInstance(string path)
		{
			return new EventInstance(CheckEventPath(path));
		}

		public static Bus GetBus(string path)
		{
			if (path == null || !path.StartsWith("bus:/", StringComparison.Ordinal)) throw new EventNotFoundException(path);
			lock (buses)
			{
				Bus bus;
				if (!buses.TryGetValue(path, out bus)) buses[path] = bus = new Bus(path);
				return bus;
			}
		}

		internal static void Record(string entry)
		{
			lock (eventLog) eventLog.Add(entry);
		}

		private static string CheckEventPath(string path)
		{
			if (path == null || !(path.StartsWith("event:/", StringComparison.Ordinal) || path.StartsWith("{", StringComparison.Ordinal)))
			{
				throw new EventNotFoundException(path);
			}
			return path;
		}
	}
}
