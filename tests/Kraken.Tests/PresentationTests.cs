using System.Text.RegularExpressions;
using FMODUnity;
using JALMELIO.Audio;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using State = NavigationController.NavigationState;

/// <summary>Job 37: what the city's characters play and what is heard, through the Player's record of the stand-ins.</summary>
public class PresentationTests
{
    [Fact]
    public void TheBuilderWorksTheDragonAttacksAndTheMusicFollowsTheRealmPressedTwice()
    {
        using var session = new Session();
        var output = session.PlayAs("aldric-refresh-token",
            "until \"CityBuilding_1_3\" 60",
            "wait 1",
            // The dragon leads a march on the Ghoul Camp; a Farm is built on the free land.
            "tap Land 7",
            "until \"Ghoul Camp\" 15",
            "press attackButton",
            "until \"/200\" 15",
            "press SetupMarchDialogController/attackButton",
            "wait 1",
            "back",
            "tap Land 4",
            "until \"Grows food.\" 15",
            "press buildButton",
            "until \"Rebuild Farm?\" 15",
            "press upgradeButton",
            // The Farm stands and the builder is home again; the dragon's attack is over (it flies or glides on).
            "until \"Land 4/buildingLocation/CityBuilding_2_1\" 30",
            "until \"CityCharacter_Builder(Clone) [fsm Idle]\" 30",
            "until \"attack > \" 30",
            "record Builder",
            "record Dragon",
            // A second press while the realm loads is ignored.
            "call RealmButtonController.OnClick",
            "call RealmButtonController.OnClick",
            "until \"PinBar/xText\" 20",
            "record event:/music",
            "record event:/interface/hud",
            "quit");
        // The builder ran to the Farm and worked there, and walked back once it stood.
        Assert.Matches(@"Builder\(Clone\)/animator \[animator idle > work > run > work > .*walk", output);
        Assert.Matches(@"Dragon_Ember_City\(Clone\)/animator \[animator fly > .*attack > (fly|glide)", output);
        var music = Regex.Matches(output, "audio: (.*)").Select(m => m.Groups[1].Value.Trim()).ToArray();
        Assert.Equal(new[] { "start event:/music/city", "stop event:/music/city ALLOWFADEOUT", "start event:/music/realm", "start event:/interface/hud/transition_realm" }, music);
        var log = session.ServerLog;
        Assert.Contains("POST game/city/attack_land_pve 200", log);
        Assert.Contains("POST game/city/start_building_construction/ 200", log);
    }

    [Fact]
    public void ARealmBattlePlaysItsTroopsAttacksAndItsSounds()
    {
        using var session = new Session();
        var output = session.PlayAs("aldric-refresh-token",
            "until \"CityBuilding_1_3\" 60", "wait 1", "call RealmButtonController.OnClick", "until \"PinBar/xText\" 20", "wait 2",
            "press locateButton", "type xInput 25", "type yInput 46", "press Search", "wait 2", "tap",
            "until \"PvePreviewDialogController/title\" 15", "press attackButton", "until \"25/200\" 15",
            "press SetupMarchDialogController/attackButton", "wait 8", "record combatActivityPrefab", "record event:/animation/realm", "quit");
        // The attack's spearmen ran at the Goblin Camp's and fought them, each sounding its first strike.
        Assert.Matches(@"combatActivityPrefab\(Clone\)/characterContainer/Spearman/unityAnimator \[animator .*walk > .*attack; on: alive, attacking", output);
        Assert.Contains("audio: start event:/animation/realm/troop/spearman/attack", output);
        Assert.Contains("audio: start event:/animation/realm/combat/victory", output);
    }
}

/// <summary>
/// The rules of what is heard: the background sequence of the scene shown, the realm's music intensity, and the audio
/// controller's hook map, on an audio controller holding a small map.
/// </summary>
public class AudioRulesTests
{
    sealed class MappedAudio : AudioController
    {
        public override void LoadEventMap()
        {
            hooks = new Dictionary<string, string>
            {
                ["music.city"] = "event:/music/city", ["ambience.city"] = "event:/ambience/city",
                ["music.realm"] = "event:/music/realm", ["ambience.realm"] = "event:/ambience/realm",
                ["interface.muted"] = "",
            };
        }
    }

    static string[] Heard(Action action)
    {
        var before = RuntimeManager.EventLog.Count;
        action();
        return RuntimeManager.EventLog.Skip(before).ToArray();
    }

    static T Make<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

    [Fact]
    public void TheSceneShownPicksTheMusicAndAResumePlaysTheSceneShownByThen()
    {
        var audio = Make<MappedAudio>();
        var sequence = Make<BackgroundAudioSequenceController>();
        var state = Make<BackgroundAudioStateController>();
        try
        {
            Assert.Equal(new[] { "start event:/music/city", "start event:/ambience/city" }, Heard(() => sequence.ShowScene(State.IN_CITY)));
            // While a transition hides the scenes the city's music plays on; shown again it does not restart.
            Assert.Empty(Heard(() => { sequence.ShowScene(State.TRANSITION); sequence.ShowScene(State.IN_CITY); }));
            // Stopped (a chest that plays its own music), the realm shown starts nothing; the resume plays the realm's.
            Assert.Equal(new[] { "stop event:/music/city ALLOWFADEOUT", "stop event:/ambience/city ALLOWFADEOUT" }, Heard(sequence.StopBackgroundAudio));
            Assert.Empty(Heard(() => sequence.ShowScene(State.IN_REALM)));
            Assert.Equal(new[] { "start event:/music/realm", "start event:/ambience/realm" }, Heard(sequence.ResumeBackgroundAudio));
            // A combat makes battle music, a march out tension; the same state again changes nothing.
            Assert.Equal(new[] { "parameter event:/music/realm intensity=2" }, Heard(() => state.UpdateRealmState(true, true, false)));
            Assert.Equal(new[] { "parameter event:/music/realm intensity=1" }, Heard(() => { state.UpdateRealmState(false, true, false); state.UpdateRealmState(false, false, true); }));
        }
        finally
        {
            Object.DestroyImmediate(state.gameObject);
            Object.DestroyImmediate(sequence.gameObject);
            Object.DestroyImmediate(audio.gameObject);
        }
    }

    [Fact]
    public void AHookOutsideTheMapIsRefusedWithItsWarningAMutedOnePlaysNothingAndALoopPlaysOnce()
    {
        var audio = Make<MappedAudio>();
        var warnings = new List<string>();
        Application.LogCallback listen = (message, stack, type) => { if (type == LogType.Warning && message.Contains("interface.")) lock (warnings) warnings.Add(message); };
        Application.logMessageReceived += listen;
        try
        {
            Assert.Empty(Heard(() => audio.PlayOneshot("interface.unknown")));
            Assert.Empty(Heard(() => audio.PlayOneshot("interface.muted")));
            Assert.Equal(new[] { "start event:/music/city" }, Heard(() => { audio.PlayEvent("music.city", true); audio.PlayEvent("music.city", true); }));
            Assert.Contains("Event with name \"interface.unknown\" is not present in the list", Assert.Single(warnings));
        }
        finally
        {
            Application.logMessageReceived -= listen;
            Object.DestroyImmediate(audio.gameObject);
        }
    }
}
