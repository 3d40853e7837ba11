// Part of the game server stand-in: research. A research requirement of the tech tree (type 2) goes up one level at a
// time: the level's costs are taken and its research time set, one research runs at a time ("research" in the
// state), and when its time is up the requirement has its new level in "userRequirements". Jewels or tokens finish it
// early.
using System.Text.Json.Nodes;

public partial class Game
{
    // The client's RequirementType.RESEARCH.
    const int RESEARCH_REQUIREMENT = 2;

    void AddResearchRoutes()
    {
        routes["game/purchase/buy_research"] = BuyResearch;
        routes["game/points/buy_research_speedup"] = call => SpeedupResearch(call, false);
        routes["game/item/speedup_research"] = call => SpeedupResearch(call, true);
        routes["game/poll/research"] = ResearchAnswer;
    }

    /// <summary>The running research, whose time is up, gives its requirement the level researched.</summary>
    static void SettleResearch(JsonObject state)
    {
        if (state["research"] is JsonObject research && Long(research["completionDate"]) <= Now())
        {
            var id = research["researchId"].ToString();
            Child(state, "userRequirements")[id] = new JsonObject { ["requirementId"] = Int(research["researchId"]), ["level"] = Int(research["level"]) };
            state.Remove("research");
        }
    }

    /// <summary>The research asked for (research_id) starts on its next level (level).</summary>
    JsonObject BuyResearch(Call call)
    {
        int id = call.Int("research_id"), level = call.Int("level");
        SettleCity(call.state);
        if (call.state["research"] != null)
        {
            throw new GameError(400, "A research is already running");
        }
        var requirement = TechTreeNode("requirements", id.ToString());
        var current = Int(Child(call.state, "userRequirements")[id.ToString()]?["level"]);
        var stats = requirement?["levels"]?[level.ToString()];
        if (stats == null || Int(requirement["type"]) != RESEARCH_REQUIREMENT || level != current + 1)
        {
            throw new GameError(400, $"Research {id} can't go to level {level}");
        }
        TakeResources(call.state, Costs(stats, "costRes"));
        var now = Now();
        call.state["research"] = new JsonObject
        {
            ["researchId"] = id,
            ["level"] = level,
            ["startDate"] = now,
            ["completionDate"] = now + Long(stats["researchTime"]),
        };
        return ResearchAnswer(call);
    }

    /// <summary>The running research (the request's research_id and level) finished early.</summary>
    JsonObject SpeedupResearch(Call call, bool tokens)
    {
        int id = call.Int("research_id"), level = call.Int("level");
        if (call.state["research"] is not JsonObject research || Int(research["researchId"]) != id || Int(research["level"]) != level)
        {
            throw new GameError(400, $"Research {id} level {level} is not running");
        }
        SpeedUp(call, research, tokens);
        return ResearchAnswer(call);
    }

    /// <summary>The research running (null when none), the requirements' levels, and what paid for them.</summary>
    JsonObject ResearchAnswer(Call call)
    {
        SettleCity(call.state);
        return new JsonObject
        {
            ["research"] = call.state["research"]?.DeepClone(),
            ["user_requirements"] = Child(call.state, "userRequirements").DeepClone(),
            ["resources"] = call.state["resources"].DeepClone(),
            ["bank_accounts"] = Child(call.state, "bankAccounts").DeepClone(),
            ["user_items"] = Child(call.state, "userItems").DeepClone(),
        };
    }
}
