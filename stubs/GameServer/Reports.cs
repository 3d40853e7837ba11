// Part of the game server stand-in: the player's reports. Battles, scouts and gatherings are kept in the player's state
// under "reports" (apart from the login's game state), and each notice of the reports list names one by its instance
// id: the list fetches it, opening it marks it viewed, deleting the notice drops both. A battle or scout report shared
// to the clan becomes a clan chat message holding a link, which a clan member opens by the sharer's id.
using System.Text.Json.Nodes;

public partial class Game
{
    void AddReportRoutes()
    {
        routes["game/combat/get_combat"] = call => Report(call, "combats", "combats", false);
        routes["game/combat/get_scout"] = call => Report(call, "scoutResults", "scout_results", false);
        routes["game/combat/get_gathering"] = call => Report(call, "resourceGatherings", "resource_gatherings", false);
        routes["game/combat/view_combat_result"] = call => Report(call, "combats", "combats", true);
        routes["game/combat/view_scout_result"] = call => Report(call, "scoutResults", "scout_results", true);
        routes["game/combat/view_gathering_result"] = call => Report(call, "resourceGatherings", "resource_gatherings", true);
        routes["game/combat/remove_result_notice"] = RemoveResultNotice;
        routes["game/combat/get_shared_combat"] = call => FindReport(states.GetValueOrDefault(call.Text("participant_id") ?? ""), "combats", call.Int("instance_id")).DeepClone().AsObject();
        routes["game/combat/get_shared_scout_result"] = call => FindReport(states.GetValueOrDefault(call.Text("scouter_id") ?? ""), "scoutResults", call.Int("instance_id")).DeepClone().AsObject();
        routes["game/message/send_group_combat_result"] = call => ShareReport(call, "combats", "combat_instance_id", "CombatShallow", "combatInstanceId", "x", "y");
        routes["game/message/send_group_scout_result"] = call => ShareReport(call, "scoutResults", "scout_instance_id", "ScoutResultShallow",
            "scoutInstanceId", "targetType", "targetId", "targetName", "targetGroupId", "targetGroupName", "x", "y");
    }

    static JsonObject FindReport(JsonObject state, string slice, int id) =>
        state?["reports"]?[slice]?[id.ToString()] as JsonObject ?? throw new GameError(404, $"No report {id}");

    /// <summary>The report asked for, under the key the client's combat store reads; viewing it marks it viewed first.</summary>
    static JsonObject Report(Call call, string slice, string key, bool view)
    {
        var id = call.Int("instance_id");
        var report = FindReport(call.state, slice, id);
        if (view)
        {
            report["viewed"] = true;
        }
        return new JsonObject { [key] = new JsonObject { [id.ToString()] = report.DeepClone() } };
    }

    /// <summary>
    /// Drops the notice with the deletion handle, and the reports the request names with it; each dropped report is
    /// answered as null, which the client's combat store takes as deleted.
    /// </summary>
    static JsonObject RemoveResultNotice(Call call)
    {
        var handle = call.Text("deletion_handle");
        var notices = call.state["notices"] as JsonArray;
        var notice = notices?.FirstOrDefault(n => n?["data"]?["deletion_handle"]?.ToString() == handle) ?? throw new GameError(404, $"No notice {handle}");
        notices.Remove(notice);
        var answer = new JsonObject();
        foreach (var (idKey, slice, key) in new[] { ("combat_instance_id", "combats", "combats"), ("scout_instance_id", "scoutResults", "scout_results"), ("gathering_instance_id", "resourceGatherings", "resource_gatherings") })
        {
            var id = call.Text(idKey);
            if (id != null && (call.state["reports"]?[slice] as JsonObject)?.Remove(id) == true)
            {
                answer[key] = new JsonObject { [id] = null };
            }
        }
        return answer;
    }

    /// <summary>
    /// A clan chat message that links to the report: "view://TYPE#JSON", the report's fields that the client's shallow
    /// type reads, sent to the clan as any clan message is.
    /// </summary>
    JsonObject ShareReport(Call call, string slice, string idKey, string type, params string[] fields)
    {
        var report = FindReport(call.state, slice, call.Int(idKey));
        var link = new JsonObject();
        foreach (var field in fields)
        {
            link[field] = report[field]?.DeepClone();
        }
        call.query["message"] = $"view://{type}#{link.ToJsonString()}";
        return SendGroupChat(call);
    }
}
