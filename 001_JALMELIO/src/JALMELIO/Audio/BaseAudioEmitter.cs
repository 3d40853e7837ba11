/*
 * Routes named audio events through BaseAudioController.Instance, which creates each instance; the
 * emitter starts it and keeps it in instances under its name. Later stop, cue and parameter calls
 * look the name up and do nothing when it has no entry. Stopping always stops, releases and
 * removes an entry together, so no released instance stays in the table. Disabling the component
 * stops every entry at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALMELIO.Audio
{
    /// <summary>
    /// Plays named audio events for the object it sits on, through the audio controller's hook
    /// map. Each event name keeps its last instance, so it can be stopped, cued or given
    /// parameters later; playing a name again replaces its instance.
    /// </summary>
    public class BaseAudioEmitter : MonoBehaviour, IAudioEmitter
    {
        /// <summary>
        /// An event to play, as set up in a config asset.
        /// </summary>
        [Serializable]
        public class AudioEventConfig
        {
            public string eventName;
        }

        protected readonly Dictionary<string, BaseAudioEventInstance> instances = new Dictionary<string, BaseAudioEventInstance>();

        public virtual void PlayEvent(string eventName)
        {
            if (string.IsNullOrEmpty(eventName) || BaseAudioController.Instance == null)
            {
                return;
            }
            // Cutting the old instance off first keeps one instance per name; otherwise, once its
            // entry was overwritten, it could no longer be stopped.
            StopInstance(eventName, true);
            BaseAudioEventInstance instance = BaseAudioController.Instance.CreateInstance(eventName);
            // With no new instance from the controller, the name is left without an entry, since
            // the old one is already gone.
            if (instance != null)
            {
                instance.Start();
                instances[eventName] = instance;
            }
        }

        public virtual void PlayEvent(AudioEventConfig config)
        {
            if (config != null)
            {
                PlayEvent(config.eventName);
            }
        }

        public virtual void StopEvent(string eventName)
        {
            StopInstance(eventName, false);
        }

        public virtual void SetParameter(string eventNameCommaParameterNameCommaParameterValue)
        {
            // For example, "Music, Intensity, 0.5" gives three parts. Parts after the third are
            // ignored.
            string[] parts = eventNameCommaParameterNameCommaParameterValue.Split(',');
            float value;
            // The value is parsed with the invariant culture, so "0.5" works in every locale.
            // Fewer than three parts or an unparsable value leaves the call doing nothing.
            if (parts.Length < 3 || !float.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                return;
            }
            SetParameter(parts[0].Trim(), parts[1].Trim(), value);
        }

        public virtual void SetParameter(string eventName, string parameterName, float value)
        {
            BaseAudioEventInstance instance;
            if (instances.TryGetValue(eventName, out instance))
            {
                instance.SetParameter(parameterName, value);
            }
        }

        public virtual void TriggerCue(string eventName)
        {
            BaseAudioEventInstance instance;
            if (instances.TryGetValue(eventName, out instance))
            {
                instance.TriggerCue();
            }
        }

        protected virtual void OnDisable()
        {
            // The keys are copied because StopInstance removes entries, which would break a loop
            // over the dictionary itself.
            foreach (string eventName in new List<string>(instances.Keys))
            {
                StopInstance(eventName, true);
            }
        }

        private void StopInstance(string eventName, bool immediate)
        {
            BaseAudioEventInstance instance;
            if (eventName != null && instances.TryGetValue(eventName, out instance))
            {
                // PlayEvent and OnDisable pass true to cut the sound at once, while StopEvent
                // passes false to let it fade.
                instance.Stop(immediate);
                instance.Release();
                instances.Remove(eventName);
            }
        }
    }
}
