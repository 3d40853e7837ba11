using UnityEngine;

/// <summary>
/// Feeds the background ambience its parameters: how close the city camera is to the wall, and in
/// the realm the share of each terrain on screen and whether marches or combats are near. The
/// realm state (calm, tension, battle) picks the music's intensity.
/// </summary>
public class BackgroundAudioStateController : SingletonBehaviour<BackgroundAudioStateController>
{
    public enum RealmState
    {
        CALM,
        TENSION,
        BATTLE,
    }

    /// <summary>
    /// The events of the scene's background sequence, which take the parameters.
    /// </summary>
    private static BackgroundAudioSequenceController sequence { get { return SingletonBehaviour<BackgroundAudioSequenceController>.Instance; } }

    public RealmState realmState { get; private set; }

    public void SetAmbienceCityParams(float onWall)
    {
        SetAmbience("on_wall", onWall);
    }

    public void SetAmbienceRealmParams(float water, float beach, float lava, float badlands, float grasslands, float swamp, float ice, bool marchAttack, bool marchReinforce, bool combatInProgress)
    {
        SetAmbience("water", water);
        SetAmbience("beach", beach);
        SetAmbience("lava", lava);
        SetAmbience("badlands", badlands);
        SetAmbience("grasslands", grasslands);
        SetAmbience("swamp", swamp);
        SetAmbience("ice", ice);
        SetAmbience("march_attack", marchAttack ? 1f : 0f);
        SetAmbience("march_reinforce", marchReinforce ? 1f : 0f);
        SetAmbience("combat", combatInProgress ? 1f : 0f);
    }

    /// <summary>
    /// A combat makes battle music; a march out attacking or reinforcing makes tension.
    /// </summary>
    public void UpdateRealmState(bool combatInProgress, bool marchAttack, bool marchReinforce)
    {
        RealmState state = combatInProgress ? RealmState.BATTLE : (marchAttack || marchReinforce) ? RealmState.TENSION : RealmState.CALM;
        if (state == realmState)
        {
            return;
        }
        realmState = state;
        if (AudioController.Instance != null && AudioController.isAppActive && sequence != null && sequence.playing)
        {
            AudioController.Instance.SetParameter(sequence.musicEventName, "intensity", (float)state);
        }
    }

    private void SetAmbience(string parameterName, float value)
    {
        if (AudioController.Instance != null && AudioController.isAppActive && sequence != null && sequence.playing)
        {
            AudioController.Instance.SetParameter(sequence.ambienceEventName, parameterName, value);
        }
    }
}
