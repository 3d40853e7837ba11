using UnityEngine;

/// <summary>
/// Background music and ambience: both loop from start until stopped (a reset, a chest reveal
/// that plays its own music) and resume afterwards. The music follows the music volume setting.
/// </summary>
public class BackgroundAudioSequenceController : SingletonBehaviour<BackgroundAudioSequenceController>
{
    /// <summary>
    /// Seconds between two updates of the ambience parameters.
    /// </summary>
    public const float PARAMETER_UPDATE_INTERVAL = 0.5f;

    public string musicEventName = "music.background";
    public string ambienceEventName = "ambience.background";

    public bool playing { get; private set; }

    private bool observingVolume;

    private void Start()
    {
        if (PreferenceStore.Instance != null)
        {
            PreferenceStore.Instance.MusicVolumeChanged += OnMusicVolumeChanged;
            observingVolume = true;
        }
        ResumeBackgroundAudio();
    }

    protected override void OnDestroy()
    {
        if (observingVolume && PreferenceStore.Instance != null)
        {
            PreferenceStore.Instance.MusicVolumeChanged -= OnMusicVolumeChanged;
        }
        StopBackgroundAudio();
        base.OnDestroy();
    }

    public void StopBackgroundAudio()
    {
        if (!playing)
        {
            return;
        }
        playing = false;
        if (AudioController.Instance != null)
        {
            AudioController.Instance.StopEvent(musicEventName);
            AudioController.Instance.StopEvent(ambienceEventName);
        }
    }

    public void ResumeBackgroundAudio()
    {
        if (playing || AudioController.Instance == null)
        {
            return;
        }
        playing = true;
        AudioController.Instance.PlayEvent(musicEventName, true);
        AudioController.Instance.PlayEvent(ambienceEventName, true);
        if (PreferenceStore.Instance != null)
        {
            OnMusicVolumeChanged(PreferenceStore.Instance.musicVolumeAmount);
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
