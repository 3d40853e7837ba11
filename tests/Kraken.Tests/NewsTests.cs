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
            "quit");
        notices.Wait();
        Assert.Contains("Login/notificationModal/messageText: \"The kraken stirs\"", output);
        Assert.Contains("NewsMenuCell/message: \"Season two starts on Friday\"", output);
        Assert.Contains("NewsMenuCell/message: \"Bryn sent you 500 gold\"", output);
        Assert.Contains("Screen/modalContainer/NotificationModalController/messageText: \"The kraken stirs\"", output);
        // The second press finds no toast: the news is not opened again and the server is told once.
        Assert.Single(session.ServerLog.Split('\n'), line => line.StartsWith("NOTICES viewed up to 9"));
    }
}
