using Xunit;

/// <summary>Jobs 27 to 30: quests, duration quests, competitions and leaderboards, from the city's screen.</summary>
public class QuestTests
{
    const string Aldric = "aldric-refresh-token";

    /// <summary>
    /// Returns the output from the last echo of the command to the end, so the latest of repeated
    /// commands wins. LastIndexOf gives -1 when the command was never echoed, and Substring then
    /// throws.
    /// </summary>
    static string After(string output, string command) => output.Substring(output.LastIndexOf("> " + command));

    [Fact]
    public void StoryQuestsAndCityGoalsAreCollectedAndAnUnfinishedGoalIsTurnedAway()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"The Lost Crown Part 1 has completed!\" 60",
            "press StoryQuestHud/speechBubbleController/collectButton",
            "until \"jewelAmountTextPool/container/poolableObject(Clone): \"25\"\" 15",
            "press CityGoalHud/content",
            "wait 1",
            "press taskInfoCityBriefPrefab(Clone)/collectButton",
            "wait 1",
            "press dialogBackButton",
            "press CityGoalHud/collectButton",
            "wait 1",
            "list",
            "show BankStore.Instance.bankAccountAmounts",
            "wait 1",
            "show QuestStore.Instance.cityTimerQuests",
            "show TimerTrackingController.Instance.timers",
            "quit");
        // The story quest's 25 jewels burst into the HUD and reach the bank.
        Assert.Contains("seen: jewelAmountTextPool/container/poolableObject(Clone): \"25\"", output);
        Assert.Contains("bankAccountAmounts = {\"2\":175}", output);
        var log = session.ServerLog;
        Assert.Contains("POST game/quests/collect_story_quest_rewards/ 200", log);
        Assert.Contains("POST game/quests/collect_city_quest_rewards/ 200", log);
        // Once its level is collected, the goal's next step is unfinished: the HUD offers the goal, not its collection.
        Assert.Contains("nothing active named CityGoalHud/collectButton", output);
        // After(output, "list") is the one list taken after the goal's collect press.
        Assert.Contains("Screen/CityGoalHud/goalButton [button]", After(output, "list"));
        Assert.DoesNotContain("CityGoalHud/collectButton [button]", After(output, "list"));
        // The press that found no active button sent nothing, so the server refused no collection.
        Assert.DoesNotContain("POST game/quests/collect_city_quest_rewards/ 400", log);
        // The city timer quest started before the session: its tracker ran out and the quest is done, its rewards waiting.
        Assert.Contains("\"started\":true,\"expired\":false,\"completed\":true,\"rewardsPending\":true", output);
        // The state is written as the enum's number, taken from TimerState, so the expected text
        // follows the enum's value.
        Assert.Contains("\"QUESTING_CITY_TIMER_QUEST_ACTIVE\":{\"301\":{\"ID\":301,\"State\":" + (int)TimerState.STATE_FINISHED, output);
    }

    [Fact]
    public void DurationQuestsStartRunTheirTimeAndAreCollected()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "press timerQuestButton",
            "until \"Escort the Merchant\" 15",
            "press startButton",
            "until \"timerQuestViewPrefab(Clone)/collectButton\" 15",
            "press collectButton",
            "wait 1",
            "list",
            "press clanTimerQuestToggle",
            "until \"Hold the Walls\" 15",
            "list",
            // The clan tab's start button starts its clan quest.
            "press startButton",
            "until \"clanQuestMount/timerQuestViewPrefab(Clone)/collectButton\" 15",
            "quit");
        // Starts at the collect press and is cut below at the clan toggle press. Only the city tab
        // after collecting is checked there: the finished quest is gone and the next one is shown.
        var collected = After(output, "press collectButton");
        Assert.DoesNotContain("Escort the Merchant", collected.Substring(0, collected.IndexOf("> press clanTimerQuestToggle")));
        Assert.Contains("cityQuestMount/timerQuestViewPrefab(Clone)/titleText: \"Clear the Old Mine\"", collected);
        // A regex, so the parentheses of the clone name are escaped; only the counter's leading
        // 59m is matched.
        Assert.Matches("cityRefreshTimerMount/refreshTimerPrefab\\(Clone\\)/counter: \"59m", output);
        Assert.Contains("clanQuestMount/timerQuestViewPrefab(Clone)/titleText: \"Hold the Walls\"", After(output, "list"));
        // After the toggle, the city tab's mount no longer appears and only the clan quest's does.
        Assert.DoesNotContain("cityQuestMount", After(output, "press clanTimerQuestToggle"));
        var log = session.ServerLog;
        Assert.Contains("POST game/duration_quests/start_city_quest/ 200", log);
        Assert.Contains("POST game/duration_quests/collect_city_quest/ 200", log);
        Assert.Contains("POST game/duration_quests/start_clan_quest/ 200", log);
    }

    [Fact]
    public void CompetitionsAreListedCollectedAndDetailed()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"Monster Hunt is ending soon!\" 60",
            "press EventQuestHud/content",
            "wait 1",
            "list",
            "press collectButton",
            "until \"goldAmountTextPool/container/poolableObject(Clone): \"300\"\" 15",
            "wait 2",
            "show CompetitionStore.Instance.competitionProgresses",
            "press Monster Hunt",
            "wait 1",
            "list",
            "quit");
        Assert.Contains("taskCardPrefab(Clone)/messageView/messageText: \"Bronze Complete!\"", output);
        Assert.Contains("taskCardPrefab(Clone)/lowerRightView/lowerRightMessage: \"5th Place\"", output);
        Assert.Contains("seen: goldAmountTextPool/container/poolableObject(Clone): \"300\"", output);
        // After the collect press, level 1 sits in levelsCollected and no level is left
        // uncollected.
        Assert.Contains("\"501\":{\"gameId\":19,\"userId\":1,\"competitionInstanceId\":501,\"classId\":1,\"divisionId\":1,\"participantId\":9001,\"state\":0,\"levelsCollected\":[1],\"uncollectedLevels\":[]", output);
        // The last list follows the press on the competition's name, so this holds its detail
        // view.
        var details = After(output, "list");
        Assert.Contains("overviewPrefab/title: \"Monster Hunt\"", details);
        Assert.Contains("tierRewardsPrefab/rowControllerPrefab(Clone)/title: \"100 PTS\"", details);
        Assert.Contains("POST game/competition/collect_rewards/ 200", session.ServerLog);
    }

    [Fact]
    public void TheLeaderboardsRankThePlayersAndTheClans()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "press topHud/profileButton",
            "wait 1",
            "press leaderboardButton",
            "wait 1",
            "list",
            "press groupPowerTab/tab",
            "wait 1",
            "list",
            "press detailButton#1",
            "wait 1",
            "list",
            "back",
            "press userTroopKillTab/tab",
            "wait 1",
            "list",
            "quit");
        // {0} is the tab's name and {1} the row field with its printed value, so each check names
        // one tab's row.
        const string Row = "Screen/dialogContainer/LeaderboardDialogController/{0}/tableView/m_Content/leaderboardItemPrefab(Clone)/{1}";
        // Taken from the first list on, so it spans the snapshots of every tab and of the opened
        // clan.
        var shown = output.Substring(output.IndexOf("> list"));
        Assert.Contains(string.Format(Row, "userPowerTab", "subtitle: \"Might: 4,800\""), shown);
        Assert.Contains(string.Format(Row, "groupPowerTab", "title: \"<color=#00000000>[STR]</color> <color=#00000000>Storm Riders</color>\""), shown);
        Assert.Contains(string.Format(Row, "groupPowerTab", "subtitle: \"Might: 7,900\""), shown);
        // The first clan's row opens its clan.
        Assert.Contains("Screen/dialogContainer/ClanInfoDialogController/nameText: \"[KW] Kraken Watch\"", shown);
        Assert.Contains(string.Format(Row, "userTroopKillTab", "subtitle: \"Troop Kills: 990\""), shown);
        Assert.Contains(string.Format(Row, "userTroopKillTab", "rank: \"4.\""), shown);
        var log = session.ServerLog;
        Assert.Contains("POST game/leaderboard/get_user_power_leaderboard/ 200", log);
        Assert.Contains("POST game/leaderboard/get_group_power_leaderboard/ 200", log);
        Assert.Contains("POST game/leaderboard/get_user_troopkill_leaderboard/ 200", log);
        // The clan opened from the first clan row's detail button.
        Assert.Contains("POST game/group/get_group/ 200", log);
    }
}

