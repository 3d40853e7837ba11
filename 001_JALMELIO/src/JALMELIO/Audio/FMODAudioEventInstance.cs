/*
 * Wraps an FMOD Studio event instance so BaseAudioEmitter can drive it through the
 * BaseAudioEventInstance contract. Each method forwards to the matching FMOD call.
 */
namespace JALMELIO.Audio
{
    /// <summary>
    /// Audio event instance played by FMOD Studio.
    /// </summary>
    public class FMODAudioEventInstance : BaseAudioEventInstance
    {
        private readonly FMOD.Studio.EventInstance instance;

        public FMODAudioEventInstance(string name, FMOD.Studio.EventInstance instance) : base(name)
        {
            this.instance = instance;
        }

        public override void Start()
        {
            instance.start();
        }

        public override void Stop(bool immediate)
        {
            // True maps to IMMEDIATE, which cuts the sound at once; false maps to ALLOWFADEOUT,
            // which lets it fade out.
            instance.stop(immediate ? FMOD.Studio.STOP_MODE.IMMEDIATE : FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        public override void Release()
        {
            instance.release();
        }

        public override void SetParameter(string parameterName, float value)
        {
            // FMOD finds the parameter by its name.
            instance.setParameterValue(parameterName, value);
        }

        public override void TriggerCue()
        {
            instance.triggerCue();
        }
    }
}
