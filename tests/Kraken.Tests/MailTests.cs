using Xunit;

/// <summary>Job 24: the inbox: mails read and removed, a reply that reaches the other player, an empty mail refused.</summary>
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
            "until \"I saw riders\" 10",
            "press Delete",
            "wait 2",
            "press viewButton",
            "until \"Can you spare some food?\" 10",
            "press Reply",
            "type messageInput Twenty wagons leave at noon.",
            "press sendButton",
            "until \"MailSent\" 10",
            "press composeButton",
            "press sendButton",
            "until \"Cannot Send!\" 10",
            "quit");
        Assert.Contains("seen: Cannot Send!", aldric);
        Assert.Contains("seen: Twenty wagons leave at noon.", maren.Result);
        var log = session.ServerLog.Split('\n');
        Assert.Equal(2, log.Count(line => line.StartsWith("POST game/message/mark_mail_read/ 200")));
        Assert.Single(log, line => line.StartsWith("POST game/message/remove_mail/ 200"));
        Assert.Single(log, line => line.StartsWith("POST game/message/send_mail/"));
    }
}
