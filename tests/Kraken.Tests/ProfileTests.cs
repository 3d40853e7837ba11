using Xunit;

/// <summary>Job 31: the player's profile and avatar, another player's profile, blocking from it.</summary>
public class ProfileTests
{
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
        Assert.Equal(2, chooser.Split("ProfileAvatarItem(Clone) [button]").Length - 1);
        Assert.Contains("gameUser.avatarId = 902", output);
        Assert.Contains("gameUser.avatarId = 901", output);
        Assert.Equal(2, session.ServerLog.Split('\n').Count(line => line.StartsWith("POST game/user/select_avatar/ 200")));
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
        var sigrun = output.Split("> list")[1];
        Assert.Contains("ProfileDialogController/username: \"Sigrun\"", sigrun);
        Assert.Contains("ProfileDialogController/power: \"5,200\"", sigrun);
        Assert.Contains("tmpRightValue: \"340\"", sigrun);
        Assert.Contains("blockButtonText: \"Unblock\"", sigrun);
        Assert.Contains("blockedUserIdList = [150]", output);
        Assert.Contains("blockedUserIdList = []", output);
        var thorvald = output.Split("> list")[2];
        Assert.Contains("ProfileDialogController/username: \"Thorvald\"", thorvald);
        Assert.Contains("ProfileDialogController/clanTag: \"[SRV]\"", thorvald);
        Assert.Contains("blockButtonText: \"Block\"", thorvald);
        Assert.DoesNotContain("avatarButton [button]", thorvald);
        var log = session.ServerLog;
        Assert.Equal(2, log.Split('\n').Count(line => line.StartsWith("POST game/user/get_other_user_packet/ 200")));
        Assert.Equal(2, log.Split('\n').Count(line => line.StartsWith("POST game/message/set_blocked_user/ 200")));
    }
}
