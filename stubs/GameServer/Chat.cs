// Part of the game server stand-in: chat beyond the relay (the clan topic, blocking, the clan walls and the chat
// poll), mail, and the scripted conversations. Messages of a player that another has blocked are neither kept nor
// pushed for that one.
using System.Text.Json.Nodes;

public partial class Game
{
    int nextCommentId = 1;
    int nextMailId = 1;

    void AddChatRoutes()
    {
        routes["game/poll/chat"] = call => new JsonObject
        {
            ["global_messages"] = Since(call, "globalMessages", "id", call.Int("global_messages_last_id", 0) + 1),
            ["group_chats"] = Since(call, "groupChats", "id", call.Int("group_chat_last_id", 0) + 1),
            // A comment changed in the second of the last one seen is still sent: the store replaces it by id.
            ["group_comments"] = Since(call, "groupComments", "lastModifyTime", call.Int("group_comment_last_modify_time", 0)),
            // The clan's topic too: a member whose socket missed its push (not yet subscribed, or cut off) catches up here.
            ["group_topic"] = call.state["groupTopic"]?.DeepClone(),
        };
        routes["game/poll/mail"] = call => new JsonObject { ["mails"] = Since(call, "mails", "id", call.Int("last_id", 0) + 1) };
        routes["game/message/update_group_topic"] = UpdateGroupTopic;
        routes["game/message/set_blocked_user"] = SetBlockedUser;
        routes["game/message/is_blocked_user"] = call => new JsonObject
        {
            ["blocked"] = Blocked(states[UserById(call.Int("receiver_user_id"))["userId"].ToString()], call.Int("blocked_user_id")),
        };
        routes["game/group_wall/post_comment"] = PostGroupComment;
        routes["game/group_wall/delete_comment"] = DeleteGroupComment;
        routes["game/message/send_mail"] = SendMail;
        routes["game/message/mark_mail_read"] = call =>
        {
            var mail = OwnMail(call);
            mail["data"]["read"] = true;
            return new JsonObject { ["mails"] = new JsonArray(mail.DeepClone()) };
        };
        routes["game/message/remove_mail"] = call =>
        {
            (call.state["mails"] as JsonArray).Remove(OwnMail(call));
            return new JsonObject { ["mail_id"] = call.Int("mail_id") };
        };
        routes["game/conversation/complete_conversation"] = CompleteConversation;
    }

    /// <summary>The items of a state list whose key is at least from (the ones the client has not seen).</summary>
    static JsonArray Since(Call call, string field, string key, int from) =>
        new JsonArray((call.state[field] as JsonArray ?? new JsonArray()).Where(item => Num(item?[key]) >= from).Select(item => item.DeepClone()).ToArray());


    JsonObject UserById(int userId) => UserById(userId.ToString());

    static bool Blocked(JsonObject state, int userId) =>
        (state["blockedUserIds"] as JsonArray ?? new JsonArray()).Any(id => id.GetValue<int>() == userId);

    IEnumerable<JsonObject> GroupStates(int groupId) => states.Values.Where(s => s["groupInfo"]?["groupId"]?.ToString() == groupId.ToString());

    /// <summary>Only a member may change the clan's topic; every member's state gets it and the clan chat's subscribers have it pushed.</summary>
    JsonObject UpdateGroupTopic(Call call)
    {
        var group = call.Int("group_id");
        if (call.state["groupInfo"]?["groupId"]?.ToString() != group.ToString())
        {
            throw new GameError(403, "You are not a member of this clan.");
        }
        var topic = new JsonObject { ["id"] = group, ["topic"] = call.Text("topic") ?? "" };
        foreach (var state in GroupStates(group))
        {
            state["groupTopic"] = topic.DeepClone();
        }
        Push($"group_chat/{group}", new JsonObject { ["group_topic"] = topic.DeepClone() });
        var answer = topic.DeepClone().AsObject();
        answer["group_topic"] = topic.DeepClone();
        return answer;
    }

    JsonObject SetBlockedUser(Call call)
    {
        var other = call.Int("from_user_id");
        UserById(other);
        var blocked = call.Text("blocked")?.ToLowerInvariant() == "true";
        if (call.state["blockedUserIds"] is not JsonArray list)
        {
            call.state["blockedUserIds"] = list = new JsonArray();
        }
        foreach (var id in list.Where(id => id.GetValue<int>() == other).ToList())
        {
            list.Remove(id);
        }
        if (blocked)
        {
            list.Add(other);
        }
        return new JsonObject { ["from_user_id"] = other, ["blocked"] = blocked };
    }

