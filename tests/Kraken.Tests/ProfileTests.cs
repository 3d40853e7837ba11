using Xunit;

/// <summary>Job 31: the player's profile and avatar, another player's profile, blocking from it.</summary>
public class ProfileTests
{
    /// <summary>
    /// Passed to PlayAs as the refresh token of a device that logged in before.
    /// </summary>
    const string Aldric = "aldric-refresh-token";

    [Fact]
    public void TheOwnProfileShowsItsStatsAndTakesTheChosenAvatars()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "press profileButton",
            "wait 1",
            "press avatarButton",
            "wait 1",
            "list",
            "press ProfileAvatarItem(Clone)#2",
            "press Done",
            "wait 1",
            "show UserStore.Instance.gameUser.avatarId",
            "press avatarButton",
            "press ProfileAvatarItem(Clone)#1",
            "press Done",
            "wait 1",
            "show UserStore.Instance.gameUser.avatarId",
            // Done on the avatar the player has already sends nothing.
            "press avatarButton",
            "press Done",
            "wait 1",
            "list",
            "quit");
        Assert.Contains("ProfileDialogController/username: \"Aldric\"", output);
        Assert.Contains("tmpAttributeName: \"Troops Available\"", output);
        // The two free avatars are offered; the one the player does not own is not.
        var chooser = output.Split("> list")[1];
        // Counting by Split: two button lines give three pieces, so Length - 1 is 2.
        Assert.Equal(2, chooser.Split("ProfileAvatarItem(Clone) [button]").Length - 1);
        Assert.Contains("gameUser.avatarId = 902", output);
        Assert.Contains("gameUser.avatarId = 901", output);
        // Two requests for the two avatar changes; the third Done adds none.
        Assert.Equal(2, session.ServerLog.Split('\n').Count(line => line.StartsWith("POST game/user/select_avatar/ 200")));
        // The last snapshot comes after that Done, and the chooser's done button no longer appears
        // in it.
        Assert.DoesNotContain("ProfileAvatarChooseModalController/doneButton", output.Split("> list").Last());
    }

    [Fact]
    public void AnotherPlayersProfileShowsTheirPowerAndClanAndBlocksThem()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "press profileButton",
            "wait 1",
            // The player who hired Aldric as an ally, then the one who hired her.
            "press allyOwnerButton",
            "wait 1",
            "press Block",
            "wait 1",
            "list",
            "show MailStore.Instance.blockedUserIdList",
            "press Unblock",
            "wait 1",
            "show MailStore.Instance.blockedUserIdList",
            "press allyOwnerButton",
            "wait 1",
            "list",
            "quit");
        var halla = output.Split("> list")[1];
        Assert.Contains("ProfileDialogController/username: \"Halla\"", halla);
        Assert.Contains("ProfileDialogController/power: \"2,200\"", halla);
        Assert.Contains("allyInfoContainer/allyValue: \"800\"", halla);
        Assert.Contains("blockButtonText: \"Unblock\"", halla);
        // 150 is the id blocked from Halla's profile; the empty list follows Unblock.
        Assert.Contains("blockedUserIdList = [150]", output);
        Assert.Contains("blockedUserIdList = []", output);
        var eskil = output.Split("> list")[2];
        Assert.Contains("ProfileDialogController/username: \"Eskil\"", eskil);
        Assert.Contains("ProfileDialogController/clanTag: \"[SRV]\"", eskil);
        Assert.Contains("blockButtonText: \"Block\"", eskil);
        Assert.DoesNotContain("avatarButton [button]", eskil);
        var log = session.ServerLog;
        // One profile fetch for each allyOwnerButton press, and one block call each for Block and
        // Unblock.
        Assert.Equal(2, log.Split('\n').Count(line => line.StartsWith("POST game/user/get_other_user_packet/ 200")));
        Assert.Equal(2, log.Split('\n').Count(line => line.StartsWith("POST game/message/set_blocked_user/ 200")));
    }
}
