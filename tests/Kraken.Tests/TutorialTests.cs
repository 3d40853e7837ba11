/*
 * Checks the tutorial and the unfolding of features. A newly registered player and Aldric play in
 * turn on one session, so a single server log holds both players' stage completions. A second test
 * reads Bryn's unfoldings and the alert that blocks the clan. A third reads a tutorial stage
 * straight from JSON and tests its compatibility and its start triggers without any session.
 */
using Newtonsoft.Json;
using Xunit;

/// <summary>Job 33: the tutorial's stages and highlights, and the features that unfold with the player's city.</summary>
public class TutorialTests
{
    [Fact]
    public void ANewPlayersHudWaitsOnTheHighlightedLandAndAFarmerCompletesBothStages()
    {
        // Play runs without a token, so the player is registered through usernameField as
        // Newcomer.
        using var session = new Session();
        var newcomer = session.Play(
            "until \"usernameField\" 30",
            "type usernameField Newcomer",
            "press button",
            "until \"CityBuilding_1_1\" 60",
            "wait 2",
            "press realmMenuButton/button",
            // The Farm, then the Barracks: each construction's count requirement completes its stage.
            "tap Land 2",
            "until \"Grows food.\" 15",
            "press buildButton",
            "until \"Farm?\" 15",
            "press upgradeButton",
            "until \"CityBuilding_2_1\" 20",
            "tap Land 3",
            "until \"Trains troops.\" 15",
            "press buildButton#2",
            "until \"Barracks?\" 15",
            "press upgradeButton",
            "until \"CityBuilding_3_1\" 20",
            "wait 2",
            "list",
            "quit");
        // Stage 1 (build a farm) highlights land 2: the bottom HUD is locked until the stages are done.
        Assert.Contains("error: realmMenuButton/button is not interactable", newcomer);
        Assert.Contains("Screen/bottomHud/realmMenuButton/button [button]", newcomer);
        // Aldric plays on the same session after Newcomer, so the server log checked below holds
        // completions for both.
        var aldric = session.PlayAs("aldric-refresh-token",
            "until \"CityBuilding_1_3\" 60",
            "wait 3",
            "show TutorialStore.Instance.currentTutorialStage",
            "show TutorialController.Instance.enabled",
            "list",
            "quit");
        Assert.Contains("currentTutorialStage = {\"1\":2}", aldric);
        // With both stages done, Aldric's tutorial controller is expected to be disabled and the
        // realm button listed again.
        Assert.Contains("TutorialController.Instance.enabled = False", aldric);
        Assert.Contains("Screen/bottomHud/realmMenuButton/button [button]", aldric);
        Assert.Contains("TUTORIAL Aldric completed 1/1", session.ServerLog);
        Assert.Contains("TUTORIAL Aldric completed 1/2", session.ServerLog);
        Assert.Contains("TUTORIAL Newcomer completed 1/1", session.ServerLog);
        Assert.Contains("TUTORIAL Newcomer completed 1/2", session.ServerLog);
    }

    [Fact]
    public void ALockedClanIsExplainedWhileResearchIsOpen()
    {
        using var session = new Session();
        var output = session.PlayAs("bryn-refresh-token",
            "until \"CityBuilding_1_1\" 60",
            "wait 1",
            "show UnfoldingStore.Instance.userUnfoldings",
            "press timerQuestButton",
            "wait 1",
            "call TimerQuestDialogController.OnJoinClanClicked",
            "wait 1",
            "list",
            "quit");
        // Bryn has research unfolded but not training. Joining a clan fails on a Farm
        // prerequisite, and the clan dialog never opens.
        Assert.Contains("\"RESEARCH\":1,\"TRAINING\":0", output);
        Assert.Contains("menuContentContainer/poolableObject(Clone)/title: \"Research\"", output);
        Assert.Contains("AlertModalController/title: \"Cannot join or create clan!\"", output);
        // Carriage returns are removed so the match holds with either kind of line ending.
        Assert.Contains("Missing Prerequisite:\n   Farm count lvl 1", output.Replace("\r", ""));
        Assert.DoesNotContain("ClanJoinDialogController", output);
    }

    // The tech tree names a trigger's and a hook's type under the key that picks its class.
    [Fact]
    public void AStageFromTheTechTreeStartsOnItsTriggersOnly()
    {
        // The test expects trigger_type 1001 to be read as a navigation trigger and 1000 as a UI
        // trigger. The second trigger is marked inverted, and hook_type 101 is read as
        // HIGHLIGHT_LAND.
        var stage = JsonConvert.DeserializeObject<TutorialStage>(@"{ ""active"": true, ""startPrerequisites"": {},
            ""triggers"": [{ ""trigger_type"": 1001, ""intParameter"": 100 }, { ""trigger_type"": 1000, ""strParameter"": ""ActionMenuController"", ""inverted"": true }],
            ""hooks"": [{ ""hook_type"": 101, ""intParameter"": 2 }], ""subSteps"": [] }");
        Assert.True(stage.IsCompatible());
        Assert.Equal(TutorialHook.HookType.HIGHLIGHT_LAND, stage.hooks[0].hookType);
        var inCity = new IntTutorialTrigger { triggerType = TutorialTrigger.TriggerType.NAVIGATION_TRIGGER, intParameter = 100 };
        var inRealm = new IntTutorialTrigger { triggerType = TutorialTrigger.TriggerType.NAVIGATION_TRIGGER, intParameter = 200 };
        var menuOpen = new StringTutorialTrigger { triggerType = TutorialTrigger.TriggerType.UI_TRIGGER, strParameter = "ActionMenuController" };
        // Being in the city (100) starts the stage and the realm (200) does not. Because the menu
        // trigger is inverted, the stage stays closed while ActionMenuController is open.
        Assert.True(stage.CanStart(new HashSet<TutorialTrigger> { inCity }));
        Assert.False(stage.CanStart(new HashSet<TutorialTrigger> { inRealm }));
        Assert.False(stage.CanStart(new HashSet<TutorialTrigger> { inCity, menuOpen }));
        // A trigger type this client does not know makes the stage incompatible.
        var unknown = JsonConvert.DeserializeObject<TutorialStage>(@"{ ""active"": true, ""triggers"": [{ ""trigger_type"": 4242 }], ""hooks"": [], ""subSteps"": [] }");
        // A trigger_type of 4242 is not known to the client, so the stage is not compatible.
        Assert.False(unknown.IsCompatible());
    }
}
