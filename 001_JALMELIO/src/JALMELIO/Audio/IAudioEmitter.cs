namespace JALMELIO.Audio
{
    /// <summary>
    /// Something that plays named audio events for its object; animation events reach it through
    /// AudioEmitterProxy.
    /// </summary>
    public interface IAudioEmitter
    {
        void PlayEvent(string eventName);

        void StopEvent(string eventName);

        /// <summary>
        /// "eventName,parameterName,value" in one string, as a Unity event can pass only one.
        /// </summary>
        void SetParameter(string eventNameCommaParameterNameCommaParameterValue);

        void TriggerCue(string eventName);
    }
}
