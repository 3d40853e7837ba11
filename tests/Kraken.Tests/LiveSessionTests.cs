/*
 * Each test plays Aldric on the test thread. Where needed, a Task.Run first waits for a logged
 * subscription and then acts on the server, so the action reaches a client that is connected and
 * subscribed.
 */
using Xunit;

/// <summary>Job 4: the session stays alive: subscriptions, pushes, pings, resume and the lost connection.</summary>
public class LiveSessionTests
{
    const string Aldric = "aldric-refresh-token";

    [Fact]
    public void APushedNoticeReachesTheStoreAndPingsGoOn()
    {
        using var session = new Session();
        var push = Task.Run(() =>
        {
            // A push sent before the notices subscription is logged could miss the client, so the
            // task waits for that subscription first.
            session.WaitForServerLog("WS SUBSCRIBE game/subscribe/notices");
            session.Admin("notice", "user=Aldric&message=Your+scouts+are+back");
        });
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "wait 12",
            "show NoticeStore.Instance.notices",
            "quit");
        // Wait rethrows any exception raised in the push task.
        push.Wait();
        Assert.Contains("Your scouts are back", output);
        Assert.Contains("POST game/auth/ping", session.ServerLog);
    }

    [Fact]
    public void ResumingFromThePauseResumesTheConnectionAndSubscribesAgain()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "wait 2",
            "pause",
            "wait 2",
            "resume",
            "wait 4",
            "show ConnectivityStore.Instance.Subscription.val",
            "quit");
        var log = session.ServerLog;
        Assert.Contains("POST game/auth/resume_connection/ 200", log);
        // Only the log after the resume request is searched, so the notices subscription found
        // there is a new one, not the first.
        var afterResume = log.Substring(log.IndexOf("POST game/auth/resume_connection"));
        Assert.Contains("WS SUBSCRIBE game/subscribe/notices", afterResume);
        Assert.Contains("Subscription.val = True", output);
    }

    [Fact]
    public void AStoppedServerShowsTheOverlayAndItsReturnClearsItAndResubscribes()
    {
        using var session = new Session();
        var outage = Task.Run(() =>
        {
            session.WaitForServerLog("WS SUBSCRIBE game/subscribe/notices");
            session.StopServer();
            // The server is down for 8 seconds. The script's 40 second wait after Connection Lost
            // leaves room for the client to reconnect.
            Thread.Sleep(8000);
            session.StartServer();
        });
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "until \"Connection Lost\" 30",
            "wait 40",
            "show ConnectivityStore.Instance.Subscription.val",
            "objects NoInternetConnectionOverlayController",
            "quit");
        outage.Wait();
        Assert.Contains("seen: Connection Lost", output);
        Assert.Contains("Subscription.val = True", output);
        // Splitting on the command's echo, element 1 is the output after it, where the overlay
        // controller must no longer be listed.
        Assert.DoesNotContain("noInternetConnectionOverlayController", output.Split("objects NoInternetConnectionOverlayController")[1]);
        Assert.Contains("WS SUBSCRIBE game/subscribe/notices", session.ServerLog);
    }
}
