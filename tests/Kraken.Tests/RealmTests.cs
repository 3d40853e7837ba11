using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 12 to 14: the realm map, its pins and coordinates, marches and rallies, through the Player against the server
/// stand-in; and the march check they rest on.
/// </summary>
public class RealmTests
{
    /// <summary>
    /// Aldric's refresh token: most tests play as Aldric, whose city shows as CityBuilding_1_3.
    /// </summary>
    const string Aldric = "aldric-refresh-token";

    /// <summary>
    /// A new array on each call, so callers can AddRange it as often as they need; the bare "tap"
    /// comes after the search and its two-second wait, so it acts on whatever the search brought
    /// into view.
    /// </summary>
    static string[] GoTo(int x, int y) => new[] { "press locateButton", "type xInput " + x, "type yInput " + y, "press Search", "wait 2", "tap", "wait 1" };

    [Fact]
    public void PinsTwoPlacesSharesOneAndRefusesAPlacePinnedBefore()
    {
        using var session = new Session();
        // Unlike Realm below, this opens the realm through the realm menu button and waits for the
        // pin bar before searching.
        var commands = new List<string> { "until \"CityBuilding_1_3\" 60", "wait 2", "press realmMenuButton/button", "until \"PinBar/xText\" 20", "wait 2" };
        commands.AddRange(GoTo(25, 45));
        // The first pin, "Camp site", is saved at 25, 45, the place just searched.
        commands.AddRange(new[] { "press addPinButton", "type input Camp site", "press Pin", "wait 1" });
        commands.AddRange(GoTo(27, 50));
        // A second press before the first answer: the server finds the place pinned.
        commands.AddRange(new[] { "press addPinButton", "type input North shore", "press Pin", "press Pin", "wait 2", "list", "press shareButton", "wait 2", "press pinsButton", "wait 1", "list",
            "back", "press realmMenuButton/button", "until \"CityBuilding_1_3\" 30", "quit" });
        // Nothing is asserted until the Player has run every command and quit.
        var output = session.PlayAs(Aldric, commands.ToArray());
        Assert.Contains("header/whiteArialNameLabel: \"Kraken Vale\"", output);
        // On this first visit the pin bar follows the realm's camera, whose focus is on the place searched.
        Assert.Contains("PinBar/xText: \"27\"", output);
        Assert.Contains("PinBar/yText: \"49\"", output);
        // Once at start-up and once after the realm menu button takes the player back to the city
        // at the end.
        Assert.Equal(2, Regex.Matches(output, "seen: CityBuilding_1_3").Count);
        // The second "Pin" press gets this message; it is the answer to the 400 request checked
        // below.
        Assert.Contains("message: \"A pin already exists for X: 27 Y: 50.\"", output);
        Assert.Contains("pinController/removePinButton [button]", output);
        // Two pins are counted, since the refused repeat adds none.
        Assert.Contains("PinDialogController/header: \"2/10\"", output);
        Assert.Contains("nameText: \"Camp site\"", output);
        Assert.Contains("toastTitle: \"CoordinateShared\"", output);
        var log = session.ServerLog;
        // 200 for each pin accepted, 400 for the repeated North shore pin; sharing a pin goes out
        // as a group chat message.
        Assert.Contains("POST game/world/create_bookmark 200", log);
        Assert.Contains("POST game/world/create_bookmark 400", log);
        Assert.Contains("POST game/message/send_group_chat/ 200", log);
    }

    /// <summary>
    /// The trailing "until" holds the script at the place until the named text is shown, so the
    /// next press does not run before its dialog is up.
    /// </summary>
    static string[] Find(int x, int y, string shows) => GoTo(x, y).Append($"until \"{shows}\" 15").ToArray();

    /// <summary>
    /// Opens the realm by calling RealmButtonController.OnClick directly, once the given city
    /// building has been seen.
    /// </summary>
    static string[] Realm(string city) => new[] { $"until \"{city}\" 60", "wait 1", "call RealmButtonController.OnClick", "until \"PinBar/xText\" 20", "wait 2" };

