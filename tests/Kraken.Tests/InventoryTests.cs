using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

/// <summary>Job 26: the inventory's items used and bought, through the Player against the server stand-in.</summary>
public class InventoryTests
{
    const string Aldric = "aldric-refresh-token";

    /// <summary>
    /// Regex.Escape makes the dots, slashes and spaces of a logged request match literally. The
    /// count is of non-overlapping occurrences.
    /// </summary>
    static int Count(string log, string text) => Regex.Matches(log, Regex.Escape(text)).Count;

    [Fact]
    public void UsesTokensAShieldASpeedupAndATeleportAndNoMoreThanAreHeld()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "wait 1",
            // Three sacks of gold are held: the fourth is refused by the amount's plus button.
            "press goldMeter", "until \"Sack of Gold\" 15", "press Use", "until \"usedText\" 15",
            "press increaseButton", "press increaseButton", "press increaseButton", "list", "press InventoryStackModalController/useButton", "wait 1",
            "press InventoryTab(Clone)/tab#2", "wait 1", "press Use", "until \"usedText\" 15", "press InventoryStackModalController/useButton", "wait 1", "back",
            // The 8 hour shield goes up; another is bought with jewels.
            "press Shield", "wait 1", "press Use", "wait 1", "press Shield", "wait 1", "press Buy", "until \"pointsCostText\" 15",
            "press InventoryPointsPurchaseModalController/buyButton", "wait 1", "list", "back",
            // The 15 minute speedup finishes the Barracks' 10 minute upgrade.
            "tap Land 3", "press Upgrade", "until \"Upgrade To Level 2?\" 15", "press upgradeButton", "wait 1", "tap Land 3",
            "press upgradeSpeedupButton", "until \"15 Minute Speedup\" 15", "press Use#2", "wait 2", "show LandStore.Instance.lands",
            // The teleport moves the city to a free place of the realm.
            "call RealmButtonController.OnClick", "until \"PinBar/xText\" 20", "wait 1", "press locateButton", "type xInput 27", "type yInput 50",
            "press Search", "wait 2", "tap", "wait 1", "press teleportButton", "wait 1", "press Use", "wait 2",
            "show RealmStore.Instance.UserCitySite", "show ItemStore.Instance.userItems", "show BankStore.Instance.bankAccountAmounts", "quit");
        var log = session.ServerLog;
        // The fourth press of the plus button is reported as an error, since the button is no
        // longer interactable at three of three.
        Assert.Contains("error: increaseButton is not interactable", output);
        Assert.Contains("usedText: \"3/3\"", output);
        Assert.Contains("headerPrefab(Clone)/label: \"Expires in\"", output);
        // Land 3 is at level 2 with no construction pending, so the 15 minute speedup finished the
        // 10 minute upgrade.
        Assert.Contains("\"3\":{\"userBuilding\":{\"levelRegenUnitId\":3,\"level\":2},\"construction\":null", output);
        Assert.Matches("UserCitySite = .*\"x\":27,\"y\":50", output);
        Assert.Matches("userItems = \\{\"301\":\\{\"count\":2,.*\"312\":\\{\"count\":1,.*\"2871\":\\{\"count\":1,", output);
        // Only the last userItems dump is searched, so an item used up by the end must be missing
        // there even if earlier dumps list it.
        Assert.DoesNotContain("\"311\":{", output.Substring(output.LastIndexOf("userItems = ")));
        Assert.Contains("bankAccountAmounts = {\"2\":100}", output);
        // One token use is counted per press of the stack modal's use button, and the three sacks
        // of gold go in one press.
        Assert.Equal(2, Count(log, "POST game/resource/use_resource_tokens/ 200"));
        Assert.Contains("POST game/world/apply_instant_spell 200", log);
        Assert.Contains("POST game/points/buy_item/ 200", log);
        Assert.Contains("POST game/city/speedup_building_construction_token/ 200", log);
        Assert.Contains("POST game/world/send_user_casting_march 200", log);
    }

    [Fact]
    public void ItemsAreReadAsTheirKindListedByKindInOrderAndGoneWhenNoneAreLeft()
    {
        StoreTests.Application();
        // Types as this test reads them: 1 is a speedup token, 2 a resource token, and 9 still
        // parses as a plain inventory item.
        var tree = JsonConvert.DeserializeObject<TechTree>(@"{ ""items"": {
            ""1"": { ""id"": 1, ""type"": 1, ""sortType"": 1, ""value"": 900 },
            ""2"": { ""id"": 2, ""type"": 1, ""sortType"": 1, ""value"": 300 },
            ""3"": { ""id"": 3, ""type"": 2, ""value"": 500, ""resourceId"": 2 },
            ""4"": { ""id"": 4, ""type"": 2, ""value"": 500, ""resourceId"": 1 },
            ""5"": { ""id"": 5, ""type"": 9, ""value"": 1 } } }");
        Singleton<TechTreeStore>.Instance = new TechTreeStore();
        Singleton<TechTreeStore>.Instance.UpdateTechTree(tree);
        Assert.IsType<InventoryCounterUnit>(tree.items[5]);
        // Item 3's resourceId of 2 reads as FOOD.
        Assert.Equal(ResourceType.FOOD, Assert.IsType<ResourceTokenCounterUnit>(tree.items[3]).ResourceType);

        var items = Singleton<ItemStore>.Instance = new ItemStore();
        items.OnUserItemsUpdate(new Dictionary<int, UserCounterUnit> { [1] = new UserCounterUnit { count = 2 }, [3] = new UserCounterUnit { count = 1 } });
        // Updates merge: a count of 0 removes item 1, while item 3, absent from this update, keeps
        // its count of 1.
        items.OnUserItemsUpdate(new Dictionary<int, UserCounterUnit> { [1] = new UserCounterUnit { count = 0 } });
        Assert.Equal((0, 1), (items.GetOwnedCount(1), items.GetOwnedCount(3)));
        Assert.Equal(new[] { 3 }, items.userItems.Keys);

        // The speedups come from the tech tree, not from the items owned: item 1 is no longer held
        // and item 2 never was, yet both are listed.
        var speedups = items.GetItemsOfType<InventoryCounterUnit>(CounterUnitType.SpeedupToken);
        speedups.Sort(new InventoryCounterUnitComparer());
        // Worked: with both at sortType 1, item 2 (value 300) sorts ahead of item 1 (value 900).
        Assert.Equal(new[] { 2, 1 }, speedups.Select(s => s.id));
        // The predicate keeps item 3 and drops item 4, whose resourceId of 1 is not FOOD.
        Assert.Equal(new[] { 3 }, items.GetItemsOfType<ResourceTokenCounterUnit>(CounterUnitType.ResourceToken, unit => unit.ResourceType == ResourceType.FOOD).Select(s => s.id));
    }
}
