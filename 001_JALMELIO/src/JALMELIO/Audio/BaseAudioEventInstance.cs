namespace JALMELIO.Audio
{
    /// <summary>
    /// One playing (or ready to play) instance of a named audio event, whatever plays it.
    /// </summary>
    public abstract class BaseAudioEventInstance
    {
        public string name { get; private set; }

        protected BaseAudioEventInstance(string name)
        {
            this.name = name;
        }

        public abstract void Start();

        /// <summary>
        /// Stops the sound, letting it fade out unless immediate.
        /// </summary>
        public abstract void Stop(bool immediate);

        /// <summary>
        /// Frees the instance; a started sound plays to its end first.
        /// </summary>
        public abstract void Release();

        public abstract void SetParameter(string parameterName, float value);

        public abstract void TriggerCue();
    }
}