    [Fact]
    public void GathersScoutsSendsResourcesAndAttacksRecallingTheGatheringAndRefusingAMarchPastTheSlots()
    {
        using var session = new Session();
        var commands = new List<string>(Realm("CityBuilding_1_3"));
        // Three marches fill the config's three slots: a gathering led by the dragon, a scout, gold for Leif.
        commands.AddRange(Find(22, 45, "RewardNodePreviewDialogController/title"));
        commands.AddRange(new[] { "press gatherButton", "until \"Gathering time\" 15", "press SetupMarchDialogController/gatherButton", "wait 1" });
        commands.AddRange(Find(21, 51, "scoutButton"));
        commands.AddRange(new[] { "press scoutButton", "wait 1" });
        commands.AddRange(Find(26, 49, "giftingButton"));
        commands.AddRange(new[] { "press giftingButton", "until \"carryCapText\" 15", "type SendResourcesDialogResourceCell/sliderMenu/slider 300", "press sendButton", "wait 1" });
        // A fourth march, to reinforce Leif, is turned away; the gathering is called back, and once every march is home the
        // dragon leads an attack.
        commands.AddRange(Find(26, 49, "defendButton"));
        commands.AddRange(new[] { "press defendButton", "until \"No March Slots\" 15", "press continueButton", "back", "wait 1" });
        commands.AddRange(Find(22, 45, "recallButton"));
        // The escaped quotes keep the badge's own quoted text inside the "until" argument; a count
        // of 0 means every march is home.
        commands.AddRange(new[] { "press recallButton", "until \"troopActivityButton/badge/countText: \"0\"\" 30" });
        commands.AddRange(Find(25, 46, "PvePreviewDialogController/title"));
        commands.AddRange(new[] { "press attackButton", "until \"25/200\" 15", "press SetupMarchDialogController/attackButton", "until \"Battle Complete\" 20", "wait 1",
            "show CombatStore.Instance.combatResults", "show CombatStore.Instance.scoutResults", "show CombatStore.Instance.gatheringResults", "show TroopStore.Instance.cityTroops", "quit" });
        var output = session.PlayAs(Aldric, commands.ToArray());
        Assert.Contains("seen: No March Slots", output);
        // No stack frame of either controller may appear in the output during the recall and the
        // dragon's return.
        Assert.DoesNotContain("at GatheringActivityController", output);
        Assert.DoesNotContain("at UIDragonItemController", output);
        Assert.Matches("combatResults = .*\"defenderName\":\"Goblin Camp\".*\"attackerSuccess\":true", output);
        Assert.Matches("scoutResults = .*\"targetName\":\"Mads\".*\"res1\":500", output);
        Assert.Matches("gatheringResults = .*\"amountGathered\":[1-9]", output);
        // The attack's 25 troops are on their way home.
        Assert.Contains("cityTroops = {\"1\":75}", output);
        var log = session.ServerLog;
        // One 200 for each of the four marches sent: gathering, scouting, resources and the
        // attack.
        foreach (var path in new[] { "gathering", "scouting", "resource", "offensive" })
        {
            Assert.Contains($"POST game/world/send_user_{path}_march 200", log);
        }
        // The refused fourth march never reaches the server: the slot check stops it in the
        // client.
        Assert.DoesNotContain("send_user_defensive_march", log);
        Assert.Contains("POST game/world/recall_user_march 200", log);
    }

    [Fact]
    public void RalliesOnACitySpeedsTheLeaderUpAndAClanMemberJoinsWithTroops()
    {
        using var session = new Session();
        var commands = new List<string>(Realm("CityBuilding_1_3"));
        commands.AddRange(Find(21, 51, "rallyButton"));
        // A 2-minute rally with 100 of 200 troops, then sped up for 20 jewels from the rally's own
        // menu.
        commands.AddRange(new[] { "press rallyButton", "until \"2 minutes\" 15", "press continueButton", "until \"100/200\" 15", "press SetupMarchDialogController/attackButton", "wait 1",
            "press troopActivityButton", "until \"rallyItemPrefab\" 15", "press rallyItemPrefab", "until \"Participants\" 15", "press speedupButton", "until \"for 20 jewels\" 15", "press actionButton", "wait 1",
            "list", "show BankStore.Instance.bankAccountAmounts", "quit" });
        // PlayOn returns only once Aldric has quit, so the rally already stands on the server when
        // Leif's session starts.
        var leader = session.PlayOn("aldric", Aldric, commands.ToArray());
        // Leif finds the rally among his clan's and joins it: first with no troops, which his dialog refuses.
        commands = new List<string>(Realm("CityBuilding_1_1"));
        commands.AddRange(new[] { "press troopActivityButton", "until \"rallyItemPrefab\" 15", "press rallyItemPrefab", "until \"joinButton\" 15", "press joinButton", "until \"60/100\" 15",
            "type troopPrefab/sliderMenu/slider 0", "press SetupMarchDialogController/rallyJoinButton", "until \"No troops!\" 15", "press continueButton",
            "type troopPrefab/sliderMenu/slider 60", "press SetupMarchDialogController/rallyJoinButton", "wait 6", "list", "quit" });
        var member = session.PlayOn("leif", "leif-refresh-token", commands.ToArray());
        Assert.Contains("rallyAction: \"Rallying\"", leader);
        // The bank balance under key 2 once the 20-jewel speedup has been paid.
        Assert.Contains("bankAccountAmounts = {\"2\":130}", leader);
        Assert.Contains("seen: No troops!", member);
        // 100 troops of the leader plus Leif's 60 give 160.
        Assert.Contains("totalTroopDetail: \"Total Troops: 160 / 300\"", member);
        Assert.Contains("myTroopDetail: \"My Troops: 60\"", member);
        var log = session.ServerLog;
        Assert.Contains("POST game/world/send_user_offensive_march 200", log);
        Assert.Contains("POST game/points/buy_march_speedup/ 200", log);
        // Exactly one join succeeds: the join with no troops is refused by the dialog and sends no
        // request.
        Assert.Single(Regex.Matches(log, "send_user_rally_join_march 200"));
        Assert.Contains("game/world/poll_clan_rally_state 200", log);
    }

