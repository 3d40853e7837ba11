// Stand-in for FMOD Studio's event types (FMOD.Studio.EventInstance, EventDescription, Bus): nothing is heard, each call is written to RuntimeManager.EventLog.
namespace FMOD.Studio
{
	public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

	public class EventDescription
	{
		internal EventDescription(string path) { Path = path; }
		public string Path { get; private set; }
	}

	public class EventInstance
	{
		internal EventInstance(string path) { Path = path; Volume = 1f; }

		public string Path { get; private set; }
		public bool IsPlaying { get; private set; }
		public bool IsReleased { get; private set; }
		public float Volume { get; private set; }

		public void start()
		{
			IsPlaying = true;
			FMODUnity.RuntimeManager.Record("start " + Path);
		}

		public void stop(STOP_MODE mode)
		{
			if (IsPlaying) FMODUnity.RuntimeManager.Record("stop " + Path + " " + mode);
			IsPlaying = false;
		}

		/// <summary>Frees the instance once it is done; a playing one plays on to its end.</summary>
		public void release()
		{
			IsReleased = true;
		}

		public void setParameterValue(string name, float value)
		{
			FMODUnity.RuntimeManager.Record("parameter " + Path + " " + name + "=" + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public void triggerCue()
		{
			FMODUnity.RuntimeManager.Record("cue " + Path);
		}

		public void setVolume(float volume)
		{
			Volume = volume;
		}
	}

	public class Bus
	{
		internal Bus(string path) { Path = path; Volume = 1f; }
		public string Path { get; private set; }
		public float Volume { get; private set; }

		public void setVolume(float volume)
		{
			Volume = volume;
		}
	}
}
