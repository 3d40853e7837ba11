// Part of the game server stand-in: the game/... paths, each answering with the slices the client reads.
using System.Text.Json.Nodes;

public partial class Game
{
    void AddRoutes()
    {
        openRoutes["game/auth/login"] = Login;
        openRoutes["game/auth/create_user"] = CreateUser;
        routes["game/auth/ping"] = call => new JsonObject();
        // Polls and lookups answer with the state slices under the keys the client's response hooks read.
        routes["game/poll/quests"] = call => Slices(call, ("quests", "quests"));
        routes["game/poll/competitions"] = call => Slices(call, ("competition_instances", "competitionInstances"), ("competition_progresses", "competitionProgresses"));
        routes["game/world/get_user_city"] = call => Slices(call, ("user_city", "userCity"));
        routes["game/duration_quests/get_city_quests"] = call => Slices(call, ("duration_quests", "durationQuests"));
        routes["game/duration_quests/get_clan_quests"] = call => Slices(call, ("duration_quests", "durationQuests"));
        routes["game/message/send_feedback"] = call => new JsonObject();
        routes["game/tutorial/set_first_download"] = call =>
        {
            call.state["firstDownloadDone"] = call.Text("finished") ?? "true";
            return new JsonObject();
        };
    }

    static JsonObject Slices(Call call, params (string key, string field)[] slices)
    {
        var answer = new JsonObject();
        foreach (var (key, field) in slices)
        {
            if (call.state[field] != null)
            {
                answer[key] = call.state[field].DeepClone();
            }
        }
        return answer;
    }

    static string NewToken() => Guid.NewGuid().ToString("N");

    /// <summary>
    /// A user's access token follows from its refresh token, so a session outlives a restart of the server (as the
    /// real server keeps its sessions), and a resume keeps the token that the subscription socket was opened with.
    /// </summary>
    static string AccessToken(JsonObject user) =>
        Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes("access:" + user["refreshToken"]))).Substring(0, 32);

    /// <summary>
    /// A known refresh token logs its user in; an unknown or missing one is a new player: the answer has a fresh
    /// refresh token and no access token, and create_user then makes the user with that token.
    /// </summary>
    JsonObject Login(Call call)
    {
        if (call.Text("grant_type") is string grant && grant != "refresh_token")
        {
            return LinkedLogin(call, grant);
        }
        var refreshToken = call.Text("refresh_token");
        var user = users.FirstOrDefault(u => u["refreshToken"]?.ToString() == refreshToken && refreshToken != null);
        if (user == null)
        {
            return new JsonObject { ["refreshToken"] = NewToken(), ["accessToken"] = null };
        }
        return LoginPacket(user.AsObject(), call.Int("version", -1));
    }

    JsonObject CreateUser(Call call)
    {
        // The client sends no refresh token of its own (the new-user dialog passes none): the new user gets one.
        var refreshToken = call.Text("refresh_token");
        var username = call.Text("username") ?? "";
        if (string.IsNullOrEmpty(refreshToken))
        {
            refreshToken = NewToken();
        }
        if (users.Any(u => string.Equals(u["username"]?.ToString(), username, StringComparison.OrdinalIgnoreCase)))
        {
            throw new GameError(400, $"The name {username} is taken", new JsonObject { ["code"] = "ACTIVE_USER_EXISTS" });
        }
        var userId = users.Max(u => u["userId"].GetValue<int>()) + 1;
        var user = new JsonObject { ["userId"] = userId, ["username"] = username, ["avatarType"] = 0, ["avatarId"] = 1, ["power"] = 0, ["refreshToken"] = refreshToken };
        users.Add(user);
        states[userId.ToString()] = NewState(user);
        return LoginPacket(user, call.Int("version", -1));
    }

    /// <summary>
    /// A new player's state, whose city on the world map is the player's own: keyed by the player's id (its
    /// siteObjectId), as large as the player's power, where the realm holds it already or else on a free place.
    /// </summary>
    JsonObject NewState(JsonObject user)
    {
        var state = newGameState.DeepClone().AsObject();
        var sites = WorldOf(state, "sites");
        var site = sites.Single().Value.AsObject();
        sites.Clear();
        var (x, y) = FreePlace();
        site["objectId"] = user["userId"].DeepClone();
        site["ownerUserId"] = user["userId"].DeepClone();
        site["ownerUsername"] = user["username"]?.DeepClone();
        site["name"] = user["username"]?.DeepClone();
        site["size"] = user["power"]?.DeepClone();
        site["x"] = x;
        site["y"] = y;
        var key = Key(PLAYER_SITE, Int(user["userId"]));
        sites[key] = World("sites").FirstOrDefault(s => s.Key == key).Value?.DeepClone() ?? site;
        state["userCity"]["siteObjectId"] = user["userId"].DeepClone();
        return state;
    }

    /// <summary>
    /// The login answer: the tokens, the user, the configs and the game state; the tech tree only when the client's
    /// version differs from the server's.
    /// </summary>
    JsonObject LoginPacket(JsonObject user, int clientVersion)
    {
        var state = states[user["userId"].ToString()];
        SettleCity(state);
        var publicUser = PublicUser(user);
        var packet = new JsonObject
        {
            ["accessToken"] = AccessToken(user),
            ["refreshToken"] = user["refreshToken"].ToString(),
            ["user"] = publicUser,
            ["config"] = config["game"].DeepClone(),
            ["deviceConfig"] = config["device"].DeepClone(),
            ["gameState"] = state.DeepClone(),
            ["startupNotice"] = startupNotice?.DeepClone(),
        };
        packet["gameState"]["userClanChestRewardStats"] = ClanChestStats(state);
        if (techTree["version"].GetValue<int>() != clientVersion)
        {
            packet["tech_tree"] = techTree.DeepClone();
        }
        return packet;
    }

    static JsonObject PublicUser(JsonObject user)
    {
        var copy = user.DeepClone().AsObject();
        copy.Remove("accessToken");
        copy.Remove("refreshToken");
        return copy;
    }
}
