using Xunit;

/// <summary>Job 12: the realm map, its pins and coordinates, through the Player against the server stand-in.</summary>
public class RealmTests
{
    const string Aldric = "aldric-refresh-token";

    static string[] GoTo(int x, int y) => new[] { "press locateButton", "type xInput " + x, "type yInput " + y, "press Search", "wait 2", "tap", "wait 1" };

    [Fact]
    public void PinsTwoPlacesSharesOneAndRefusesAPlacePinnedBefore()
    {
        using var session = new Session();
        var commands = new List<string> { "until \"CityBuilding_1_3\" 60", "wait 2", "call RealmButtonController.OnClick", "until \"PinBar/xText\" 20", "wait 2" };
        commands.AddRange(GoTo(25, 45));
        commands.AddRange(new[] { "press addPinButton", "type input Camp site", "press Pin", "wait 1" });
        commands.AddRange(GoTo(27, 50));
        // A second press before the first answer: the server finds the place pinned.
        commands.AddRange(new[] { "press addPinButton", "type input North shore", "press Pin", "press Pin", "wait 2", "list", "press shareButton", "wait 2", "press pinsButton", "wait 1", "list", "quit" });
        var output = session.PlayAs(Aldric, commands.ToArray());
        Assert.Contains("header/whiteArialNameLabel: \"Kraken Vale\"", output);
        Assert.Contains("message: \"A pin already exists for X: 27 Y: 50.\"", output);
        Assert.Contains("pinController/removePinButton [button]", output);
        Assert.Contains("PinDialogController/header: \"2/10\"", output);
        Assert.Contains("nameText: \"Camp site\"", output);
        Assert.Contains("toastTitle: \"CoordinateShared\"", output);
        var log = session.ServerLog;
        Assert.Contains("POST game/world/create_bookmark 200", log);
        Assert.Contains("POST game/world/create_bookmark 400", log);
        Assert.Contains("POST game/message/send_group_chat/ 200", log);
    }
}
