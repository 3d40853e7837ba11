// Part of the game server stand-in: clans and clan chests. The clans are users.json's "groups"; a player's link to
// a clan is "groupInfo" in its state (the clan's id and the player's rank: 1 owner, 2 officer, 3 member, 4 asked to
// join). What a rank may do is the tech tree's "rolesAndPermissions"; an action the caller's rank lacks is refused.
// A request to join a clan that doesn't take everyone is a notice to the clan's players who may accept it. Clan
// chests are "userClanChests" in the player's state; collecting one adds its resource rewards. The clan chest stats
// (level, experience, keys) are the clan's ("clanChestRewardStats" of users.json's clan), shared by its members.
using System.Text.Json.Nodes;

public partial class Game
{
    const int Owner = 1, Officer = 2, Member = 3, Pending = 4;
    const int ChangeRole = 0, KickMember = 1, AcceptJoin = 2, ChangeOwner = 5;
    JsonArray groups;

    void AddClanRoutes(string dataDir)
    {
        groups = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "users.json")))["groups"].AsArray();
        foreach (var state in states.Values.Where(s => s["groupInfo"] != null))
        {
            SetGroupInfo(state, GroupById(state["groupInfo"]["groupId"].GetValue<int>()), state["groupInfo"]["role"].GetValue<int>());
        }
        routes["game/group/get_group"] = call => Group(GroupById(call.Int("group_id")));
        routes["game/group/get_members"] = call => new JsonObject { ["groupMembers"] = new JsonArray(Members(call.Int("group_id"), false).Select(id => (JsonNode)GroupMember(id)).ToArray()) };
        routes["game/group/search_groups"] = call => GroupList(groups.Where(g => (g["name"] + " " + g["tag"]).Contains(call.Text("name") ?? "", StringComparison.OrdinalIgnoreCase)));
        routes["game/group/get_recommended_groups"] = call => GroupList(groups.Where(g => g["allowJoin"].GetValue<bool>() && MemberCount(g) < g["memberLimit"].GetValue<int>()));
        routes["game/group/request_join"] = RequestJoin;
        routes["game/group/get_join_requests"] = call => new JsonObject { ["users"] = new JsonArray(Members(Allowed(call, AcceptJoin), true).Select(id => (JsonNode)PublicUser(UserById(id))).ToArray()) };
        routes["game/group/accept_join"] = call => GroupMember(SetRole(call, AcceptJoin, Member, true));
        routes["game/group/reject_join"] = call => Leave(states[MemberOf(call, Allowed(call, AcceptJoin), true)]);
        routes["game/group/set_member_role"] = call => GroupMember(SetRole(call, ChangeRole, call.Int("role") == Officer ? Officer : Member, false));
        routes["game/group/drop_member"] = call => Leave(states[MemberOf(call, Allowed(call, KickMember), false)]);
        routes["game/group/change_group_owner"] = ChangeGroupOwner;
        routes["game/clan_reward/get_user_clan_chest_reward_stats"] = call => ClanChestStats(call.state) ?? new JsonObject();
        routes["game/clan_reward/collect_user_clan_chest"] = CollectClanChest;
    }

    JsonObject GroupById(int id) => groups.FirstOrDefault(g => g["id"].GetValue<int>() == id)?.AsObject() ?? throw new GameError(404, $"No clan {id}");

    static int Rank(JsonObject state) => state["groupInfo"]?["role"]?.GetValue<int>() ?? 0;

    static int GroupOf(JsonObject state) => state["groupInfo"]?["groupId"]?.GetValue<int>() ?? 0;

    IEnumerable<string> Members(int group, bool pending) => states.Keys.Where(id => GroupOf(states[id]) == group && (Rank(states[id]) == Pending) == pending);

    int MemberCount(JsonNode group) => Members(group["id"].GetValue<int>(), false).Count();

    JsonObject Group(JsonObject group)
    {
        var copy = group.DeepClone().AsObject();
        copy["memberCount"] = MemberCount(group);
        return copy;
    }

    JsonObject GroupList(IEnumerable<JsonNode> found) => new JsonObject { ["groups"] = new JsonArray(found.Select(g => (JsonNode)Group(g.AsObject())).ToArray()) };

    static void SetGroupInfo(JsonObject state, JsonObject group, int role)
    {
        state["groupInfo"] = new JsonObject { ["groupId"] = group["id"].DeepClone(), ["role"] = role, ["groupName"] = group["name"].DeepClone(), ["groupTag"] = group["tag"].DeepClone() };
    }

    JsonObject GroupMember(string id)
    {
        var user = UserById(id);
        var member = new JsonObject { ["userId"] = user["userId"].DeepClone(), ["username"] = user["username"].DeepClone(), ["power"] = user["power"]?.DeepClone(), ["avatarType"] = user["avatarType"]?.DeepClone(), ["avatarId"] = user["avatarId"]?.DeepClone() };
        var info = states[id]["groupInfo"];
        member["groupId"] = info["groupId"].DeepClone();
        member["groupName"] = info["groupName"]?.DeepClone();
        member["role"] = info["role"].DeepClone();
        return member;
    }

    /// <summary>The clan of the request, when the caller's rank there may do this; refused otherwise.</summary>
    int Allowed(Call call, int permission)
    {
        var group = call.Int("group_id");
        var rank = GroupOf(call.state) == group ? Rank(call.state) : 0;
        var granted = rank is >= Owner and < Pending && techTree["rolesAndPermissions"]?[new[] { "", "OWNER", "OFFICER", "MEMBER" }[rank]] is JsonArray list && list.Any(p => p.GetValue<int>() == permission);
        return granted ? group : throw new GameError(403, "Your rank in this clan may not do this");
    }

    /// <summary>The request's member_id (or another key): a member of the clan (not its owner), or a player who asked to join it.</summary>
    string MemberOf(Call call, int group, bool pending, string key = "member_id")
    {
        var id = call.Int(key).ToString();
        var state = states.GetValueOrDefault(id);
        if (state == null || GroupOf(state) != group || (Rank(state) == Pending) != pending || Rank(state) == Owner)
        {
            throw new GameError(400, pending ? "No such join request" : "Not a member of this clan, or its owner");
        }
        return id;
    }

    string SetRole(Call call, int permission, int role, bool pending)
    {
        var id = MemberOf(call, Allowed(call, permission), pending);
        states[id]["groupInfo"]["role"] = role;
        return id;
    }

    /// <summary>The chest stats of the player's clan: the clan's own, which every member gets; none outside a clan.</summary>
    JsonObject ClanChestStats(JsonObject state)
    {
        if (Rank(state) is < Owner or >= Pending)
        {
            return null;
        }
        var stats = GroupById(GroupOf(state))["clanChestRewardStats"].DeepClone().AsObject();
        stats["groupId"] = GroupOf(state);
        return stats;
    }

    static JsonObject Leave(JsonObject state)
    {
        state.Remove("groupInfo");
        return new JsonObject();
    }

    JsonObject ChangeGroupOwner(Call call)
    {
        var group = GroupById(Allowed(call, ChangeOwner));
        var id = MemberOf(call, group["id"].GetValue<int>(), false, "new_owner_id");
        states[id]["groupInfo"]["role"] = Owner;
        call.state["groupInfo"]["role"] = Officer;
        group["ownerId"] = int.Parse(id);
        return Group(group);
    }

    /// <summary>
    /// An open clan that takes everyone makes the player a member at once; another records the request and tells
    /// the clan's players who may accept it.
    /// </summary>
    JsonObject RequestJoin(Call call)
    {
        var group = GroupById(call.Int("group_id"));
        if (Rank(call.state) is >= Owner and < Pending || !group["allowJoin"].GetValue<bool>())
        {
            throw new GameError(400, "You can't join this clan");
        }
        var open = group["autoAcceptJoin"].GetValue<bool>();
        SetGroupInfo(call.state, group, open ? Member : Pending);
        if (!open)
        {
            foreach (var id in Members(group["id"].GetValue<int>(), false).Where(id => Rank(states[id]) <= Officer))
            {
                AddNotice(id, $"{call.user["username"]} wants to join your clan!", 14);
            }
        }
        return new JsonObject { ["groupInfo"] = call.state["groupInfo"].DeepClone() };
    }

    JsonObject CollectClanChest(Call call)
    {
        var chest = (call.state["userClanChests"] as JsonArray ?? new JsonArray()).FirstOrDefault(c => c["instanceId"].GetValue<int>() == call.Int("instance_id"));
        if (chest == null || chest["collected"]?.GetValue<bool>() == true)
        {
            throw new GameError(400, "No such chest to collect");
        }
        chest["collected"] = true;
        SettleCity(call.state);
        foreach (var reward in chest["rewards"] as JsonArray ?? new JsonArray())
        {
            if (reward["rewardType"].GetValue<int>() == 2)
            {
                var held = Record(Record(call.state, "resources"), reward["rewardId"].ToString());
                held["amount"] = Num(held["amount"]) + Num(reward["amount"]);
            }
        }
        return new JsonObject { ["collectedRewards"] = chest["rewards"]?.DeepClone(), ["resources"] = call.state["resources"].DeepClone(), ["user_clan_chests"] = new JsonArray(chest.DeepClone()) };
    }
}
