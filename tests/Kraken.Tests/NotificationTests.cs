using Xunit;

/// <summary>Job 34: push registration from the settings, the toasts of new notices, the sliding notification menu.</summary>
public class NotificationTests
{
    [Fact]
    public void PushRegistersOnlyOnYesToastsGroupByKindAndTheChestButtonSlidesOut()
    {
        using var session = new Session();
        var notices = Task.Run(() =>
        {
            session.WaitForServerLog("PUSH gcm enabled");
            foreach (var (message, type) in new[] { ("Bryn+sent+you+500+gold", 9), ("Bryn+sent+you+300+stone", 9), ("You+won+at+Kings+Ford", 2) })
            {
                session.Admin("notice", $"user=Aldric&message={message}&type={type}");
            }
        });
        var aldric = session.PlayAs("aldric-refresh-token",
            "until \"CityBuilding_1_3\" 60",
            "press settingsButton",
            "call SettingsDialogController.OnNotificationToggled True",
            "wait 1",
            "press cancelButton",
            "wait 1",
            "call SettingsDialogController.OnNotificationToggled True",
            "wait 1",
            "press confirmButton",
            "until \"Received\" 40",
            "list",
            "until \"Battle Complete\" 15",
            "quit");
        notices.Wait();
        // "Not Now" registers nothing; "Yes!" registers the device's token once.
        Assert.Single(session.ServerLog.Split('\n'), line => line.StartsWith("PUSH gcm enabled stand-in-device-token"));
        // The two gifts share one toast when the second comes while the first waits (the grouping has its own test below).
        Assert.Matches("toastOverlay/toastTitle: \"(2 Gifts|Gift) Received\"", aldric);
        Assert.Contains("seen: Battle Complete", aldric);
        var bryn = session.PlayAs("bryn-refresh-token",
            "until \"CityBuilding_1_1\" 60",
            "wait 1",
            "list",
            "press Resource Chest",
            "wait 1",
            "list",
            "quit");
        Assert.Contains("recoveryResourcesButton/label: \"Resource Chest\"", bryn);
        Assert.DoesNotContain("noInternetConnectionButton/label", bryn);
        Assert.Contains("Here's 200 Gold, 150 Food", bryn);
    }

    sealed class Overlay : ToastOverlayController<int>
    {
        public readonly List<string> shown = new List<string>();
        protected override void UpdateUI(int type, List<ToastNotification> toasts) => shown.Add($"{type}x{toasts.Count}");
        public void Tick() => Update();
    }

    // A group is every queued toast of the first one's kind; a disabled kind drops its toasts until enabled as
    // often as it was disabled; pressing runs the first toast's callback and the next group follows.
    [Fact]
    public void ToastsShowByKindInGroupsAndDisabledKindsAreDropped()
    {
        var overlay = new UnityEngine.GameObject("overlay").AddComponent<Overlay>();
        var pressed = new List<int>();
        overlay.DisableCategory(3);
        overlay.DisableCategory(3);
        overlay.EnableCategory(3);
        foreach (var type in new[] { 1, 2, 1, 3 })
        {
            overlay.EnqueueToast(new ToastOverlayController<int>.ToastNotification(type, toast => pressed.Add(toast.type)));
        }
        overlay.Tick();
        overlay.OnToastClicked();
        overlay.OnToastClicked();
        overlay.Tick();
        Assert.Equal(new[] { "1x2", "2x1" }, overlay.shown);
        Assert.Equal(new[] { 1 }, pressed);
    }
}
