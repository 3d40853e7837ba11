/*
 * Plays FMOD Studio events by logical name. hooks maps each name to an FMOD event path and is
 * loaded at Awake, from an asset bundle if one is named and the asset store is ready, otherwise
 * from a JSON file in streaming assets. Looping events are kept in events under their logical
 * name, so later stop, cue, parameter and volume calls can find them; one-shots are started,
 * released at once and never tracked. The static isAppActive flag follows application pause, and
 * each public method that plays, stops, looks up or changes an event or volume returns early while
 * it is false.
 */
using System;
using System.IO;
using System.Collections.Generic;

using JALMELIO.Utility;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using UnityEngine;

namespace JALMELIO.Audio
{
    public class BaseAudioController : SingletonBehaviour<BaseAudioController>
    {
        protected string logPrefix;

        /// <summary>
        /// Maps a logical name to an FMOD event path; LoadEventMap replaces the whole dictionary.
        /// </summary>
        protected Dictionary<string, string> hooks = new Dictionary<string, string>();
        /// <summary>
        /// Holds only the looping instances started by PlayEvent, keyed by logical name. An entry
        /// is removed when it is stopped, when it is cued without hold, or when a non-looping play
        /// of the same name replaces it.
        /// </summary>
        protected Dictionary<string, FMOD.Studio.EventInstance> events = new Dictionary<string, FMOD.Studio.EventInstance>();

        protected virtual string STREAMING_ASSETS_EVENT_MAP_NAME
        {
            get { return "FMOD_hook_list.json"; }
        }

        /// <summary>
        /// Null by default, which makes LoadEventMap skip the asset-bundle source and go straight
        /// to streaming assets.
        /// </summary>
        protected virtual string ASSET_BUNDLE_EVENT_MAP_NAME
        {
            get { return null; }
        }

        /// <summary>
        /// Indicates whether the app is active and FMOD events should be played.
        /// </summary>
        public static bool isAppActive { get; protected set; }

        void Awake()
        {
            OnAwake();
        }

        // For subclasses to use instead of Awake
        protected void OnAwake()
        {
            // A second controller leaves the existing singleton and its event map untouched and
            // loads nothing itself.
            if (BaseAudioController._instance != null && BaseAudioController._instance != this)
                return;

            logPrefix = Logging.GetLogPrefix(this);

            LoadEventMap();

            BaseAudioController.Instance = this;

            isAppActive = true;
        }

        void OnApplicationPause(bool isPaused)
        {
            // Pausing marks the app inactive, which turns every playback call into a logged no-op
            // until the app resumes.
            isAppActive = !isPaused;
        }

        void OnApplicationQuit()
        {
            StopAllEvents();
        }

        protected override void OnDestroy()
        {
            StopAllEvents();

            base.OnDestroy();
        }

        /// <summary>
        /// Stops each tracked instance immediately, with no fade-out, and releases it. This runs on
        /// both quit and destroy.
        /// </summary>
        private void StopAllEvents()
        {
			foreach (var eventInstance in events.Values)
			{
				if (eventInstance != null)
				{
					eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
					eventInstance.release();
				}
			}
        }

        /// <summary>
        /// The default supplies no banks; subclasses override it to name them.
        /// </summary>
        protected virtual string[] GetBankNames()
        {
            return new string[0];
        }

        public virtual void LoadEventMap()
        {
            bool loaded = false;

            // The asset-bundle map is used only when a name is set and the asset store reports
            // done. The store's queried assets are cleared once the map has been read.
            if (ASSET_BUNDLE_EVENT_MAP_NAME != null && Singleton<BaseAssetStore>.Instance != null && Singleton<BaseAssetStore>.Instance.done)
            {
                var eventMapAsset = Singleton<BaseAssetStore>.Instance.GetAsset<JsonTextAsset>(this, ASSET_BUNDLE_EVENT_MAP_NAME);
                if (eventMapAsset != null)
                {
                    hooks = eventMapAsset.Deserialize<Dictionary<string, string>>();
                    loaded = true;

                    Singleton<BaseAssetStore>.Instance.ClearQueriedAssets(this);
                    Logging.Log("{0}: Loaded audio event map from asset bundle with {1} events", logPrefix, hooks.Count);
                }
            }

            if (!loaded)
            {
                // This is the fallback path, for example
                // "<streamingAssetsPath>/FMOD_hook_list.json" with the default name.
                string filename = Application.streamingAssetsPath + "/" + STREAMING_ASSETS_EVENT_MAP_NAME;

                // Only read errors and JSON parse errors are caught and logged. A null result
                // leaves loaded false and falls through to the final error log.
                try
                {
                    hooks = StreamingAssetsUtility.GetJsonStreamingAsset<Dictionary<string, string>>(filename);
                    if (hooks != null)
                    {
                        loaded = true;
                        Logging.Log("{0}: Loaded audio event map from streaming assets with {1} events", logPrefix, hooks.Count);
                    }
                }
                catch (IOException e)
                {
                    Logging.LogException(e, "Error loading {0} from streaming assets", STREAMING_ASSETS_EVENT_MAP_NAME);
                }
                catch (JsonReaderException e)
                {
                    Logging.LogException(e, "Error deserializing {0} from streaming assets", STREAMING_ASSETS_EVENT_MAP_NAME);
                }
            }

            if (!loaded)
            {
                Logging.LogError("{0}: No audio event map was able to be loaded", logPrefix);
            }
        }

