// Part of the game server stand-in: players' profiles. Another player's profile and the player's own ally record (the
// user, clan, ally record and ally totals, from users.json and the player's state) and the chosen avatar (a free or
// owned avatar item of the tech tree).
using System.Text.Json.Nodes;

public partial class Game
{
    const int AvatarItemType = 8;

    void AddProfileRoutes(JsonObject usersFile)
    {
        AddAccountRoutes(usersFile["accounts"] as JsonArray);
        routes["game/user/get_other_user_packet"] = OtherUserPacket;
        routes["game/user/select_avatar"] = SelectAvatar;
        // The player's own ally record, which the own profile shows (with the player who hired them).
        routes["game/ally/get_status"] = call => new JsonObject { ["ally"] = AllyRecord(call.user) };
    }

    /// <summary>The players who hired this one as an ally: those whose hiredAllyIds name it.</summary>
    IEnumerable<JsonObject> Hirers(JsonObject user) => users.Select(u => u.AsObject()).Where(u => (u["hiredAllyIds"] as JsonArray)?.Any(id => id?.ToString() == user["userId"].ToString()) == true);

    /// <summary>A player as an ally: what hiring costs (allyCost) and who hired them.</summary>
    JsonObject AllyRecord(JsonObject user)
    {
        var owner = Hirers(user).FirstOrDefault();
        return new JsonObject
        {
            ["userId"] = user["userId"].DeepClone(),
            ["username"] = user["username"]?.DeepClone(),
            ["groupId"] = user["groupId"]?.DeepClone(),
            ["groupTag"] = user["groupTag"]?.DeepClone(),
            ["avatarType"] = user["avatarType"]?.DeepClone(),
            ["avatarId"] = user["avatarId"]?.DeepClone(),
            ["cost"] = user["allyCost"]?.DeepClone() ?? 0,
            ["owner"] = owner == null ? null : new JsonObject { ["userId"] = owner["userId"].DeepClone(), ["username"] = owner["username"]?.DeepClone(), ["groupId"] = owner["groupId"]?.DeepClone(), ["groupTag"] = owner["groupTag"]?.DeepClone() },
        };
    }

    JsonObject OtherUserPacket(Call call)
    {
        var user = UserById(call.Int("other_user_id"));
        var hired = (user["hiredAllyIds"] as JsonArray ?? new JsonArray()).Select(id => UserById(id.GetValue<int>())).ToList();
        // The clan of the player's state, else the one users.json names (as a member).
        var group = states[user["userId"].ToString()]["groupInfo"]?.DeepClone() ?? (user["groupId"] == null ? null
            : new JsonObject { ["groupId"] = user["groupId"].DeepClone(), ["groupName"] = user["groupName"]?.DeepClone(), ["groupTag"] = user["groupTag"]?.DeepClone(), ["role"] = 3 });
        var shown = PublicUser(user);
        shown["groupId"] = group?["groupId"]?.DeepClone();
        shown["groupTag"] = group?["groupTag"]?.DeepClone();
        return new JsonObject
        {
            ["otherUser"] = new JsonObject
            {
                ["user"] = shown,
                ["groupInfo"] = group,
                ["ally"] = AllyRecord(user),
                ["allyStatsInfo"] = new JsonObject { ["count"] = hired.Count, ["totalCost"] = hired.Sum(u => u["allyCost"]?.GetValue<long>() ?? 0) },
            },
        };
    }

    /// <summary>An avatar item of the tech tree that is free or that the player owns becomes the player's picture.</summary>
    JsonObject SelectAvatar(Call call)
    {
        var avatarId = call.Int("avatar_id");
        var item = techTree["items"]?[avatarId.ToString()];
        if (item == null || item["type"]?.GetValue<int>() != AvatarItemType)
        {
            throw new GameError(400, $"No avatar {avatarId}");
        }
        if (item["free"]?.GetValue<bool>() != true && (call.state["userItems"]?[avatarId.ToString()]?["count"]?.GetValue<int>() ?? 0) <= 0)
        {
            throw new GameError(400, "You do not own this avatar");
        }
        call.user["avatarType"] = call.Int("avatar_type");
        call.user["avatarId"] = avatarId;
        return new JsonObject { ["user"] = PublicUser(call.user) };
    }
}