    /// <summary>A clan wall's comments are kept in its members' states; posting costs the config's price in resources.</summary>
    JsonObject PostGroupComment(Call call)
    {
        var group = call.Int("group_id");
        var price = config["game"]["postGroupCommentPrice"] as JsonArray ?? throw new GameError(400, "The walls are closed");
        SettleCity(call.state);
        for (var i = 0; i < price.Count; i++)
        {
            var amount = call.state["resources"]?[(i + 1).ToString()]?["amount"];
            if (Num(amount) < Num(price[i]))
            {
                throw new GameError(400, "Not enough resources");
            }
        }
        for (var i = 0; i < price.Count; i++)
        {
            var resource = call.state["resources"][(i + 1).ToString()];
            resource["amount"] = Num(resource["amount"]) - Num(price[i]);
        }
        var comment = ChatMessage(call);
        comment["id"] = nextCommentId++;
        comment["message"] = call.Text("comment") ?? "";
        comment["groupId"] = group;
        comment["lastModifyTime"] = comment["timestamp"].DeepClone();
        foreach (var state in GroupStates(group).Append(call.state).Distinct())
        {
            Append(state, "groupComments", comment);
        }
        return new JsonObject { ["groupComment"] = comment, ["resources"] = call.state["resources"].DeepClone() };
    }

    /// <summary>A player deletes only a comment of their own; it stays, marked removed, with a new modify time.</summary>
    JsonObject DeleteGroupComment(Call call)
    {
        var id = call.Int("comment_id");
        var own = (call.state["groupComments"] as JsonArray ?? new JsonArray()).FirstOrDefault(c => c["id"].GetValue<int>() == id);
        if (own == null || own["userId"].GetValue<int>() != call.user["userId"].GetValue<int>())
        {
            throw new GameError(403, "You can only delete your own comments.");
        }
        foreach (var comment in states.Values.SelectMany(s => s["groupComments"] as JsonArray ?? new JsonArray()).Where(c => c["id"].GetValue<int>() == id))
        {
            comment["active"] = false;
            comment["lastModifyTime"] = Now();
        }
        return new JsonObject { ["group_comments"] = new JsonArray(own.DeepClone()) };
    }

    /// <summary>
    /// A mail goes to the named player's state and mail channel; a reply quotes the mail it answers and marks that
    /// one replied.
    /// </summary>
    JsonObject SendMail(Call call)
    {
        var name = call.Text("recipient_username") ?? "";
        var recipient = users.FirstOrDefault(u => string.Equals(u["username"]?.ToString(), name, StringComparison.OrdinalIgnoreCase))
            ?? throw new GameError(400, $"There is no player named {name}.");
        var to = states[recipient["userId"].ToString()];
        if (Blocked(to, call.user["userId"].GetValue<int>()))
        {
            throw new GameError(400, $"{recipient["username"]} does not take your mail.");
        }
        var id = Math.Max(nextMailId, states.Values.SelectMany(s => s["mails"] as JsonArray ?? new JsonArray()).Select(m => m["id"].GetValue<int>()).DefaultIfEmpty(0).Max() + 1);
        nextMailId = id + 1;
        var data = new JsonObject
        {
            ["senderUserId"] = call.user["userId"].DeepClone(),
            ["senderUsername"] = call.user["username"].DeepClone(),
            ["subject"] = call.Text("subject") ?? "",
            ["message"] = call.Text("message") ?? "",
            ["read"] = false,
            ["replied"] = false,
            ["timestamp"] = Now(),
        };
        var answer = new JsonObject { ["mail_id"] = id };
        if (call.query["parent_mail_id"] != null)
        {
            var parent = OwnMail(call, "parent_mail_id");
            parent["data"]["replied"] = true;
            data["parentMessage"] = parent["data"].DeepClone();
            answer["mails"] = new JsonArray(parent.DeepClone());
        }
        var mail = new JsonObject { ["id"] = id, ["type"] = 0, ["data"] = data, ["timestamp"] = data["timestamp"].DeepClone() };
        Append(to, "mails", mail);
        Push($"mails/{recipient["userId"]}", new JsonObject { ["mails"] = new JsonArray(mail.DeepClone()) });
        return answer;
    }

    JsonObject OwnMail(Call call, string key = "mail_id")
    {
        var id = call.Int(key);
        return (call.state["mails"] as JsonArray ?? new JsonArray()).FirstOrDefault(m => m["id"].GetValue<int>() == id)?.AsObject()
            ?? throw new GameError(404, $"No mail {id}");
    }

    /// <summary>The player's conversation is marked complete; the answer carries the player's conversations again.</summary>
    JsonObject CompleteConversation(Call call)
    {
        var id = call.Int("conversation_id");
        var conversation = (call.state["conversations"] as JsonArray ?? new JsonArray()).FirstOrDefault(c => c["conversation"]?["id"]?.GetValue<int>() == id)
            ?? throw new GameError(404, $"No conversation {id}");
        conversation["complete"] = true;
        return Slices(call, ("conversations", "conversations"));
    }
}
