using Xunit;

/// <summary>Job 22: world and clan chat between two players, the clan topic, blocking and a clan's diplomacy board.</summary>
public class ChatTests
{
    [Fact]
    public void TwoPlayersChatInTheWorldAndTheClanAndAPlayerWithoutAClanIsRefusedTheTopic()
    {
        using var session = new Session();
        // Maren waits for Aldric's world greeting and later for the clan topic he sets, so her
        // script finishes only after his reaches those steps.
        var maren = Task.Run(() => session.PlayOn("maren", "maren-refresh-token",
            "until \"CityBuilding_1_1\" 60",
            "press chatButton",
            "until \"Hello Maren\" 40",
            "type messageInput Anyone trading stone?",
            "press Send",
            "wait 1",
            "press groupTab",
            "until \"Muster at dawn\" 40",
            "list",
            "quit"));
        // Osric's topic save is refused. Assert.Single below demands exactly one successful topic
        // update, so his attempt must not log a 200 line.
        var osric = Task.Run(() => session.PlayOn("osric", "osric-refresh-token",
            "until \"CityBuilding_1_1\" 60",
            "press chatButton",
            "press groupTab",
            "press topicButton",
            "type topicInput We rule the seas",
            "press Save",
            "until \"Whoops!\" 15",
            "list",
            "quit"));
        // Aldric waits for Maren's world message before he blocks her, which makes the block come
        // after her post.
        var aldric = session.PlayOn("aldric", "aldric-refresh-token",
            "until \"CityBuilding_1_3\" 60",
            "press chatButton",
            "type messageInput Hello Maren",
            "press Send",
            "wait 1",
            "press groupTab",
            "type messageInput Hold the eastern gate",
            "press Send",
            "wait 1",
            "press topicButton",
            "type topicInput Muster at dawn",
            "press Save",
            "wait 1",
            "press globalTab",
            "until \"Anyone trading stone?\" 40",
            "press Maren",
            "wait 1",
            "press blockButton",
            "until \"Player Blocked\" 15",
            "press diplomacyTab",
            "type messageInput Peace with the northern clans",
            "press Send",
            "wait 1",
            "press deleteButton",
            "wait 2",
            "list",
            "quit");
        Assert.Contains("seen: Player Blocked", aldric);
        // The deleted diplomacy post stays listed with the removal text, the same line the unit
        // test below expects from an inactive comment.
        Assert.Contains("messageText: \"Message was Removed\"", aldric);
        Assert.Contains("seen: Muster at dawn", maren.Result);
        Assert.Contains("messageText: \"Hold the eastern gate\"", maren.Result);
        Assert.Contains("message: \"You are not part of a clan.\"", osric.Result);
        var log = session.ServerLog;
        Assert.Single(log.Split('\n'), line => line.StartsWith("POST game/message/update_group_topic/ 200"));
        Assert.Contains("POST game/message/set_blocked_user/ 200", log);
        Assert.Contains("POST game/group_wall/post_comment/ 200", log);
        Assert.Contains("POST game/group_wall/delete_comment/ 200", log);
    }

    [Fact]
    public void AClanMemberWhoseConnectionMissedTheTopicsPushHasItFromTheChatPoll()
    {
        using var session = new Session();
        var maren = Task.Run(() => session.PlayOn("maren", "maren-refresh-token",
            "until \"CityBuilding_1_1\" 60",
            "press chatButton",
            "press groupTab",
            "until \"Muster at dawn\" 60",
            "quit"));
        // Sockets are shut only after Maren's clan chat subscription is logged, so the topic's
        // push is missed by a connection that was subscribed.
        session.WaitForServerLog("WS SUBSCRIBE game/subscribe/group_chat");
        session.Admin("sockets", "open=false");
        session.PlayOn("aldric", "aldric-refresh-token",
            "until \"CityBuilding_1_3\" 60",
            "press chatButton",
            "press groupTab",
            "press topicButton",
            "type topicInput Muster at dawn",
            "press Save",
            "wait 1",
            "quit");
        // Sockets reopen only after Aldric has quit, so his topic was saved while Maren's socket
        // was shut.
        session.Admin("sockets", "open=true");
        Assert.Contains("seen: Muster at dawn", maren.Result);
    }

    [Fact]
    public void ASharedReportOrARemovedMessageShowsItsOwnLineAndAnUnknownTypeIsNoObject()
    {
        var combat = new GroupChat { message = "view://CombatShallow#{}" };
        Assert.True(combat.IsCombat);
        Assert.StartsWith("Shared a Battle Report", combat.chatItemMessage);
        Assert.Equal("Message was Removed", new GroupComment { message = "Trade routes reopen", active = false }.chatItemMessage);
        var unknown = new GroupChat { message = "view://System.String#\"x\"" };
        Assert.Equal(ChatMessage.Type.NONE, unknown.objectType);
        // An unrecognised type name gives NONE and null data rather than an object of that type.
        Assert.Null(unknown.objectData);
        // A report cut short is no object either.
        var cut = new GroupChat { message = "view://CombatShallow#{\"id\":" };
        Assert.Equal(ChatMessage.Type.NONE, cut.objectType);
        Assert.Null(cut.objectData);
    }

    [Fact]
    public void TheLongerEmojiCodeWinsOverTheShorterOneInside()
    {
        var container = UnityEngine.ScriptableObject.CreateInstance<EmojiStringContainer>();
        container.emojis.Add(new EmojiStringContainer.Emoji { code = ":)", replacement = "<smile>" });
        container.emojis.Add(new EmojiStringContainer.Emoji { code = ":))", replacement = "<laugh>" });
        // Worked: in "ha :)) and :)" the first face becomes <laugh>, not <smile> followed by ')',
        // and the last plain :) still becomes <smile>.
        Assert.Equal("ha <laugh> and <smile>", container.ReplaceEmoji("ha :)) and :)"));
    }
}

/// <summary>Job 23: a conversation the server holds plays line by line, and each one ends with the server.</summary>
public class ConversationTests
{
    [Fact]
    public void TheServersConversationsPlayInTurnAndAreCompleted()
    {
        using var session = new Session();
        var output = session.PlayAs("maren-refresh-token",
            "until \"Harbour Master\" 60",
            "press Next",
            "list",
            "press Next",
            "until \"Quartermaster\" 15",
            "press Next",
            "wait 2",
            "list",
            "quit");
        Assert.Contains("messageText: \"Then we double the watch.\"", output);
        Assert.Contains("seen: Quartermaster", output);
        // From the last "> list" on, no conversation message text is listed, so the overlay has
        // closed after the second conversation.
        Assert.DoesNotContain("conversationOverlayController/messageText", output.Substring(output.LastIndexOf("> list")));
        Assert.Equal(2, session.ServerLog.Split('\n').Count(line => line.StartsWith("POST game/conversation/complete_conversation/ 200")));
    }
}
