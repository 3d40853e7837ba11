// Part of the game server stand-in: players' profiles: the chosen avatar (a free or owned avatar item of the tech
// tree), and the accounts linked to the players.
using System.Text.Json.Nodes;

public partial class Game
{
    const int AvatarItemType = 8;

    void AddProfileRoutes(JsonObject usersFile)
    {
        AddAccountRoutes(usersFile["accounts"] as JsonArray);
        routes["game/user/select_avatar"] = SelectAvatar;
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
