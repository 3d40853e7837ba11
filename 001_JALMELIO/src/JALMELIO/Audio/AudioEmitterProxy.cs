using JALMELIO.Utility;

using UnityEngine;

namespace JALMELIO.Audio
{
    /// <summary>
    /// Wrapper class to popup a list of audio hooks from the provided audio emitter
    /// and call functions on the emitter via unity events.
    /// </summary>

    public class AudioEmitterProxy : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned in the inspector. If it is null, Awake logs the error and then throws
        /// on the GetComponent call.
        /// </summary>
        public GameObject emitterGameObject;
        private IAudioEmitter emitter;

        private void Awake()
        {
            if (emitterGameObject == null)
            {
                Logging.LogError("No game object was linked in AudioEmitterProxy: " + gameObject.name);
            }
            emitter = emitterGameObject.GetComponent<IAudioEmitter>();
            if (emitter == null)
            {
                Logging.LogError("IAudioEmitter not found on object: " + emitterGameObject.name);
            }
        }

        public void PlayEvent(string eventName)
        {
            emitter.PlayEvent(eventName);
        }

        public void StopEvent(string eventName)
        {
            emitter.StopEvent(eventName);
        }

        /// <summary>
        /// The whole comma-separated string is passed on, because Unity events can only pass a
        /// single string argument.
        /// </summary>
        public void SetParameter(string eventNameCommaParameterNameCommaParameterValue)
        {
            emitter.SetParameter(eventNameCommaParameterNameCommaParameterValue);
        }

        public void TriggerCue(string eventName)
        {
            emitter.TriggerCue(eventName);
        }
    }
}
