// Part of the game server stand-in: accounts of the sign-in services (Facebook, Google Play Games, JALMELIO ID) and the
// game users linked to them, from users.json's "accounts" (service, display name, the credential its sign-in gives:
// a token, or a name and password, and the linked user ids). Linking, logging in with a linked account, and the
// admin reset of a player's state.
using System.Text.Json.Nodes;

public partial class Game
{
    static readonly Dictionary<string, string> ServiceChannels = new Dictionary<string, string> { ["facebook"] = "FACEBOOK", ["gpgs"] = "GPGS", ["jalmelio"] = "JALMELIO" };

    JsonArray accounts;

    void AddAccountRoutes(JsonArray accountList)
    {
        accounts = accountList ?? new JsonArray();
        routes["game/link/get_link_display_info"] = call =>
        {
            var info = new JsonObject();
            foreach (var account in accounts.Where(a => LinkedUserIds(a).Contains(call.user["userId"].GetValue<int>())))
            {
                info[ServiceChannels[account["service"].ToString()]] = account["name"]?.DeepClone();
            }
            return new JsonObject { ["userLinkInfo"] = info };
        };
        foreach (var service in ServiceChannels.Keys)
        {
            routes[$"game/link/{service}_get_selections"] = call => Selections(call, Account(service, call.Text("access_token") ?? call.Text("token"), call.Text("username"), call.Text("password")));
            routes[$"game/link/{service}_link_users"] = call => LinkUsers(call, Account(service, call.Text("access_token") ?? call.Text("token"), call.Text("username"), call.Text("password")));
        }
        routes["game/link/jalmelio_create_account"] = CreateAccount;
        routes["game/admin/reset_user"] = call =>
        {
            states[call.user["userId"].ToString()] = NewState(call.user);
            return new JsonObject();
        };
    }

    static List<int> LinkedUserIds(JsonNode account) => (account["userIds"] as JsonArray ?? new JsonArray()).Select(id => id.GetValue<int>()).ToList();

    int GameId(Call call) => call.state["world"]?["gameId"]?.GetValue<int>() ?? 0;

    /// <summary>The account the credential names: a token for Facebook and Google Play, a name and password for JALMELIO ID.</summary>
    JsonObject Account(string service, string token, string username, string password)
    {
        var account = accounts.FirstOrDefault(a => a["service"]?.ToString() == service && (service == "jalmelio"
            ? string.Equals(a["name"]?.ToString(), username, StringComparison.OrdinalIgnoreCase) && a["password"]?.ToString() == password
            : token != null && a["token"]?.ToString() == token));
        return account?.AsObject() ?? throw new GameError(400, service == "jalmelio" ? "Invalid email or password" : "The account could not be verified");
    }

    static JsonObject GameUser(JsonObject user) => new JsonObject { ["userId"] = user["userId"].DeepClone(), ["username"] = user["username"]?.DeepClone(), ["avatarType"] = user["avatarType"]?.DeepClone(), ["avatarId"] = user["avatarId"]?.DeepClone() };

    /// <summary>The users the player may pick for this game: the player's own and those the account is linked to already.</summary>
    JsonObject Selections(Call call, JsonObject account)
    {
        var choices = new List<JsonObject> { call.user };
        choices.AddRange(LinkedUserIds(account).Where(id => id != call.user["userId"].GetValue<int>()).Select(UserById));
        return new JsonObject { ["linkSelections"] = new JsonObject { [GameId(call).ToString()] = new JsonArray(choices.Select(u => (JsonNode)GameUser(u)).ToArray()) } };
    }

    /// <summary>Links the account to the user picked for each game, one of the users the selections offered.</summary>
    JsonObject LinkUsers(Call call, JsonObject account)
    {
        var picks = JsonNode.Parse(call.Text("user_id_selection_map") ?? "{}").AsObject();
        var allowed = LinkedUserIds(account).Append(call.user["userId"].GetValue<int>()).ToList();
        foreach (var pick in picks)
        {
            if (pick.Key != GameId(call).ToString() || !allowed.Contains(pick.Value.GetValue<int>()))
            {
                throw new GameError(400, "That user cannot be linked to this account");
            }
            account["userIds"] = new JsonArray(pick.Value.GetValue<int>());
        }
        return new JsonObject();
    }

    JsonObject CreateAccount(Call call)
    {
        var username = call.Text("username") ?? "";
        if (accounts.Any(a => a["service"]?.ToString() == "jalmelio" && string.Equals(a["name"]?.ToString(), username, StringComparison.OrdinalIgnoreCase)))
        {
            throw new GameError(400, "That email address is already in use");
        }
        accounts.Add(new JsonObject { ["service"] = "jalmelio", ["name"] = username, ["password"] = call.Text("password"), ["userIds"] = new JsonArray(call.user["userId"].DeepClone()) });
        return new JsonObject();
    }

    /// <summary>
    /// A login with a sign-in service's credential logs in the user linked to that account; an account without one
    /// answers no access token, as a login without a user does.
    /// </summary>
    JsonObject LinkedLogin(Call call, string grant)
    {
        var service = grant == "password" ? "jalmelio" : grant.Contains("facebook") ? "facebook" : grant.Contains("googleplaygameservice") ? "gpgs" : throw new GameError(400, $"Unknown grant {grant}");
        var account = Account(service, call.Text("facebook_access_token") ?? call.Text("auth_code"), call.Text("username"), call.Text("password"));
        var userId = LinkedUserIds(account).Cast<int?>().FirstOrDefault();
        return userId == null ? new JsonObject { ["accessToken"] = null } : LoginPacket(UserById(userId.Value), call.Int("version", -1));
    }
}
