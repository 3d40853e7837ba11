using System;
using UnityEngine;

/// <summary>
/// Background music and ambience of the scene shown: each navigation state (the city, the realm) has its sequence, a
/// music and an ambience event that loop from start until stopped. When another scene is shown its sequence takes
/// the place of the one playing; while none is (a transition, a load) the last one plays on. A stop (a reset, a chest
/// reveal that plays its own music) holds the background audio until it is resumed, with the sequence of the scene
/// shown by then. The music follows the music volume setting.
/// </summary>
public class BackgroundAudioSequenceController : SingletonBehaviour<BackgroundAudioSequenceController>
{
    [Serializable]
    public class Sequence
    {
        public NavigationController.NavigationState state;
        public string musicEventName;
        public string ambienceEventName;
    }

    /// <summary>
    /// Seconds between two updates of the ambience parameters.
    /// </summary>
    public const float PARAMETER_UPDATE_INTERVAL = 0.5f;

    public Sequence[] sequences =
    {
        new Sequence { state = NavigationController.NavigationState.IN_CITY, musicEventName = "music.city", ambienceEventName = "ambience.city" },
        new Sequence { state = NavigationController.NavigationState.IN_REALM, musicEventName = "music.realm", ambienceEventName = "ambience.realm" },
    };

    /// <summary>
    /// The sequence of the scene shown last; null before any scene is shown.
    /// </summary>
    public Sequence current { get; private set; }

    private bool stopped;

    public bool playing { get { return current != null && !stopped; } }

    public string musicEventName { get { return current != null ? current.musicEventName : null; } }

    public string ambienceEventName { get { return current != null ? current.ambienceEventName : null; } }

    private bool observingVolume;
    private bool observingNavigation;

    private void Start()
    {
        if (PreferenceStore.Instance != null)
        {
            PreferenceStore.Instance.MusicVolumeChanged += OnMusicVolumeChanged;
            observingVolume = true;
        }
        if (NavigationController.Instance != null)
        {
            NavigationController.Instance.ObserveCamera(OnNavigation);
            observingNavigation = true;
            OnNavigation();
        }
    }

    protected override void OnDestroy()
    {
        if (observingVolume && PreferenceStore.Instance != null)
        {
            PreferenceStore.Instance.MusicVolumeChanged -= OnMusicVolumeChanged;
        }
        if (observingNavigation && NavigationController.Instance != null)
        {
            NavigationController.Instance.RemoveCameraObservation(OnNavigation);
        }
        StopBackgroundAudio();
        base.OnDestroy();
    }

    private void OnNavigation()
    {
        ShowScene(NavigationController.Instance.currentState);
    }

    /// <summary>
    /// The scene of this navigation state is shown: its sequence plays in place of the one playing. A state without
    /// a sequence of its own keeps the one playing.
    /// </summary>
    public void ShowScene(NavigationController.NavigationState state)
    {
        Sequence next = Array.Find(sequences, sequence => sequence.state == state);
        if (next == null || next == current)
        {
            return;
        }
        if (playing)
        {
            Stop(current);
        }
        current = next;
        if (playing)
        {
            Play(current);
        }
    }

    public void StopBackgroundAudio()
    {
        if (playing)
        {
            Stop(current);
        }
        stopped = true;
    }

    public void ResumeBackgroundAudio()
    {
        if (!stopped)
        {
            return;
        }
        stopped = false;
        if (playing)
        {
            Play(current);
        }
    }

    private void Play(Sequence sequence)
    {
        if (AudioController.Instance == null)
        {
            return;
        }
        AudioController.Instance.PlayEvent(sequence.musicEventName, true);
        AudioController.Instance.PlayEvent(sequence.ambienceEventName, true);
        if (PreferenceStore.Instance != null)
        {
            OnMusicVolumeChanged(PreferenceStore.Instance.musicVolumeAmount);
        }
    }

    private static void Stop(Sequence sequence)
    {
        if (AudioController.Instance != null)
        {
            AudioController.Instance.StopEvent(sequence.musicEventName);
            AudioController.Instance.StopEvent(sequence.ambienceEventName);
        }
    }

    private void OnMusicVolumeChanged(float volume)
    {
        if (playing && AudioController.Instance != null)
        {
            AudioController.Instance.SetVolume(musicEventName, volume);
        }
    }
}
