// Part of the game server stand-in: quests (story, city goals, timer and realm quests), duration quests, competitions
// and leaderboards. The data files give their times as seconds from the server's start (a value below 10^9); they
// are made timestamps when the server loads. Starting a quest sets its timers from its duration, collecting gives its
// rewards once it is finished and refuses it before, and the leaderboards rank the data files' players.
using System.Text.Json.Nodes;

public partial class Game
{
    static readonly string[] QuestKinds = { "city", "city_timer", "clan_timer", "realm", "story" };
    static readonly string[] QuestLists = { "cityQuests", "cityTimerQuests", "clanTimerQuests", "realmQuests", "storyQuests" };

    void AddQuestRoutes()
    {
        foreach (var state in states.Values)
        {
            foreach (var field in new[] { "quests", "durationQuests", "competitionInstances", "competitionProgresses" })
            {
                ToTimestamps(state[field]);
            }
        }
        routes["game/quests/get_quests"] = call => Slices(call, ("quests", "quests"));
        for (int i = 0; i < QuestKinds.Length; i++)
        {
            var list = QuestLists[i];
            routes[$"game/quests/get_{QuestKinds[i]}_quests"] = call => new JsonObject { ["quests"] = new JsonObject { [list] = Quests(call, list).DeepClone() } };
            routes[$"game/quests/start_{QuestKinds[i]}_quest"] = call => StartQuest(call, list);
            routes[$"game/quests/cancel_{QuestKinds[i]}_quest"] = call => CancelQuest(call, list);
            routes[$"game/quests/collect_{QuestKinds[i]}_quest_rewards"] = call => CollectQuest(call, list);
        }
        routes["game/duration_quests/get_quests"] = call => Slices(call, ("duration_quests", "durationQuests"));
        foreach (var kind in new[] { "city", "clan" })
        {
            routes[$"game/duration_quests/start_{kind}_quest"] = call => StartDurationQuest(call, kind + "Quests");
            routes[$"game/duration_quests/collect_{kind}_quest"] = call => CollectDurationQuest(call, kind + "Quests");
        }
        routes["game/competition/collect_rewards"] = CollectCompetitionRewards;
        routes["game/leaderboard/get_user_power_leaderboard"] = call => UserLeaderboard(call, "power", "userPowerLeaderboard");
        routes["game/leaderboard/get_user_troopkill_leaderboard"] = call => UserLeaderboard(call, "troopKills", "userTroopkillLeaderboard");
        routes["game/leaderboard/get_group_power_leaderboard"] = GroupLeaderboard;
    }

    /// <summary>Every date or time of the slice that is below 10^9 is taken as seconds from now.</summary>
    static void ToTimestamps(JsonNode node)
    {
        if (node is JsonArray array)
        {
            foreach (var item in array)
            {
                ToTimestamps(item);
            }
        }
        else if (node is JsonObject obj)
        {
            foreach (var (key, value) in obj.ToList())
            {
                if (value is JsonValue && (key.EndsWith("Date") || key.EndsWith("Time") || key == "nextRefresh" || key == "lastUpdated") && value.GetValue<long>() < 1_000_000_000)
                {
                    obj[key] = Now() + value.GetValue<long>();
                }
                else
                {
                    ToTimestamps(value);
                }
            }
        }
    }

    static JsonArray Quests(Call call, string list) => call.state["quests"]?[list] as JsonArray ?? new JsonArray();

    static JsonObject Quest(Call call, string list)
    {
        var id = call.Int("quest_instance_id");
        return Quests(call, list).FirstOrDefault(q => q["questInstanceId"]?.GetValue<int>() == id)?.AsObject()
            ?? throw new GameError(404, $"No quest {id}");
    }

    /// <summary>The quests after a change: the whole quest slice, stamped with the time of the change.</summary>
    JsonObject QuestAnswer(Call call)
    {
        call.state["quests"]["lastUpdated"] = Now();
        return Slices(call, ("quests", "quests"));
    }

