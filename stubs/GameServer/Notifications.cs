// Part of the game server stand-in: what guides and tells the player. Tutorial stages completed, push notification
// registrations, the notices of the news and the last one the player viewed, the start-up notice of the login and
// resume answers, and the metrics and events the client sends, each kept in the player's state and logged.
using System.Text.Json.Nodes;

public partial class Game
{
    JsonObject startupNotice;

    void AddNotificationRoutes()
    {
        routes["game/tutorial/set_tutorial_stage"] = SetTutorialStage;
        routes["game/push_notification/gcm/enable"] = EnablePush;
        routes["game/poll/notices"] = call => new JsonObject { ["notices"] = NoticesAfter(call.state, call.Int("notices_last_id", 0)) };
        routes["game/message/set_notices_last_viewed_id"] = SetNoticesLastViewedId;
        routes["game/metrics/send_client_metrics"] = SendClientMetrics;
        // The client reports its login's event before the login answer has given it a token.
        openRoutes["game/metrics/android/event"] = call =>
        {
            Console.WriteLine($"EVENT {call.Text("key")}");
            return new JsonObject();
        };
    }

    /// <summary>
    /// A stage of the tech tree's tutorials is completed: the player's completed stages (one a track and stage) go
    /// back under the key the tutorial store reads.
    /// </summary>
    JsonObject SetTutorialStage(Call call)
    {
        int track = call.Int("tutorial_track"), stage = call.Int("tutorial_stage");
        if (techTree["tutorials"]?[track.ToString()]?[stage.ToString()] == null)
        {
            throw new GameError(400, $"No tutorial stage {track}/{stage}");
        }
        if (call.state["userTutorialStages"] is not JsonArray stages)
        {
            call.state["userTutorialStages"] = stages = new JsonArray();
        }
        if (!stages.Any(s => s["tutorialTrack"].GetValue<int>() == track && s["tutorialStage"].GetValue<int>() == stage))
        {
            stages.Add(new JsonObject { ["tutorialTrack"] = track, ["tutorialStage"] = stage, ["completionDate"] = Now() });
        }
        Console.WriteLine($"TUTORIAL {call.user["username"]} completed {track}/{stage}");
        return new JsonObject { ["user_tutorial_stages"] = stages.DeepClone() };
    }

    /// <summary>The device's token for push notifications, kept for the player.</summary>
    JsonObject EnablePush(Call call)
    {
        var token = call.Text("token");
        if (string.IsNullOrEmpty(token))
        {
            throw new GameError(400, "Missing token");
        }
        call.state["pushRegistration"] = new JsonObject { ["token"] = token, ["bundleId"] = call.Text("bundle_id") };
        Console.WriteLine($"PUSH gcm enabled {token}");
        return new JsonObject();
    }

    /// <summary>The player's notices newer than the client's last one.</summary>
    static JsonArray NoticesAfter(JsonObject state, int lastId)
    {
        var newer = (state["notices"] as JsonArray ?? new JsonArray()).Where(n => (n?["id"]?.GetValue<int>() ?? 0) > lastId);
        return new JsonArray(newer.Select(n => n.DeepClone()).ToArray());
    }

    /// <summary>The news was read up to this notice; it only moves forward, and the game state carries it.</summary>
    JsonObject SetNoticesLastViewedId(Call call)
    {
        var viewed = Math.Max(call.Int("last_viewed_id"), call.state["noticesLastViewedId"]?.GetValue<int>() ?? 0);
        call.state["noticesLastViewedId"] = viewed;
        Console.WriteLine($"NOTICES viewed up to {viewed}");
        return new JsonObject { ["notices_last_viewed_id"] = viewed };
    }

    /// <summary>A batch of client metrics (a JSON list of name, value and type), each kept and logged.</summary>
    JsonObject SendClientMetrics(Call call)
    {
        var batch = JsonNode.Parse(call.Text("client_metrics_list") ?? "[]") as JsonArray ?? throw new GameError(400, "No metrics list");
        foreach (var metric in batch)
        {
            Append(call.state, "clientMetrics", metric.AsObject());
            Console.WriteLine($"METRIC {metric["metric_name"]} {metric["value"]} {metric["metric_type"]}");
        }
        return new JsonObject { ["received"] = batch.Count };
    }

    /// <summary>
    /// The start-up notice of the next login and resume answers (text, type; BLOCKING is 15), or none when the text
    /// is empty.
    /// </summary>
    public JsonObject SetStartupNotice(string text, int type)
    {
        lock (gate)
        {
            startupNotice = string.IsNullOrEmpty(text) ? null : new JsonObject { ["text"] = text, ["type"] = type };
            return new JsonObject { ["startupNotice"] = startupNotice?.DeepClone() };
        }
    }
}