    [Fact]
    public void AScoutOnBrennasCityRecalledShowsItsReturnAndAWonAttackOnDorranIsABattle()
    {
        using var session = new Session();
        var commands = new List<string>(Realm("CityBuilding_1_3"));
        commands.AddRange(Find(29, 48, "scoutButton"));
        // The scout is recalled two seconds on its way, so its way home takes as long and the menu shows its return.
        commands.AddRange(new[] { "list", "press scoutButton", "until \"March (USER_SCOUTING\" 15", "wait 2", "call MarchController.OnClick", "until \"recallButton\" 15", "press recallButton", "until \"Returning from\" 15", "list" });
        commands.AddRange(Find(28, 45, "attackButton"));
        // The battle's toast comes with the notice's push, the report with a world answer that may be handled a moment later.
        commands.AddRange(new[] { "press attackButton", "until \"SetupMarchDialogController/attackButton\" 15", "press SetupMarchDialogController/attackButton", "until \"Battle Complete\" 30",
            "wait 3", "show CombatStore.Instance.combatResults", "quit" });
        var output = session.PlayAs(Aldric, commands.ToArray());
        Assert.Contains("header/whiteArialNameLabel: \"Brenna\"", output);
        // The scouted city's gold, read from the header.
        Assert.Contains("header/goldDescription: \"800\"", output);
        // The menu follows the march it shows: once it turned home, no recall is offered.
        var returning = output.Substring(output.IndexOf("seen: Returning from"));
        returning = returning.Substring(0, returning.IndexOf("> press locateButton"));
        Assert.Contains("marchDetail/action: \"Returning from\"", returning);
        Assert.DoesNotContain("recallButton", returning);
        // "[^{]*" keeps attackerSuccess and result within the same JSON object as Dorran's name,
        // without crossing into a nested one.
        Assert.Matches("combatResults = .*\"defenderName\":\"Dorran\",[^{]*\"attackerSuccess\":true,\"result\":0", output);
        // One recall request only: the menu offers no second recall for the returning scout.
        Assert.Single(Regex.Matches(session.ServerLog, "recall_user_march"));
    }

    /// <summary>The stores a march check reads: the config's march slots, the player's city (on the realm or not), the marches out.</summary>
    static void Marches(int slots, int marchesOut, bool cityOnRealm)
    {
        // The object is deactivated before the component is added, so in Unity the component's
        // Awake does not run.
        var application = new GameObject("KrakenApplication");
        application.SetActive(false);
        SingletonBehaviour<BaseApplication>.Instance = application.AddComponent<KrakenApplication>();
        // The remote client is set through reflection rather than through the property's setter in
        // code.
        typeof(BaseApplication).GetProperty("remoteClient").SetValue(SingletonBehaviour<BaseApplication>.Instance, new BestHttpRemoteClient(new RemoteClientConfiguration(), false));
        // New stores on each call, so the theory's cases never see each other's config, city or
        // marches.
        Singleton<TimeSyncStore>.Instance = new TimeSyncStore();
        Singleton<ConfigStore>.Instance = new ConfigStore();
        Singleton<ConfigStore>.Instance.UpdateConfig(new GameConfig { marchSlots = slots });
        var realm = Singleton<RealmStore>.Instance = new RealmStore();
        // The player's city points at site 1; that site is entered on the realm map only when
        // cityOnRealm is true.
        realm.userCities[1] = new UserCity { siteObjectId = 1 };
        if (cityOnRealm)
        {
            realm.sites[RealmObject.GetObjectKey((int)SiteType.USER_CITY, 1)] = new Site { objectType = (int)SiteType.USER_CITY, objectId = 1, x = 23, y = 47 };
        }
        // marchesOut scouting marches with ids 1 to marchesOut; 0 adds none.
        for (int id = 1; id <= marchesOut; id++)
        {
            realm.userMarches[RealmObject.GetObjectKey((int)MarchType.USER_SCOUTING, id)] = new March { objectType = (int)MarchType.USER_SCOUTING, objectId = id };
        }
    }

    /// <summary>
    /// 2 of 3 slots used with the city on the realm passes; 3 of 3 fails; 1 free slot fails while
    /// the city is not on the realm.
    /// </summary>
    [Theory]
    [InlineData(3, 2, true, true)]
    [InlineData(3, 3, true, false)]
    [InlineData(1, 0, false, false)]
    public void AMarchNeedsTheCityOnTheRealmAndAFreeMarchSlot(int slots, int marchesOut, bool cityOnRealm, bool allowed)
    {
        Marches(slots, marchesOut, cityOnRealm);
        Assert.Equal(allowed, KrakenUtility.PreMarchCheck());
    }
}