    JsonObject StartQuest(Call call, string list)
    {
        var quest = Quest(call, list);
        if (quest["startDate"] != null)
        {
            throw new GameError(400, $"{quest["title"]} is already started");
        }
        quest["startDate"] = Now();
        if (quest["duration"] != null)
        {
            quest["completionDate"] = Now() + quest["duration"].GetValue<int>();
        }
        return QuestAnswer(call);
    }

    JsonObject CancelQuest(Call call, string list)
    {
        var quest = Quest(call, list);
        if (quest["startDate"] == null)
        {
            throw new GameError(400, $"{quest["title"]} is not started");
        }
        quest.Remove("startDate");
        quest.Remove("completionDate");
        return QuestAnswer(call);
    }

    /// <summary>
    /// A level that is done and not collected gives the quest's rewards; the quest then shows its next level, or
    /// leaves the list after its last one.
    /// </summary>
    JsonObject CollectQuest(Call call, string list)
    {
        var quest = Quest(call, list);
        var uncollected = quest["uncollectedLevel"]?.GetValue<int>() ?? 0;
        var timeUp = quest["completionDate"] != null && quest["completionDate"].GetValue<long>() <= Now();
        if (uncollected == 0 && !timeUp)
        {
            throw new GameError(400, $"{quest["title"]} is not finished");
        }
        var answer = GiveRewards(call, quest["rewards"] as JsonArray);
        var completed = Math.Max(quest["completedLevel"]?.GetValue<int>() ?? 0, uncollected);
        quest.Remove("uncollectedLevel");
        if (timeUp || completed >= quest["maxLevel"].GetValue<int>())
        {
            Quests(call, list).Remove(quest);
        }
        else
        {
            quest["visibleLevel"] = completed + 1;
            quest["visibleScore"] = 0;
        }
        foreach (var (key, value) in QuestAnswer(call))
        {
            answer[key] = value?.DeepClone();
        }
        return answer;
    }

    /// <summary>
    /// Adds the rewards to the player's resources (RESOURCE), jewels (JEWEL) and items (ITEM) and answers what was
    /// collected with the changed slices. The resources are brought up to date first.
    /// </summary>
    JsonObject GiveRewards(Call call, JsonArray rewards)
    {
        rewards ??= new JsonArray();
        SettleCity(call.state);
        foreach (var reward in rewards)
        {
            var id = reward["rewardId"].ToString();
            var amount = reward["amount"].GetValue<int>();
            switch (reward["rewardType"].GetValue<int>())
            {
                case 1:
                    call.state["bankAccounts"][id] = Long(call.state["bankAccounts"][id]) + amount;
                    break;
                case 2:
                    var resource = call.state["resources"][id];
                    resource["amount"] = Num(resource["amount"]) + amount;
                    break;
                case 3:
                    AddItems(call.state, id, amount);
                    break;
            }
        }
        var answer = Slices(call, ("resources", "resources"), ("bank_accounts", "bankAccounts"), ("user_items", "userItems"));
        answer["collectedRewards"] = rewards.DeepClone();
        return answer;
    }

    static JsonObject DurationQuest(Call call, string list)
    {
        var id = call.Int("quest_instance_id");
        return (call.state["durationQuests"]?[list] as JsonArray ?? new JsonArray()).FirstOrDefault(q => q["id"]?.GetValue<int>() == id)?.AsObject()
            ?? throw new GameError(404, $"No duration quest {id}");
    }

    JsonObject DurationAnswer(Call call, JsonObject answer = null)
    {
        answer ??= new JsonObject();
        call.state["durationQuests"]["lastUpdated"] = Now();
        answer["duration_quests"] = call.state["durationQuests"].DeepClone();
        return answer;
    }

    JsonObject StartDurationQuest(Call call, string list)
    {
        var quest = DurationQuest(call, list);
        if (quest["startDate"] != null)
        {
            throw new GameError(400, $"{quest["quest"]?["title"]} is already started");
        }
        quest["startDate"] = Now();
        quest["completionDate"] = Now() + quest["duration"].GetValue<int>();
        return DurationAnswer(call);
    }

