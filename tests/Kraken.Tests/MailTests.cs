using Xunit;

/// <summary>Job 24: the inbox: mails read and removed, a reply that reaches the other player, an empty mail refused, and a mail discarded.</summary>
public class MailTests
{
    [Fact]
    public void MailsAreReadRemovedAndAnsweredAndAnEmptyOneIsNotSent()
    {
        using var session = new Session();
        var maren = Task.Run(() => session.PlayOn("maren", "maren-refresh-token",
            "until \"CityBuilding_1_1\" 60",
            "press topHud/profileButton",
            "press inboxButton",
            "until \"Twenty wagons leave at noon.\" 60",
            "quit"));
        var aldric = session.PlayOn("aldric", "aldric-refresh-token",
            "until \"CityBuilding_1_3\" 60",
            "press topHud/profileButton",
            "press inboxButton",
            "press viewButton",
            "until \"I saw riders\" 15",
            // Opening the mail marks it read; it is deleted once the server has done so.
            "wait 1",
            "press Delete",
            "wait 2",
            "press viewButton",
            "until \"Can you spare some food?\" 15",
            "press Reply",
            "type messageInput Twenty wagons leave at noon.",
            "press sendButton",
            "until \"MailSent\" 15",
            "press composeButton",
            "press sendButton",
            "until \"Cannot Send!\" 15",
            "press OK",
            "type messageInput Never mind",
            "press InboxComposeModalController/closeButton",
            "until \"Discard Message?\" 15",
            "press Discard",
            "wait 1",
            "list",
            "quit");
        Assert.Contains("seen: Cannot Send!", aldric);
        // The popups' buttons close them, and discarding the mail closes the compose modal.
        var last = aldric.Substring(aldric.LastIndexOf("> list"));
        Assert.DoesNotContain("ConfirmPopupController", last);
        Assert.DoesNotContain("InboxComposeModalController", last);
        Assert.Contains("seen: Twenty wagons leave at noon.", maren.Result);
        var log = session.ServerLog.Split('\n');
        Assert.Equal(2, log.Count(line => line.StartsWith("POST game/message/mark_mail_read/ 200")));
        Assert.Single(log, line => line.StartsWith("POST game/message/remove_mail/ 200"));
        Assert.Single(log, line => line.StartsWith("POST game/message/send_mail/"));
    }
}
