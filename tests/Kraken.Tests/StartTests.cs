/*
 * End-to-end checks of the game's start. Each test drives a Session with scripted text commands
 * (wait for a name, show a field, list the scene, quit) and matches the returned transcript. The
 * first reads the logged-in player's state in the city and the bundle files written under the
 * session's data folder. The second keeps the server down so that the login fails until the server
 * is started. The third repeats the start, stops the server, and reads the tech tree again.
 */
using Xunit;

/// <summary>Job 1 and 3: the start logs in, downloads the assets and the tech tree, and reaches the city.</summary>
public class StartTests
{
    /// <summary>
    /// The refresh token PlayAs logs in with; the assertions expect it to yield the user named
    /// Aldric.
    /// </summary>
    const string Aldric = "aldric-refresh-token";

    [Fact]
    public void LogsInAndShowsTheServersPlayerInTheCity()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "wait 2",
            "show UserStore.Instance.gameUser.username",
            "show ResourceStore.Instance.serverResources",
            "objects BuildingController",
            "show NavigationController.Instance.currentState",
            "list",
            "quit");
        Assert.Contains("seen: CityBuilding_1_3", output);
        Assert.Contains("gameUser.username = Aldric", output);
        // Gold (1) starts at the data file's 1520 and grows by its rate of 12 a second.
        Assert.Matches("serverResources = \\{\"1\":\\{\"amount\":15\\d\\d(\\.\\d+)?,\"rate\":12\\.0", output);
        Assert.Contains("Land 2/buildingLocation/CityBuilding_2_2(Clone)", output);
        Assert.Contains("Land 3/buildingLocation/CityBuilding_3_1(Clone)", output);
        // Aldric's city must have no building on land 4.
        Assert.DoesNotContain("Land 4/buildingLocation/CityBuilding", output);
        Assert.Contains("currentState = 100", output);
        Assert.Contains("goldMeter/amountText: \"1.5K\"", output);
        // The asset bundles the server lists are downloaded and kept with their hashes.
        var bundles = Path.Combine(session.Data, "persistent", "AssetBundlesDownloaded");
        Assert.StartsWith("Placeholder asset bundle (city)", File.ReadAllText(Path.Combine(bundles, "city")));
        Assert.Contains("\"ui\"", File.ReadAllText(Path.Combine(bundles, "DownloadedBundles.json")));
    }

    [Fact]
    public void RetriesTheLoginWithItsErrorUntilTheServerAnswers()
    {
        using var session = new Session(startServer: false);
        // The session starts without a server, so the first logins fail. The server comes up on a
        // background task after four seconds, within the 20 seconds the first until allows.
        var serverLater = Task.Run(async () =>
        {
            await Task.Delay(4000);
            session.StartServer();
        });
        var output = session.PlayAs(Aldric,
            "until \"retrying...\" 20",
            "list",
            "until \"CityBuilding_1_3\" 60",
            "quit");
        // Wait rethrows any exception from the background StartServer, wrapped in an
        // AggregateException.
        serverLater.Wait();
        Assert.Contains("Login/downloadText: \"Connection refused, retrying...\"", output);
        Assert.Contains("seen: CityBuilding_1_3", output);
    }

    [Fact]
    public void TheTechTreeCacheIsReadBackWithoutTheServer()
    {
        using var session = new Session();
        Assert.Contains("seen: CityBuilding_1_3", session.PlayAs(Aldric, "until \"CityBuilding_1_3\" 60", "quit"));
        // The second Play runs on the same session data with no server. The version and buildings
        // it shows are expected to come from what the first run stored.
        session.StopServer();
        var output = session.Play(
            "wait 1",
            "show TechTreeStore.Instance.techTree.version",
            "show TechTreeStore.Instance.techTree.buildings",
            "quit");
        Assert.Contains("techTree.version = 3", output);
        Assert.Contains("\"name\":\"Barracks\"", output);
    }
}