    JsonObject CollectDurationQuest(Call call, string list)
    {
        var quest = DurationQuest(call, list);
        if (quest["completionDate"] == null || quest["completionDate"].GetValue<long>() > Now())
        {
            throw new GameError(400, $"{quest["quest"]?["title"]} is not finished");
        }
        var answer = GiveRewards(call, quest["quest"]?["rewards"] as JsonArray);
        (call.state["durationQuests"][list] as JsonArray).Remove(quest);
        return DurationAnswer(call, answer);
    }

    /// <summary>A level of the competition that the player reached and has not collected gives its tier's rewards.</summary>
    JsonObject CollectCompetitionRewards(Call call)
    {
        var id = call.Int("competition_instance_id").ToString();
        var progress = call.state["competitionProgresses"]?[id] as JsonObject ?? throw new GameError(404, $"No competition {id}");
        if (progress["participantId"]?.GetValue<int>() != call.Int("participant_id"))
        {
            throw new GameError(400, "Not a participant");
        }
        var uncollected = progress["uncollectedLevels"].AsArray();
        var level = call.Int("level", uncollected.Count > 0 ? uncollected[0].GetValue<int>() : 0);
        var pending = uncollected.FirstOrDefault(l => l.GetValue<int>() == level) ?? throw new GameError(400, $"Level {level} is not reached");
        var tier = (call.state["competitionInstances"][id]["competition"]["rewards"][progress["classId"].ToString()] as JsonArray)
            .First(r => r["level"].GetValue<int>() == level);
        uncollected.Remove(pending);
        progress["levelsCollected"].AsArray().Add(level);
        progress["lastUpdatedDate"] = Now();
        var answer = GiveRewards(call, tier["rewards"] as JsonArray);
        answer["competition_progresses"] = new JsonObject { [id] = progress.DeepClone() };
        return answer;
    }

    /// <summary>The players ranked by a score of theirs: the leaders, and the asking player's own entry.</summary>
    JsonObject UserLeaderboard(Call call, string score, string board)
    {
        var ranked = users.OrderByDescending(u => u[score]?.GetValue<long>() ?? 0).Select((u, i) => new JsonObject
        {
            ["userId"] = u["userId"].DeepClone(),
            ["username"] = u["username"]?.DeepClone(),
            ["score"] = u[score]?.GetValue<long>() ?? 0,
            ["groupId"] = states[u["userId"].ToString()]["groupInfo"]?["groupId"]?.DeepClone(),
            ["groupTag"] = states[u["userId"].ToString()]["groupInfo"]?["groupTag"]?.DeepClone(),
            ["rank"] = i + 1,
            ["avatarId"] = u["avatarId"]?.DeepClone(),
            ["avatarType"] = u["avatarType"]?.DeepClone(),
        }).ToList();
        return new JsonObject
        {
            [board + "Leaders"] = new JsonArray(ranked.Take(10).Select(e => (JsonNode)e.DeepClone()).ToArray()),
            [board + "UserInfo"] = ranked.First(e => e["userId"].ToString() == call.user["userId"].ToString()).DeepClone(),
        };
    }

    /// <summary>The clans ranked by the summed power of their members.</summary>
    JsonObject GroupLeaderboard(Call call)
    {
        var ranked = groups.Select(g => (group: g, power: Members(g["id"].GetValue<int>(), false).Sum(id => UserById(id)["power"]?.GetValue<long>() ?? 0)))
            .OrderByDescending(g => g.power)
            .Select((g, i) => new JsonObject
            {
                ["groupId"] = g.group["id"].DeepClone(),
                ["groupName"] = g.group["name"].DeepClone(),
                ["groupTag"] = g.group["tag"].DeepClone(),
                ["score"] = g.power,
                ["rank"] = i + 1,
            }).ToList();
        var own = call.state["groupInfo"]?["groupId"]?.ToString();
        return new JsonObject
        {
            ["groupPowerLeaderboardLeaders"] = new JsonArray(ranked.Take(10).Select(e => (JsonNode)e.DeepClone()).ToArray()),
            ["groupPowerLeaderboardUserInfo"] = ranked.FirstOrDefault(e => e["groupId"].ToString() == own)?.DeepClone(),
        };
    }
}
