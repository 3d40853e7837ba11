namespace JALMELIO.Audio
{
    /// <summary>
    /// The one place that reaches FMOD's runtime manager, so audio code does not depend on it
    /// directly. Unknown event paths throw FMODUnity.EventNotFoundException, as the manager does.
    /// </summary>
    public static class FMODRuntimeManagerProxy
    {
        public static FMOD.Studio.EventDescription GetEventDescription(string path)
        {
            return FMODUnity.RuntimeManager.GetEventDescription(path);
        }

        public static FMOD.Studio.EventInstance CreateInstance(string path)
        {
            return FMODUnity.RuntimeManager.CreateInstance(path);
        }

        public static FMOD.Studio.Bus GetBus(string path)
        {
            return FMODUnity.RuntimeManager.GetBus(path);
        }
    }
}
