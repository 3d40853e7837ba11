using System.Runtime.CompilerServices;
using JALMELIO.Observation;
using Xunit;

/// <summary>
/// Job 15: the reports list and its report dialogs, sharing a report to the clan and opening it from the clan chat;
/// then the rules of the battle report's numbers (ProcessedCombatData: sides, losses, loot).
/// </summary>
public class ReportTests
{
    /// <summary>
    /// The device resumes with this refresh token, so the Player starts as an already logged-in
    /// user and skips the login screen.
    /// </summary>
    const string Aldric = "aldric-refresh-token";

    /// <summary>
    /// Returns four commands separated by newlines: open the row-th report, wait, print the screen,
    /// and close the given dialog. The caller flattens them into single commands.
    /// </summary>
    static string Open(int row, string dialog) => $"press m_Content/CombatMenuCell/viewButton#{row}\nwait 1\nlist\npress {dialog}/closeButton";

    [Fact]
    public void TheReportsListOpensEachKindOfReportAndDeletesOne()
    {
        using var session = new Session();
        // Open returns several lines per call, so all commands are joined and split again on
        // newlines to give one script line per array element.
        var output = session.PlayAs(Aldric, string.Join("\n",
            "until \"CityBuilding_1_3\" 60",
            "press reportsButton",
            "until \"Attack Won!\" 15",
            Open(7, "BattleReportDialogController"),
            Open(6, "BattleReportDialogController"),
            Open(5, "ScoutReportDialogController"),
            // An attack pressed before the report's site is loaded waits for it under a spinner, gone with the answer.
            "press m_Content/CombatMenuCell/viewButton#4",
            "call GatheringReportDialogController.OnAttackButtonClicked",
            "wait 1",
            "list",
            "show ActivityIndicatorController.IsRunning",
            "press continueButton",
            "press GatheringReportDialogController/closeButton",
            Open(3, "ScoutedReportDialogController"),
            Open(2, "ReinforcementReportDialogController"),
            Open(1, "ResourceReportDialogController"),
            "press trashToggle",
            "press m_Content/CombatMenuCell/deleteButton#6",
            "wait 2",
            "list",
            "press CombatDialogController/closeButton",
            "show NoticeStore.Instance.lastViewedCombatTimestamp",
            "quit").Split('\n'));
        // Each assertion matches a field printed by one of the `list` commands. Because output is
        // the whole run's text, no assertion depends on which list printed it.
        Assert.Contains("bannerText: \"Victory!\"", output);
        Assert.Contains("resourceLootLayout/tmpGoldCostText: \"300\"", output);
        Assert.Contains("bannerText: \"Defeat\"", output);
        Assert.Contains("troopTitleText: \"Enemy Troops (90)\"", output);
        Assert.Contains("locationNameText: \"Gold Mine\"", output);
        // This is the alert that the script's `continueButton` press closes after the attack from
        // the gathering report.
        Assert.Contains("AlertModalController/title: \"The Enemy Has Fled!\"", output);
        Assert.Contains("ActivityIndicatorController.IsRunning = False", output);
        Assert.Contains("were scouted by <color=#00000000>Brenna</color>!", output);
        Assert.Contains("descText: \"Your troops came back from defending", output);
        Assert.Contains("resourcesText: \"Gold: 500", output);
        // The deleted battle is gone from the list that follows.
        var after = output.Substring(output.LastIndexOf("> list"));
        Assert.Contains("CombatMenuCell/title: \"Attack Won!\"", after);
        // Row 6 was opened earlier as a battle report. With the trash toggle on, its delete button
        // removes it.
        Assert.DoesNotContain("Defense Lost", after);
        // Closing the list counts its newest report as seen.
        Assert.Contains("lastViewedCombatTimestamp = 1760021600", output);
        var log = session.ServerLog;
        // Each report kind is fetched and viewed once on the server, and the deletion sends
        // remove_result_notice. Contains only proves that each path appears at least once.
        foreach (var path in new[] { "get_combat", "get_scout", "get_gathering", "view_combat_result", "view_scout_result", "view_gathering_result", "remove_result_notice" })
        {
            Assert.Contains($"POST game/combat/{path} 200", log);
        }
    }

