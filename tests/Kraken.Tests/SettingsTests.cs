using UnityEngine;
using Xunit;

/// <summary>Job 32: the settings (volumes, notifications, screen timeout, forum, help, clear cache, reset) and account links.</summary>
public class SettingsTests
{
    /// <summary>
    /// The Player resumes as this user on the session's device folder, without passing through the
    /// login screen.
    /// </summary>
    const string Aldric = "aldric-refresh-token";

    [Fact]
    public void TheSettingsKeepTheirValuesInThePreferencesAndOpenTheForumAndHelp()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "press Settings",
            "wait 1",
            // The sliders and toggles call these as the dialog's prefab wires them.
            "call SettingsDialogController.OnMasterVolumeAmountChanged 0.25",
            "call SettingsDialogController.OnMusicVolumeAmountChanged 1.5",
            "call SettingsDialogController.OnScreenTimeoutToggled false",
            "call SettingsDialogController.OnNotificationToggled true",
            "press forumButton",
            // Help writes to the studio.
            "press Help",
            "type messageInput The harbour lamp is out.",
            "press sendButton",
            "until \"MailSent\" 15",
            "show PreferenceStore.Instance.masterVolumeAmount",
            "show PreferenceStore.Instance.musicVolumeAmount",
            "show PreferenceStore.Instance.notificationEnabled",
            "show Screen.sleepTimeout",
            "show Application.OpenedUrls",
            "press Settings",
            "wait 1",
            "list",
            "quit");
        Assert.Contains("masterVolumeAmount = 0.25", output);
        // The music volume call was made with 1.5, so the stored value is clamped to 1.
        Assert.Contains("musicVolumeAmount = 1", output);
        Assert.Contains("notificationEnabled = True", output);
        // Turning the screen timeout toggle off sets Unity's sleep timeout to -1, the never-sleep
        // value, and the toggle's label then reads "Off".
        Assert.Contains("sleepTimeout = -1", output);
        Assert.Contains($"OpenedUrls = [\"https://127.0.0.1:{session.Port}/forum/\"]", output);
        Assert.Contains("SettingsDialogController/screenTimeoutToggle/label: \"Off\"", output);
        Assert.Contains("seen: MailSent", output);
        Assert.Contains("POST game/message/send_mail/ 200", session.ServerLog);
        // Without the development server's debug buttons there is no reset.
        Assert.DoesNotContain("Reset User", output);
    }

    [Fact]
    public void ClearingTheCacheAndResettingTheUserRestartTheGame()
    {
        using var session = new Session();
        // The first run creates the device's persistent folder, so the stale file can be placed in
        // its downloaded bundles before the second run.
        Assert.Contains("seen: CityBuilding_1_3", session.PlayAs(Aldric, "until \"CityBuilding_1_3\" 60", "quit"));
        // PlayAs passes the absolute session folder as the device, and Path.Combine then keeps
        // that folder itself, so the device's files sit directly under session.Data.
        var bundles = Path.Combine(session.Data, "persistent", "AssetBundlesDownloaded");
        File.WriteAllText(Path.Combine(bundles, "stale"), "left from an old download");
        // The debug buttons option is what makes the Reset User button appear in the settings.
        session.PlayerOptions = "--debug-buttons true";
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "press Settings",
            "wait 1",
            "press Clear Cache",
            "wait 4",
            "until \"CityBuilding_1_3\" 30",
            "show PreferenceStore.Instance.clearCache",
            "press Settings",
            "wait 1",
            "press Reset User",
            "wait 1",
            "press Continue",
            "wait 1",
            "press Continue",
            "wait 4",
            "until \"CityBuilding_1_1\" 30",
            "show ResourceStore.Instance.serverResources",
            "quit");
        Assert.Contains("clearCache = False", output);
        // Clearing the cache removes every downloaded bundle, and the restart downloads the city
        // bundle again.
        Assert.False(File.Exists(Path.Combine(bundles, "stale")));
        Assert.True(File.Exists(Path.Combine(bundles, "city")));
        Assert.Contains("POST game/admin/reset_user/ 200", session.ServerLog);
        // The reset player starts again from the new player's state: gold grows by 5 a second, not 12.
        Assert.Matches("serverResources = \\{\"1\":\\{\"amount\":[\\d.]+,\"rate\":5\\.0", output);
        // Four logins: one at the start of each of the two runs, one when the cache clear restarts
        // the game, and one when the reset restarts it.
        Assert.Equal(4, session.ServerLog.Split('\n').Count(line => line.StartsWith("POST game/auth/login/ 200")));
    }

    [Fact]
    public void LinkingAnAccountRestartsIntoTheUserItIsLinkedTo()
    {
        using var session = new Session();
        // The device's Facebook token belongs to another existing user, while its Play Games code
        // belongs to the playing user.
        session.PlayerOptions = "--facebook facebook-token-halla --google-play gpgs-code-aldric";
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "press Settings",
            "wait 1",
            "press Link Google Play",
            "wait 1",
            "press Continue",
            "wait 4",
            "until \"CityBuilding_1_3\" 30",
            "press Settings",
            "wait 1",
            "press Create JALMELIO ID",
            "type email aldric@example.com",
            "type password abc",
            "type passwordConfirm abc",
            "press submit",
            "list",
            "type password longsword",
            "type passwordConfirm longsword",
            "press submit",
            "wait 1",
            "press Link Facebook",
            "wait 1",
            "list",
            "press Continue",
            "wait 4",
            "until \"CityBuilding_1_1\" 30",
            "show UserStore.Instance.gameUser.username",
            "press Settings",
            "wait 1",
            "list",
            "quit");
        // Index 0 is the text before the first list, so lists[1] to lists[3] follow the
        // short-password submit, the Facebook link prompt and the settings after the swap.
        var lists = output.Split("> list");
        Assert.Contains("JalmelioIdRegisterDialogController/errorMessage: \"Password must be greater than 5 characters\"", lists[1]);
        Assert.Contains("accountDetails/gpgs/loginButton/label: \"aldric.plays\"", lists[2]);
        Assert.Contains("accountDetails/jalmelio/loginButton/label: \"aldric@example.com\"", lists[2]);
        Assert.Contains("This Facebook account is already associated with Halla.  Swap to Halla?", lists[2]);
        Assert.Contains("gameUser.username = Halla", output);
        Assert.Contains("accountDetails/facebook/loginButton/label: \"Halla Brenner\"", lists[3]);
        var log = session.ServerLog;
        // The first submit is refused on the client for its short password, so only the second
        // submit sends a create request.
        Assert.Single(log.Split('\n'), line => line.StartsWith("POST game/link/jalmelio_create_account/ 200"));
        Assert.Contains("POST /game/link/gpgs_link_users/ 200", log);
        Assert.Contains("POST /game/link/facebook_link_users/ 200", log);
    }

    [Fact]
    public void TheRegisterDialogChecksTheEmailThenTheMatchThenTheLengthAndAllOfThemOnSubmit()
    {
        var dialog = BlankAssets.Create<JalmelioIdRegisterDialogController>("register");
        // Shows the error message while it is visible. Otherwise it reports whether the submit
        // button can be pressed.
        string Shown() => dialog.errorMessage.gameObject.activeSelf ? dialog.errorMessage.text : dialog.submit.Actionable ? "can submit" : "cannot submit";
        string Typed(string email, string password, string confirm)
        {
            dialog.email.text = email;
            dialog.password.text = password;
            dialog.passwordConfirm.text = confirm;
            // The checks run when text editing ends, and the fields are set first so that a single
            // check sees all three.
            dialog.OnTextEditEnded();
            return Shown();
        }
        // The email is checked before the passwords, so the mismatched passwords are not reported
        // here.
        Assert.Equal("Email address is not valid", Typed("aldric", "abc", "abcd"));
        Assert.Equal("Passwords don't match", Typed("aldric@example.com", "abc", "abcd"));
        // A three-character password fails the length rule once the two passwords match.
        Assert.Equal("Password must be greater than 5 characters", Typed("aldric@example.com", "abc", "abc"));
        Assert.Equal("can submit", Typed("aldric@example.com", "longsword", "longsword"));
        // While typing, fields still empty are no mistake; the submit checks them all.
        Assert.Equal("can submit", Typed("", "", ""));
        dialog.OnRegister();
        Assert.Equal("Email address is not valid", Shown());
    }

    [Fact]
    public void ANewDeviceLogsInWithTheAccountOfAService()
    {
        using var session = new Session();
        session.PlayerOptions = "--facebook facebook-token-aldric --google-play gpgs-code-nobody";
        // Play passes no refresh token, so the new device starts at the login screen, which the
        // script waits for.
        var output = session.Play(
            "until \"usernameField\" 30",
            "press Log in",
            "press Google Play",
            "wait 1",
            "show ActivityIndicatorController.IsRunning",
            "press Facebook",
            "wait 1",
            "list",
            "press Log in",
            "press JALMELIO ID",
            "type email eskil@example.com",
            "type password saltravens",
            "press submit",
            "until \"CityBuilding_1_1\" 60",
            "show UserStore.Instance.gameUser.username",
            "quit");
        // The server refuses the device's Play Games account: the login ends, its spinner with it.
        Assert.Contains("ActivityIndicatorController.IsRunning = False", output);
        Assert.Contains("EVENT Login__method_googleplay__success_False", session.ServerLog);
        // The device's Facebook account is linked to no user yet: the player stays at the new user screen.
        Assert.Contains("No existing users were found linked to this Facebook account.", output);
        // The ID login from the third attempt ends in that user's city.
        Assert.Contains("gameUser.username = Eskil", output);
    }
}