        public FMOD.Studio.EventDescription GetEventDescription(string name)
        {
            if (!isAppActive)
            {
                Logging.LogWarning("{0}: Attempting to get event description with name \"{1}\" while app is not active.  Returning null.", this.logPrefix, name);
                return null;
            }

            // An unknown name gives null without logging. FMOD lookup errors are logged and also
            // give null.
            if (!hooks.ContainsKey(name))
                return null;

            var event_name = hooks[name];

            FMOD.Studio.EventDescription eventDescription;
            try
            {
                eventDescription = FMODRuntimeManagerProxy.GetEventDescription(event_name);
            }
            catch (Exception e)
            {
                Logging.LogException(e, "{0}: Could not get event description \"{1}\" at {2}", logPrefix, name, event_name);
                return null;
            }

            if (eventDescription == null)
                return null;

            return eventDescription;
        }

        /// <summary>
        /// The returned wrapper is not added to events, so StopEvent, CueEvent and SetParameter on
        /// this controller cannot reach it; the caller owns it.
        /// </summary>
        public BaseAudioEventInstance CreateInstance(string name)
        {
            if (!isAppActive)
            {
                Logging.LogWarning("{0}: Attempting to create event instance with name \"{1}\" while app is not active.  Returning null.", this.logPrefix, name);
                return null;
            }

            if (!hooks.ContainsKey(name))
                return null;

            var event_name = hooks[name];

            FMOD.Studio.EventInstance eventInstance = null;
            try
            {
                eventInstance = FMODRuntimeManagerProxy.CreateInstance(event_name);
            }
			catch (FMODUnity.EventNotFoundException)
			{
				// A missing event path returns null silently; any other failure is logged first.
				return null;
			}
            catch (Exception e)
            {
                Logging.LogException(e, "{0}: Could not create event instance of \"{1}\" at {2}", logPrefix, name, event_name);
                return null;
            }

            if (eventInstance == null)
                return null;

            return new FMODAudioEventInstance(name, eventInstance);
        }

        public void PlayEvent(string name, bool looping, Dictionary<string, float> initialParameters = null)
        {
            if (!isAppActive)
            {
                Logging.LogWarning("{0}: Attempting to play event with name \"{1}\" while app is not active.  Returning.", this.logPrefix, name);
                return;
            }

            // The warning tells a name that is missing from a loaded map apart from a map that has
            // no entries at all.
            if (!hooks.ContainsKey(name))
            {
                if (hooks.Count > 0)
                {
                    Logging.LogWarning(String.Format("{0}: Event with name \"{1}\" is not present in the list", this.logPrefix, name));
                }
                else
                {
                    Logging.LogWarning(String.Format("{0}: No events hooks have been loaded!", this.logPrefix, name));
                }

                return;
            }

            string event_name = hooks[name];
            // A name mapped to an empty path returns without a warning and without playing.
            if (string.IsNullOrEmpty(event_name))
            {
                return;
            }

            FMOD.Studio.EventInstance eventInstance = null;
            events.TryGetValue(name, out eventInstance);

            // Trace for name "x": calling PlayEvent("x", true) twice leaves one instance playing,
            // because the second call finds the first and creates nothing. A later PlayEvent("x",
            // false) stops that looping instance immediately, removes it, and then plays a fresh
            // untracked one-shot.
            if (eventInstance != null && !looping)
            {
                eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                eventInstance.release();

                events.Remove(name);
                eventInstance = null;
            }

            if (eventInstance == null)
            {
                try
                {
                    eventInstance = FMODRuntimeManagerProxy.CreateInstance(event_name);
                }
				catch (FMODUnity.EventNotFoundException)
				{
					return;
				}
                catch (Exception e)
                {
                    Logging.LogException(e, "{0}: Could not create event instance of \"{1}\" at {2}", logPrefix, name, event_name);
                    return;
                }
                if (eventInstance != null)
                {
                    // Initial parameters are applied before start, so playback begins with them.
                    if (initialParameters != null)
                    {
                        foreach (var parameter in initialParameters)
                        {
                            eventInstance.setParameterValue(parameter.Key, parameter.Value);
                        }
                    }

                    eventInstance.start();
                    if (looping)
                    {
                        events[name] = eventInstance;
                    }
                    else
                    {
                        // Releasing right after start lets FMOD free the one-shot once it
                        // finishes. It is not tracked, so it cannot be stopped by name.
                        eventInstance.release();
                    }
                }
            }
        }

