using Xunit;

/// <summary>Job 36: metrics and analytics events reach the server stand-in and the analytics stand-ins.</summary>
public class MetricsTests
{
    [Fact]
    public void ALoginThatFailedIsCountedAndLoadTimesAndEventsArrive()
    {
        using var session = new Session(startServer: false);
        var serverLater = Task.Run(async () =>
        {
            await Task.Delay(3000);
            session.StartServer();
        });
        var output = session.PlayAs("aldric-refresh-token",
            "until \"CityBuilding_1_3\" 60",
            "wait 12",
            "quit");
        serverLater.Wait();
        var log = session.ServerLog;
        Assert.Contains($"METRIC kraken.client.127_0_0_1.requests.https_--127.0.0.1_{session.Port}-game-auth-login.errors.0 1 c", log);
        Assert.Matches("METRIC kraken.client.login_times.download_assets.aldric \\d+ ms", log);
        Assert.Contains("EVENT Login__method_login__success_False", log);
        Assert.Contains("EVENT Login__method_login__success_True", log);
        Assert.Contains("Facebook app event Login method=login, success=True", output);
    }

    // Parts of a metric name keep letters, digits, '-' and '_'; the name's own dots separate its parts.
    [Fact]
    public void MetricNamesAreLowerCaseWithOddCharactersReplaced()
    {
        Assert.Equal("kraken.client.requests.https_--host_1-game.errors.0", new KrakenClientMetrics().FormatMetricName("Requests.HTTPS:--Host:1-game.errors.0", true, false));
    }
}