    [Fact]
    public void ReportsSharedToTheClanOpenFromTheClanChat()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "press reportsButton",
            "until \"Attack Won!\" 15",
            "until \"Scout Successful\" 15",
            "press m_Content/CombatMenuCell/viewButton#7",
            "press Share",
            "press BattleReportDialogController/closeButton",
            "press m_Content/CombatMenuCell/viewButton#5",
            "press shareButton",
            "wait 1",
            "press ScoutReportDialogController/closeButton",
            "press CombatDialogController/closeButton",
            "press chatButton",
            "wait 1",
            "press groupTab",
            "wait 2",
            "press View#2",
            "wait 2",
            "list",
            "press ScoutReportDialogController/closeButton",
            "press View#1",
            "wait 2",
            "list",
            "quit");
        // The battle report is shared with the `Share` button and the scout report with
        // `shareButton`. Each share posts a chat message naming the report kind.
        Assert.Contains("messageText: \"Shared a Battle Report", output);
        Assert.Contains("messageText: \"Shared a Scout Report on\nDagny", output);
        Assert.Contains("ScoutReportDialogController/usernameText: \"Dagny\"", output);
        // The attacker is the viewer here, so the battle report names him as "You".
        Assert.Contains("BattleReportDialogController/descText: \"<color=#00000000>You</color> attacked <color=#00000000>Brenna</color> and won!\"", output);
        // Another member of the clan opens the battle report from the clan chat, where it names Aldric.
        var rowena = session.PlayOn("rowena", "rowena-refresh-token",
            "until \"CityBuilding_1_1\" 60",
            "press chatButton",
            "press groupTab",
            "until \"hotLinkMarkContainer\" 15",
            "press View#1",
            "wait 2",
            "list",
            "quit");
        // The viewer is not the attacker, so the attacker appears by name with his clan tag
        // instead of "You".
        Assert.Contains("BattleReportDialogController/descText: \"<color=#00000000>[KW] Aldric</color> attacked <color=#00000000>Brenna</color> and won!\"", rowena);
        var log = session.ServerLog;
        Assert.Contains("POST game/message/send_group_combat_result/ 200", log);
        Assert.Contains("POST game/message/send_group_scout_result/ 200", log);
        Assert.Contains("POST game/combat/get_shared_scout_result 200", log);
        // View#2 opened the scout report. View#1 opened the battle report once for each of the two
        // players, which gives exactly two get_shared_combat requests.
        Assert.Equal(2, log.Split('\n').Count(line => line.StartsWith("POST game/combat/get_shared_combat 200")));
    }

    [Fact]
    public void SharingWithoutAClanAsksToJoinOne()
    {
        using var session = new Session();
        var output = session.PlayAs("brenna-refresh-token",
            "until \"CityBuilding_1_1\" 60",
            "press reportsButton",
            "until \"Scout Successful\" 15",
            "press m_Content/CombatMenuCell/viewButton",
            "wait 1",
            "press shareButton",
            "list",
            "quit");
        // A player without a clan is stopped on the client: the report is still viewed, but no
        // share request is sent.
        Assert.Contains("AlertModalController/title: \"Join A Clan!\"", output);
        Assert.Contains("POST game/combat/view_scout_result 200", session.ServerLog);
        Assert.DoesNotContain("send_group_scout_result", session.ServerLog);
    }

    // Corwin (91) attacks Aldric (1), whose clan mate Fenna (93) reinforces him and withdraws; Corwin wins.
    static Combat Battle()
    {
        // Every army has a single troop stack (troop 1, level 1) whose survived, injured and
        // killed counts add up to its amount: 10+25+15=50, 40+60+50=150 and 220+50+30=300.
        // Garrisoned troops are counted inside survived, and the army totals copy the stack's
        // counts.
        CombatParticipant Army(int id, string name, CombatSide side, CombatAction action, int engage, int? withdraw, long amount, long survived, long injured, long killed, long garrisoned) => new CombatParticipant
        {
            ownerType = SiteType.USER_CITY, ownerId = id, ownerName = name, side = side, action = action, engageTime = engage, withdrawTime = withdraw,
            troops = { [1] = new CombatParticipant.Troop { level = 1, amount = amount, survivedAmount = survived, injuredAmount = injured, killedAmount = killed, garrisonedAmount = garrisoned } },
            troopSurvivedCount = survived, troopInjuredCount = injured, troopKilledCount = killed, troopGarrisonedCount = garrisoned, allyResourceBonus = 2500,
        };
        // Loot is keyed by user id. The defender (1) loses 200 of resource 1 and 40 unlootable of
        // resource 3. The attacker (91) gains 200 of resource 1 and one chest.
        return new Combat
        {
            attackerType = SiteType.USER_CITY, attackerId = 91, attackerName = "Corwin", defenderType = SiteType.USER_CITY, defenderId = 1, defenderName = "Aldric",
            startTime = 100, endTime = 160, attackerSuccess = true, completed = true,
            participants =
            {
                Army(93, "Fenna", CombatSide.DEFENDER, CombatAction.REINFORCE, 110, 150, 50, 10, 25, 15, 0),
                Army(1, "Aldric", CombatSide.DEFENDER, CombatAction.INITIATE, 100, null, 150, 40, 60, 50, 20),
                Army(91, "Corwin", CombatSide.ATTACKER, CombatAction.INITIATE, 100, null, 300, 220, 50, 30, 0),
            },
            loots = new Dictionary<int, List<CombatLoot>>
            {
                [1] = new List<CombatLoot> { new CombatLoot(Reward.Type.RESOURCE, 1, 200), new CombatLoot(Reward.Type.UNLOOTABLE_RESOURCES, 3, 40) },
                [91] = new List<CombatLoot> { new CombatLoot(Reward.Type.RESOURCE, 1, 200), new CombatLoot(Reward.Type.CHEST, 7, 1) },
            },
        };
    }

    static ReportTests()
    {
        // The signed-in player is Aldric: a user store that holds only its user, as the login leaves it.
        var users = (UserStore)RuntimeHelpers.GetUninitializedObject(typeof(UserStore));
        users.observableGameUser = new ObservableObject<GameUser> { val = new User { userId = 1 } };
        Singleton<BaseUserStore>.Instance = users;
    }

    [Fact]
    public void EachParticipantSeesTheBattleFromItsOwnSide()
    {
        var battle = Battle();
        // The viewer's side is chosen by finding its id among the participants.
        Assert.Equal(CombatSide.DEFENDER, battle.ProcessDataAsUser(1).userSide);
        Assert.Equal(CombatSide.ATTACKER, battle.ProcessDataAsUser(91).userSide);
        // A reinforcer is on the side it fought for, though the battle names someone else there.
        var fenna = battle.ProcessDataAsUser(93);
        Assert.Equal(CombatSide.DEFENDER, fenna.userSide);
        Assert.Equal("Fenna", fenna.defender.viewingTarget.ownerName);
        // User 1 is the signed-in user from the static constructor, so that user's own army is
        // labelled "My Army". The reinforcer, who is not signed in, sees her own name.
        Assert.Equal("My Army", battle.ProcessDataAsUser(1).defender.viewingTarget.ownerName);
        Assert.Equal(new[] { "Aldric" }, fenna.defender.initiator.participants.Select(p => p.ownerName));
        Assert.Equal(new[] { "Fenna" }, fenna.defender.reinforcers.participants.Select(p => p.ownerName));
        Assert.Equal("Aldric", fenna.defender.initiatorParticipant.ownerName);
    }

    [Fact]
    public void LossesAddUpPerSideAndGarrisonedTroopsAreNotCountedAsSurvivors()
    {
        var data = Battle().ProcessDataAsUser(1);
        var defenders = data.defender.all;
        // Defender sums: survived 40+10=50, injured 60+25=85, killed 50+15=65, garrisoned 20+0=20.
        Assert.Equal((50L, 85L, 65L, 20L), (defenders.troopSurvivedCount, defenders.troopInjuredCount, defenders.troopKilledCount, defenders.troopGarrisonedCount));
        // The reinforcer withdrew (withdrawTime 150) with her 10 survivors, so 10 are counted as
        // withdrawn.
        Assert.Equal(10L, defenders.troopWithdrewCount);
        // 150 + 50 troops sent by the two defenders.
        Assert.Equal(200L, defenders.troopTotalCount);
        // One stack per troop and level: Aldric's 40 survivors less his 20 garrisoned, and Fenna's 10.
        Assert.Equal(30UL, Assert.Single(defenders.troopSurvivedList).amount);
        Assert.Equal(20UL, Assert.Single(defenders.troopGarrisonedList).amount);
        // 50 current defender troops of type 1 match the 40+10 survivors. Adding the attacker's
        // 220 gives the 270 across all sides.
        Assert.Equal(50L, data.defender.currentTroops[1]);
        Assert.Equal(270L, data.allCurrentTroops[1]);
        // The timeline: both initiators engage at the start (attacker first), the reinforcer comes and goes, then the result
        // and the defenders' garrisoned troops reviving.
        Assert.Equal(new[] { "ENGAGE Corwin", "ENGAGE Aldric", "ENGAGE Fenna", "WITHDRAW Fenna", "RESULT Corwin", "REVIVE Aldric" },
            data.timelineEvents.Select(e => $"{e.type} {e.participant.ownerName}"));
    }

    [Fact]
    public void TheDefenderLosesItsLootAndTheViewerGainsItsOwnWithWorldPveAllyBonusSplitOff()
    {
        var battle = Battle();
        var asDefender = battle.ProcessDataAsUser(1);
        // The defender's loot shows as losses: resource 1 as GOLD and the unlootable resource 3 as
        // destroyed STONE. The defender gains nothing for himself.
        Assert.Equal(-200, asDefender.defenderResources[ResourceType.GOLD]);
        Assert.Equal(-40, asDefender.defenderDestroyedResources[ResourceType.STONE]);
        Assert.Equal(0, asDefender.userResources[ResourceType.GOLD]);
        var asAttacker = battle.ProcessDataAsUser(91);
        Assert.Equal(200, asAttacker.userResources[ResourceType.GOLD]);
        // Against a user city the loot is taken as it is, so no part is split off as ally bonus.
        Assert.Equal(0, asAttacker.userAllyBonusResources[ResourceType.GOLD]);
        Assert.Equal(Reward.Type.CHEST, Assert.Single(asAttacker.userRewards).rewardType);
        // Against a world monster the loot already holds the viewer's ally bonus (25% here): 250 is 200 and 50 bonus.
        battle.defenderType = SiteType.WORLD_PVE;
        battle.loots[91][0].amount = 250;
        var pve = battle.ProcessDataAsUser(91);
        // With the 2500 allyResourceBonus read as 25%, 200 × 1.25 = 250, so 250 splits into 200
        // loot and 50 bonus.
        Assert.Equal(200, pve.userResources[ResourceType.GOLD]);
        Assert.Equal(50, pve.userAllyBonusResources[ResourceType.GOLD]);
    }
}
