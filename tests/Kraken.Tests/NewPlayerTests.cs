using Xunit;

/// <summary>Job 2: a device without a login creates its user in the new-user dialog.</summary>
public class NewPlayerTests
{
    [Fact]
    public void ANewNameCreatesTheUserAndReachesItsCity()
    {
        using var session = new Session();
        var output = session.Play(
            "until \"usernameField\" 30",
            "type usernameField Brandnew",
            "press button",
            "until \"CityBuilding_1_1\" 60",
            "show UserStore.Instance.gameUser.username",
            "quit");
        Assert.Contains("seen: CityBuilding_1_1", output);
        Assert.Contains("gameUser.username = Brandnew", output);
        Assert.Contains("POST game/auth/create_user/ 200", session.ServerLog);
    }

    [Fact]
    public void AShortNameIsRefusedAtHomeAndATakenNameGoesBackToLogin()
    {
        using var session = new Session();
        var output = session.Play(
            "until \"usernameField\" 30",
            "type usernameField Bob",
            "press button",
            "wait 1",
            "list",
            "type usernameField Aldric",
            "press button",
            "wait 3",
            "quit");
        Assert.Contains("NewUserDialogController/error: \"Username too short!\"", output);
        var log = session.ServerLog;
        // Only one create_user request was logged, so the short name never reached the server and
        // the logged request belongs to the taken name.
        Assert.Single(log.Split('\n'), line => line.StartsWith("POST game/auth/create_user"));
        // The taken name is answered ACTIVE_USER_EXISTS, and the game logs in again.
        var afterRefusal = log.Substring(log.IndexOf("POST game/auth/create_user/ 400"));
        // IndexOf gives -1 if no 400 answer was logged, and Substring then throws, which fails the
        // test.
        Assert.Contains("POST game/auth/login/", afterRefusal);
    }
}