/// <summary>The quest rules the HUDs and lists rest on.</summary>
public class QuestRuleTests
{
    [Fact]
    public void ProgressMessagesComeOnlyWhenAThresholdIsCrossed()
    {
        // Thresholds 10 and 20 split progress into bands. Going 5 to 15 crosses 10, and 12 to 18
        // stays in one band. Going 12 to 20 counts, because reaching 20 is enough. A backward move
        // from 15 to 5 is expected to give false.
        var properties = new BaseQuestProperties { displayProgress = true, progressThresholds = new List<ulong> { 10, 20 } };
        Assert.True(properties.AreInDifferentThresholds(5, 15));
        Assert.False(properties.AreInDifferentThresholds(12, 18));
        Assert.True(properties.AreInDifferentThresholds(12, 20));
        Assert.False(properties.AreInDifferentThresholds(15, 5));
        // With displayProgress off, no message is expected even for 1 to 50. With it on and no
        // thresholds, a step such as 1 to 2 is expected to give one.
        Assert.False(new BaseQuestProperties { displayProgress = false }.AreInDifferentThresholds(1, 50));
        Assert.True(new BaseQuestProperties { displayProgress = true }.AreInDifferentThresholds(1, 2));
    }

    [Fact]
    public void RewardsArePendingForAnUncollectedLevelOrADoneGoal()
    {
        // A score of 3 of 10 is not complete. At 10 of 10 the goal is complete, and its reward
        // stays pending until completedLevel reaches the visible level 1.
        var goal = new CityQuest { visibleScore = 3, visibleRequiredScore = 10, visibleLevel = 1 };
        Assert.False(goal.completed);
        Assert.False(goal.rewardsPending);
        goal.visibleScore = 10;
        Assert.True(goal.completed);
        Assert.True(goal.rewardsPending);
        goal.completedLevel = 1;
        Assert.False(goal.rewardsPending);
        // A story quest at level 1 of 2, with level 1 uncollected, is expected to be pending, not
        // completed, startable and not cancellable.
        var story = new StoryQuest { maxLevel = 2, completedLevel = 1, uncollectedLevel = 1 };
        Assert.True(story.rewardsPending);
        Assert.False(story.completed);
        Assert.True(story.startable);
        Assert.False(story.cancellable);
    }

    [Fact]
    public void AnUpdateKeepsTheQuestListsItLacks()
    {
        // The update carries no city list and no lastUpdated. After Update, the old city list and
        // the 5 remain, and the story list is added.
        var info = new QuestInfo { cityQuests = new List<CityQuest> { new CityQuest { questInstanceId = 101 } }, lastUpdated = 5 };
        var update = new QuestInfo { storyQuests = new List<StoryQuest> { new StoryQuest { questInstanceId = 201 } } };
        Assert.False(info.Equals(update));
        info.Update(update);
        Assert.Equal(101, info.cityQuests.Single().questInstanceId);
        Assert.Equal(201, info.storyQuests.Single().questInstanceId);
        Assert.Equal(5, info.lastUpdated);
        // Built separately with the same ids and lastUpdated, so the expected equality compares
        // contents, not references.
        var same = new QuestInfo { cityQuests = new List<CityQuest> { new CityQuest { questInstanceId = 101 } }, storyQuests = new List<StoryQuest> { new StoryQuest { questInstanceId = 201 } }, lastUpdated = 5 };
        Assert.True(info.Equals(same));
    }
}
