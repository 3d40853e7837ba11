using Xunit;

/// <summary>Job 35: the start-up notice of the login and resume answers, and the news of the player's notices.</summary>
public class NewsTests
{
    [Fact]
    public void TheStartupNoticeWaitsForOkAndTheNewsListsNoticesAndTellsTheServerOnce()
    {
        using var session = new Session();
        session.Admin("startup_notice", "text=The+kraken+stirs");
        var notices = Task.Run(() =>
        {
            session.WaitForServerLog("TUTORIAL Aldric completed 1/2");
            session.Admin("notice", "user=Aldric&message=Season+two+starts+on+Friday&type=0");
            session.Admin("notice", "user=Aldric&message=Bryn+sent+you+500+gold&type=9");
            // The next resume finds a blocking notice: the game starts again and waits at it.
            session.WaitForServerLog("POST game/auth/resume_connection/ 200");
            session.Admin("startup_notice", "text=The+kraken+wakes&type=15");
        });
        var output = session.PlayAs("aldric-refresh-token",
            "until \"The kraken stirs\" 30",
            "wait 2",
            "list",
            "press okButton",
            "until \"CityBuilding_1_3\" 60",
            "until \"Gift Received\" 20",
            "call KrakenToastOverlayController.OnToastClicked",
            "wait 1",
            "call KrakenToastOverlayController.OnToastClicked",
            "wait 1",
            "list",
            "pause",
            "wait 1",
            "resume",
            "until \"The kraken stirs\" 15",
            "list",
            "pause",
            "wait 1",
            "resume",
            "until \"The kraken wakes\" 30",
            "quit");
        notices.Wait();
        Assert.Contains("Login/notificationModal/messageText: \"The kraken stirs\"", output);
        Assert.Contains("NewsMenuCell/message: \"Season two starts on Friday\"", output);
        Assert.Contains("NewsMenuCell/message: \"Bryn sent you 500 gold\"", output);
        Assert.Contains("Screen/modalContainer/NotificationModalController/messageText: \"The kraken stirs\"", output);
        // The restart tears the old scenes down with no listener left to throw.
        Assert.Contains("seen: The kraken wakes", output);
        Assert.DoesNotContain("[Exception]", output);
        // The second press finds no toast: the news is not opened again and the server is told once.
        Assert.Single(session.ServerLog.Split('\n'), line => line.StartsWith("NOTICES viewed up to 9"));
    }
}