        public void StopEvent(string name)
        {
            if (!isAppActive)
            {
                Logging.LogWarning("{0}: Attempting to stop event with name \"{1}\" while app is not active.  Returning.", this.logPrefix, name);
                return;
            }

            FMOD.Studio.EventInstance eventInstance = null;
            events.TryGetValue(name, out eventInstance);

            if (eventInstance != null)
            {
                // Unlike the replacement step in PlayEvent, stopping here allows a fade-out before
                // the instance is released and forgotten.
                eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                eventInstance.release();
                events.Remove(name);
            }
            else
            {
                Logging.LogWarning(String.Format("{0}: Cannot stop existing event \"{1}\"", this.logPrefix, name));
            }
        }

        public void CueEvent(string name, bool holdEvent = false)
        {
            if (!isAppActive)
            {
                Logging.LogWarning("{0}: Attempting to cue event with name \"{1}\" while app is not active.  Returning.", this.logPrefix, name);
                return;
            }

            FMOD.Studio.EventInstance eventInstance = null;
            events.TryGetValue(name, out eventInstance);

            if (eventInstance != null)
            {
                // Without holdEvent the instance is released and dropped from events after the
                // cue, so later calls with this name warn instead of reaching it.
                eventInstance.triggerCue();
                if (!holdEvent)
                {
                    eventInstance.release();
                    events.Remove(name);
                }
            }
            else
            {
                Logging.LogWarning(String.Format("{0}: Cannot cue existing event \"{1}\"", this.logPrefix, name));
            }
        }

        public void SetParameter(string name, string parameterName, float parameterValue)
        {
            if (!isAppActive)
            {
                Logging.LogWarning("{0}: Attempting to set parameter on event with name \"{1}\" while app is not active.  Returning.", this.logPrefix, name);
                return;
            }

            FMOD.Studio.EventInstance eventInstance = null;
            events.TryGetValue(name, out eventInstance);

            // Only tracked looping instances can be changed, because one-shots were released as
            // soon as they started.
            if (eventInstance != null)
            {
                eventInstance.setParameterValue(parameterName, parameterValue);
            }
            else
            {
                Logging.LogWarning(String.Format("{0}: Cannot set parameter for event \"{1}\" parameter \"{2}\" value \"{3}\"", this.logPrefix, name, parameterName, parameterValue));
            }
        }

        public void PlayOneshot(string name, Dictionary<string, float> initialParameters = null)
        {
            PlayEvent(name, false, initialParameters);
        }

        public void ChangeMasterVolume(float volume)
        {
            if (!isAppActive)
            {
                Logging.LogWarning("{0}: Attempting to change master volume while app is not active.  Returning.", this.logPrefix);
                return;
            }

            FMOD.Studio.Bus masterBus;
            try
            {
                // "bus:/" is the FMOD Studio path of the master bus, so this volume scales all
                // output.
                masterBus = FMODRuntimeManagerProxy.GetBus("bus:/");
            }
            catch (Exception e)
            {
                Logging.LogException(e, "{0}: Could not get master bus", logPrefix);
                return;
            }

            masterBus.setVolume(volume);
        }

        public void SetVolume(string eventName, float volume)
        {
            if (!isAppActive)
            {
                Logging.LogWarning("{0}: Attempting to set event volume with name \"{1}\" while app is not active.  Returning.", this.logPrefix, eventName);
                return;
            }

            FMOD.Studio.EventInstance eventInstance = null;
            events.TryGetValue(eventName, out eventInstance);

            // The same tracked-only rule as SetParameter applies: one-shots cannot have their
            // volume set here.
            if (eventInstance != null)
            {
                eventInstance.setVolume(volume);
            }
            else
            {
                Logging.LogWarning(String.Format("{0}: Cannot set volume for event \"{1}\" to {2}", this.logPrefix, eventName, volume));
            }
        }
    }
}
