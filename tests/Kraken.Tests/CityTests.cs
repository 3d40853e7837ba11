/*
 * Plays the client through scripted commands against a local server session and checks two things:
 * what the client printed (seen texts, listed objects, store dumps) and the server's request log.
 * Each Fact opens a Session, runs PlayAs with a login token and a command script, then asserts on
 * the output and on ServerLog. BuildingRulesTests skips the client and the server: it fills the
 * game stores in memory and asks BuildingConstructability and BuildingDestructability directly.
 * Its xUnit collection keeps it from running in parallel with other classes in the same
 * collection, because City overwrites process-wide singletons.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Jobs 5 to 8: the city's lands, through the Player's taps and presses against the server stand-in.</summary>
public class CityTests
{
    /// <summary>
    /// Login token passed first to every PlayAs below, so all four scripts start in the same
    /// account's city.
    /// </summary>
    const string Aldric = "aldric-refresh-token";

    /// <summary>
    /// Counts non-overlapping matches. The text is escaped first, so the slashes, dots and
    /// parentheses in request lines match literally. For example, two "POST
    /// game/city/start_building_construction/ 200" lines give 2.
    /// </summary>
    internal static int Count(string log, string text) => Regex.Matches(log, Regex.Escape(text)).Count;

    [Fact]
    public void BuildsUpgradesWithASpeedupAndRefusesALockedBuilding()
    {
        // Disposal comes at the end of the method, after the assertions, so ServerLog can still be
        // read.
        using var session = new Session();
        // "until" waits for the quoted text, and a match later shows as "seen: ..." in the output.
        // The trailing number bounds the wait. The first wait gets 60 because it covers the login
        // and city load.
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "wait 1",
            // The Barracks goes to level 2 (ten minutes); a build while it runs offers the speedup.
            "tap Land 3",
            "press Upgrade",
            "until \"Upgrade To Level 2?\" 15",
            "press upgradeButton",
            "wait 1",
            // The activity menu's row opens the land; its speedup button the speedup modal.
            "back",
            "press Upgrading",
            "until \"BARRACKS\" 15",
            "press activityMenu/menuContentContainer/poolableObject(Clone)/speedupButton",
            "until \"Finish Barracks lv2 now?\" 15",
            "press closeButton",
            "back",
            "tap Land 4",
            "until \"Upgrading Barracks - level 2\" 15",
            "press SpeedupInventory(Clone)/speedupButton",
            "until \"for 10 jewels\" 15",
            "press actionButton",
            // A second Watchtower needs Town Hall level 4: refused on the client.
            "until \"Watchtower\" 15",
            "list",
            "press infoButton",
            "until \"Rebuild Watchtower?\" 15",
            "press upgradeButton",
            "until \"Can't Construct\" 15",
            "press continueButton",
            "back",
            // Then a second Farm on the free land, finished by the land poll.
            "until \"Grows food.\" 15",
            "press buildButton",
            "until \"Rebuild Farm?\" 15",
            "press upgradeButton",
            "wait 6",
            "show LandStore.Instance.lands",
            "show BankStore.Instance.bankAccountAmounts",
            "quit");
        // Read after PlayAs has returned with "quit", so the log holds every request the script
        // caused.
        var log = session.ServerLog;
        Assert.Contains("seen: Finish Barracks lv2 now?", output);
        Assert.Contains("seen: Can't Construct", output);
        // The locked row gives what it waits for.
        Assert.Contains("poolableObject(Clone)/restrictionText: \"Town Hall lvl 4\"", output);
        // Land 3 holds building 3 at level 2 with no construction left, so the sped-up upgrade has
        // completed.
        Assert.Contains("\"3\":{\"userBuilding\":{\"levelRegenUnitId\":3,\"level\":2},\"construction\":null", output);
        // Land 4 ends with building 2 at level 1 and a null construction, which means it has
        // finished building.
        Assert.Contains("\"4\":{\"userBuilding\":{\"levelRegenUnitId\":2,\"level\":1},\"construction\":null", output);
        // Bank account 2 after the single 10-jewel speedup.
        Assert.Contains("bankAccountAmounts = {\"2\":140}", output);
        // Exactly two starts are expected, so the refused Watchtower must not have sent a request.
        Assert.Equal(2, Count(log, "POST game/city/start_building_construction/ 200"));
        Assert.Equal(1, Count(log, "POST game/city/speedup_building_construction/ 200"));
        Assert.Contains("POST game/city/poll_land/ 200", log);
    }

    [Fact]
    public void ClearsTwoLandsOneWithASpeedupAndCollectsTheirDrops()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "wait 1",
            "tap Land 5",
            "until \"CLEAR CORPSES\" 15",
            "press exploreStartButtonStyle",
            "until \"CLEARING CORPSES\" 15",
            "back",
            // One clearing at a time: the second is refused with the running one's speedup.
            "tap Land 6",
            "until \"CLEAR CORPSES\" 15",
            "press exploreStartButtonStyle",
            "until \"Finish #5 Land now?\" 15",
            "press closeButton",
            "back",
            // Land 5's clearing ends while Land 4 is selected, its bubble locked: the first tap takes that selection off.
            "tap Land 4",
            "wait 7",
            "back",
            "tap Land 5",
            "wait 1",
            "tap Land 5",
            "wait 1",
            // The second clearing (ten minutes) finished with jewels.
            "tap Land 6",
            "until \"CLEAR CORPSES\" 15",
            "press exploreStartButtonStyle",
            "until \"CLEARING CORPSES\" 15",
            "press exploreSpeedupButton",
            "until \"Clearing corpses\" 15",
            "press SpeedupInventory(Clone)/speedupButton",
            "until \"for 10 jewels\" 15",
            "press actionButton",
            "wait 2",
            "back",
            "tap Land 6",
            "wait 2",
            "show LandStore.Instance.userLandStates",
            "show BankStore.Instance.bankAccountAmounts",
            "quit");
        var log = session.ServerLog;
        Assert.Contains("seen: Finish #5 Land now?", output);
        // State 4 is reached by both lands once their drops are collected.
        Assert.Contains("\"5\":{\"landId\":5,\"state\":4", output);
        Assert.Contains("\"6\":{\"landId\":6,\"state\":4", output);
        Assert.Contains("bankAccountAmounts = {\"2\":140}", output);
        // Two explorations, one speedup and two drop collections. Land 5's drops are collected by
        // the second of its two taps, and land 6's by its tap after the speedup.
        Assert.Equal(2, Count(log, "POST game/city/start_land_exploration/ 200"));
        Assert.Equal(1, Count(log, "POST game/city/speedup_land_exploration/ 200"));
        Assert.Equal(2, Count(log, "POST game/city/collect_land_drops/ 200"));
        Assert.DoesNotContain("RewardBurstingCollectingAnimationControllerDriver", output);
    }

    /// <summary>
    /// Takes the nth "displayedResources = ..." line and splits it on "amount":. Skip(1) drops the
    /// text before the first amount. Each piece is then parsed up to its next comma with the
    /// invariant culture, so a decimal point parses on any locale. Example:
    /// {"1":{"amount":1500.5,..},"2":{"amount":300,..}} gives [1500.5, 300]. Index 0 is read as
    /// gold and 1 as food.
    /// </summary>
    static double[] Amounts(string output, int nth) =>
        Regex.Matches(output, "displayedResources = (.*)")[nth].Groups[1].Value.Split("\"amount\":").Skip(1).Select(a => double.Parse(a.Split(',')[0], System.Globalization.CultureInfo.InvariantCulture)).ToArray();

    [Fact]
    public void TapsCreateFoodTheRecoveryChestGivesGoldBackAndBothReachTheServer()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "wait 1",
            "show ResourceStore.Instance.displayedResources",
            // Three taps on the Farm's collect menu, synced when the app goes to the background.
            "tap Land 2",
            "until \"Get Food\" 15",
            "press Get Food",
            "until \"+5 Food\" 15",
            "press collectButton",
            "press collectButton",
            "press collectButton",
            "pause",
            "resume",
            "wait 1",
            // The sliding notification's chest gives back what an attack took.
            "press Resource Chest",
            "until \"Here's 200 Gold, 150 Food\" 15",
            "press continueButton",
            "wait 2",
            "show ResourceStore.Instance.displayedResources",
            "show ResourceStore.Instance.modifiedResourceAmounts",
            "show ResourceStore.Instance.recoveryResources.val",
            "list",
            "quit");
        var log = session.ServerLog;
        // Index 0 is the dump taken right after login, and index 1 the dump taken after the chest.
        double[] before = Amounts(output, 0), after = Amounts(output, 1);
        // Gold: its production of 12 a second and the chest's 200; food: 20 a second, the chest's 150 and the taps' 15.
        Assert.InRange(after[0] - before[0], 200 + 12 * 2, 200 + 12 * 30);
        // The taps' 15 is three presses of +5. So the range runs from 150 + 15 + 40 = 205 to 150 +
        // 15 + 600 = 765.
        Assert.InRange(after[1] - before[1], 150 + 15 + 20 * 2, 150 + 15 + 20 * 30);
        // Resource 2's locally added amount drops back to 0 once the pause has synced the taps.
        Assert.Contains("modifiedResourceAmounts = {\"2\":0.0}", output);
        Assert.Contains("recoveryResources.val = {\"res1\":0.0,\"res2\":0.0", output);
        // The regex escapes the dot, so the gold meter must read 1.7K, 1.8K or 1.9K.
        Assert.Matches("goldMeter/amountText: \"1\\.[7-9]K\"", output);
        Assert.Contains("POST game/resource/create_resources/ 200", log);
        Assert.Contains("POST game/resource/claim_recovery_resources/ 200", log);
    }

    [Fact]
    public void BeatsTwoLandCampsOneDragonAtATimeAndSetsTheCitysDefence()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "wait 1",
            "tap Land 7",
            "until \"Ghoul Camp\" 15",
            "press attackButton",
            "until \"20/200\" 15",
            "press SetupMarchDialogController/attackButton",
            "wait 1",
            // The only dragon leads that march: a second one is refused on the client.
            "back",
            "tap Land 8",
            "until \"Troll Den\" 15",
            "press attackButton",
            "until \"No Dragon\" 15",
            "press continueButton",
            "wait 6",
            "back",
            "tap Land 8",
            "until \"Troll Den\" 15",
            "press attackButton",
            "until \"/200\" 15",
            "press SetupMarchDialogController/attackButton",
            "wait 6",
            "show LandStore.Instance.userLandStates",
            "show CombatStore.Instance.combatResults",
            "show TroopStore.Instance.cityTroops",
            // The Watchtower's Defence button: the dragon defends the city.
            "back",
            "tap Land 9",
            "until \"Defence\" 15",
            "press Defence",
            "until \"0 of 1 dragons defending\" 15",
            "press Hero_1",
            "press confirmButton",
            "wait 1",
            "show HeroStore.Instance.userHeroes",
            "quit");
        var log = session.ServerLog;
        Assert.Contains("seen: No Dragon", output);
        // State 1 is held by both attacked lands after their camps are beaten.
        Assert.Contains("\"7\":{\"landId\":7,\"state\":1", output);
        Assert.Contains("\"8\":{\"landId\":8,\"state\":1", output);
        // Combat 1 must be the win against land 7's camp, with result 1.
        Assert.Matches("\"1\":\\{\"combatInstanceId\":1,.*\"defenderName\":\"Ghoul Camp\".*\"landId\":7,.*\"attackerSuccess\":true,\"result\":1", output);
        Assert.Contains("\"defenderName\":\"Troll Den\"", output);
        Assert.Contains("cityTroops = {\"1\":100}", output);
        Assert.Contains("\"defending\":true", output);
        // Two successful attacks are expected, so the "No Dragon" refusal in between sent nothing.
        // These paths have no trailing slash, unlike the others.
        Assert.Equal(2, Count(log, "POST game/city/attack_land_pve 200"));
        Assert.Contains("POST game/city/assign_defence 200", log);
    }
}

/// <summary>
/// The rules a building's construction and teardown rest on (BuildingConstructability, BuildingDestructability), on
/// stores holding a small tech tree and city: a Town Hall that must stand on land 1, Farms limited by a count
/// requirement whose second copy needs Town Hall level 4 (requirement 201), a Farm level 2 gated the same way.
/// </summary>
[Collection("Game stores")]
public class BuildingRulesTests
{
    /// <summary>
    /// Building ids in the tech tree that City builds.
    /// </summary>
    const int TOWN_HALL = 1, FARM = 2;

    /// <summary>
    /// A requirement level whose only prerequisite is requirement requirementId at level `level`.
    /// </summary>
    static RequirementLevel Needs(int requirementId, int level) => new RequirementLevel
    {
        prerequisites = new PrerequisiteSet { requirements = new JALMELIO.Prerequisite.BasicPrerequisite { prerequisiteId = requirementId, operand = level } },
    };

    /// <summary>
    /// Levels are numbered from 1 in argument order: Counts(102, a, b) gives {1: a, 2: b}. For a
    /// count requirement, the tests expect level n to gate the nth copy, and a copy past the last
    /// level to be neither available nor visible.
    /// </summary>
    static Requirement Counts(int id, params RequirementLevel[] levels) => new Requirement
    {
        id = id, type = RequirementType.BUILDING, name = "Requirement " + id,
        levels = levels.Select((level, i) => (level, i)).ToDictionary(l => l.i + 1, l => l.level),
    };

    /// <summary>The stores as the game holds them, with these lands (land id, building id, level) and the Town Hall's level.</summary>
    static void City(int townHallLevel, params (int land, int building, int level)[] lands)
    {
        var application = new GameObject("KrakenApplication");
        application.SetActive(false);
        var kraken = application.AddComponent<KrakenApplication>();
        SingletonBehaviour<BaseApplication>.Instance = kraken;
        // Set by reflection on BaseApplication's property, with a client built from a default
        // configuration.
        typeof(BaseApplication).GetProperty("remoteClient").SetValue(kraken, new BestHttpRemoteClient(new RemoteClientConfiguration(), false));
        var tree = new TechTree();
        tree.buildings[TOWN_HALL] = new Building { id = TOWN_HALL, name = "Town Hall", type = Building.Type.TOWN_HALL, stats = new Dictionary<int, BuildingStats> { [1] = new BuildingStats { countRequirementId = 101 } } };
        tree.buildings[FARM] = new Building { id = FARM, name = "Farm", type = Building.Type.FARM, stats = new Dictionary<int, BuildingStats>
        {
            [1] = new BuildingStats { countRequirementId = 102 },
            [2] = new BuildingStats { countRequirementId = 102, levelRequirementId = 103 },
        } };
        // The Town Hall's copy requires land 1. That is why building it on land 4 fails and on
        // land 1 succeeds.
        tree.requirements[101] = Counts(101, new RequirementLevel { requiredLandId = 1 });
        // The first Farm is free, and the second needs requirement 201 at level 4. Level 2 of the
        // Farm is gated the same way through 103.
        tree.requirements[102] = Counts(102, new RequirementLevel(), Needs(201, 4));
        tree.requirements[103] = Counts(103, new RequirementLevel(), Needs(201, 4));
        // Requirement 201 has no levels of its own. Only the user's level in it matters, and that
        // level is set from townHallLevel below.
        tree.requirements[201] = Counts(201);
        Singleton<TechTreeStore>.Instance = new TechTreeStore();
        Singleton<TechTreeStore>.Instance.UpdateTechTree(tree);
        Singleton<RequirementStore>.Instance = new RequirementStore();
        Singleton<RequirementStore>.Instance.userRequirements[201] = new UserRequirement { requirementId = 201, level = townHallLevel };
        Singleton<LandStore>.Instance = new LandStore();
        // Maps each land id to a Land holding the given building id and level.
        Singleton<LandStore>.Instance.OnLandsUpdate(lands.ToDictionary(l => l.land, l => new Land { userBuilding = new UserBuilding { levelRegenUnitId = l.building, level = l.level } }));
    }

    [Fact]
    public void ACopyIsBuiltWhileItsCountRequirementAllowsIt()
    {
        City(3, (1, TOWN_HALL, 3));
        var first = BuildingConstructability.Get(4, FARM, 1, false);
        Assert.True(first.available);
        // With no Farm on any land, the built count is 0 and level 1 of requirement 102 allows one
        // copy.
        Assert.Equal((0, 1), (first.currentBuiltCount, first.maxBuiltCount));

        City(3, (1, TOWN_HALL, 3), (2, FARM, 1));
        var second = BuildingConstructability.Get(4, FARM, 1, false);
        Assert.False(second.available);
        Assert.True(second.visible);
        // With one Farm built and 201 at 3, the second copy is still shown but refused. The
        // message names the prerequisite that is missing.
        Assert.Equal("Requirement 201 lvl 4", second.countFailureMessage);

        City(4, (1, TOWN_HALL, 4), (2, FARM, 1));
        Assert.True(BuildingConstructability.Get(4, FARM, 1, false).available);
        City(4, (1, TOWN_HALL, 4), (2, FARM, 1), (3, FARM, 1));
        var third = BuildingConstructability.Get(4, FARM, 1, false);
        // A third copy would need level 3 of requirement 102, which does not exist, so it is
        // hidden as well as refused.
        Assert.False(third.available || third.visible);
    }

    [Fact]
    public void ALevelIsGatedByItsLevelRequirementAndTheTownHallByItsLand()
    {
        City(3, (2, FARM, 1));
        Assert.False(BuildingConstructability.Get(2, FARM, 2, false).available);
        // The Farm has stats only for levels 1 and 2, so level 3 counts as past the maximum.
        Assert.True(BuildingConstructability.Get(2, FARM, 3, false).atMaxLevel);
        City(4, (2, FARM, 1));
        Assert.True(BuildingConstructability.Get(2, FARM, 2, false).available);

        Assert.False(BuildingConstructability.Get(4, TOWN_HALL, 1, false).available);
        Assert.True(BuildingConstructability.Get(1, TOWN_HALL, 1, false).available);
    }

    [Fact]
    public void OnlyAStandingBuildingOtherThanTheTownHallCanBeKnockedDown()
    {
        // The Farm on land 3 stands at level 0, and land 4 holds nothing at all.
        City(3, (1, TOWN_HALL, 1), (2, FARM, 2), (3, FARM, 0));
        Assert.True(BuildingDestructability.Get(2).available);
        Assert.False(BuildingDestructability.Get(1).available);
        Assert.False(BuildingDestructability.Get(3).available);
        Assert.False(BuildingDestructability.Get(4).available);
    }
}
