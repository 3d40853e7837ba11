using UnityEngine;
using Xunit;

/// <summary>Jobs 16 and 17: the dragon spire's dragons and their relics, through the Player against the server stand-in.</summary>
public class DragonTests
{
    const string Aldric = "aldric-refresh-token";

    [Fact]
    public void HatchesFeedsRanksAndEvolvesTheDragonsAndRefusesAFeedWithNoFood()
    {
        using var session = new Session();
        // Each until holds the script until its text is seen, within the given seconds, so the
        // next press acts on the dialog that text belongs to.
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "press Dragons",
            "until \"TAP TO SUMMON!\" 15",
            "press hatchButton",
            "until \"/100\" 15",
            // Nothing chosen to eat: the dialog refuses the feed.
            "press feedingToggle",
            "press feedButton",
            "until \"No food amount selected\" 15",
            "press OK",
            "press increaseButton",
            "press increaseButton",
            "press increaseButton#2",
            "press feedButton",
            "until \"Lv 2\" 15",
            // A rank completed by its poll, then one finished with jewels.
            "press statsToggle",
            "press rankButton",
            "until \"Power up to Tide Drake\" 15",
            "press rankUpConfirmButton",
            "until \"Rank 2\" 15",
            "press rankButton",
            "until \"Power up to Tide Wyrm\" 15",
            "press rankUpConfirmButton",
            "until \"10m\" 15",
            "press rankSpeedupButton",
            "until \"for 10 jewels\" 15",
            "press actionButton",
            "until \"Rank 3\" 15",
            // Evolving: a speedup token from the inventory, then jewels for the rest.
            "press relicToggle",
            "press evolveButton",
            "until \"Evolve to Torrent\" 15",
            "press tierUpConfirmButton",
            "until \"10m\" 15",
            "press evolveSpeedupButton",
            "until \"Own: <b>2</b>\" 15",
            "call InventoryItemController.Use",
            "call InventoryStackModalController.Use",
            "until \"Own: <b>1</b>\" 15",
            "press SpeedupInventory(Clone)/speedupButton",
            "until \"for 5 jewels\" 15",
            "press actionButton",
            "wait 1",
            // The other dragon eats the roast boar left.
            "press feedingToggle",
            "press DragonSpireDialogController/nextButton",
            "until \"Hatchling\" 15",
            "press increaseButton#2",
            "press feedButton",
            "until \"Lv 2\" 15",
            "show HeroStore.Instance.userHeroes",
            "show BankStore.Instance.bankAccountAmounts",
            "objects CityDragonController",
            "quit");
        var log = session.ServerLog;
        Assert.Contains("seen: No food amount selected", output);
        // One dragon is still tier 1 rank 1 and was only fed. The other reached rank 3 and tier 2
        // from the two rank ups and the evolve.
        Assert.Matches("\"heroType\":1,\"heroTier\":1,\"heroRank\":1,\"level\":2,\"experience\":150,", output);
        Assert.Matches("\"heroType\":2,\"heroTier\":2,\"heroRank\":3,\"level\":2,\"experience\":230,", output);
        Assert.Contains("bankAccountAmounts = {\"2\":135}", output);
        Assert.Contains("Dragon_Tide_City(Clone)", output);
        // One hire for the one hatch. The refused feed adds no successful feed, so the two counted
        // are the two made with food chosen.
        Assert.Equal(1, CityTests.Count(log, "POST game/hero/hire/ 200"));
        Assert.Equal(2, CityTests.Count(log, "POST game/hero/feed_v2/ 200"));
        Assert.Equal(2, CityTests.Count(log, "POST game/hero/rank_up/ 200"));
        Assert.Contains("POST game/hero/gamestate/ 200", log);
        Assert.Contains("POST game/hero/speedup_rank_up/ 200", log);
        Assert.Contains("POST game/hero/tier_up/ 200", log);
        // Both kinds of evolve speedup are logged: the one paid with a token and the one paid in
        // jewels.
        Assert.Contains("POST game/hero/speedup_tier_up_with_tokens/ 200", log);
        Assert.Contains("POST game/hero/speedup_tier_up/ 200", log);
    }

    [Fact]
    public void BreaksAndCraftsTwoRelicsOnTheirTimersEquipsThemAndRefusesACraftWithoutMaterials()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "press Dragons",
            "until \"TAP TO SUMMON!\" 15",
            "press DragonSpireDialogController/nextButton",
            "press relicToggle",
            "until \"CRAFT\" 15",
            // The Ember Scale: three Ember Shards are needed, one is owned; the Ember Crown breaks into it.
            "press relicLayout/poolableObject(Clone)#1",
            "until \"Ember Crown\" 15",
            "press equippableRelicPrefab(Clone)/button",
            "until \"enough materials\" 15",
            "press OK",
            "press breakButton",
            "until \"Before you break\" 15",
            "press Continue",
            "until \"EQUIP\" 15",
            "press equippableRelicPrefab(Clone)/button",
            "wait 1",
            // The Tide Pearl, crafted from two Pearl Shards.
            "press relicLayout/poolableObject(Clone)#2",
            "until \"Tide Pearl\" 15",
            "press equippableRelicPrefab(Clone)/button",
            "until \"EQUIP\" 15",
            "press equippableRelicPrefab(Clone)/button",
            "wait 1",
            "show HeroStore.Instance.userHeroes",
            "show ItemStore.Instance.userItems",
            "show EquipmentStore.Instance.crafts",
            "quit");
        var log = session.ServerLog;
        Assert.Contains("seen: enough materials", output);
        Assert.Contains("\"relicsFilled\":3", output);
        // Items used up leave userItems entirely, since the item store drops an entry whose count
        // reaches zero, as InventoryTests shows.
        Assert.DoesNotContain("\"521\":", output);
        Assert.DoesNotContain("\"512\":", output);
        Assert.Contains("\"511\":{\"count\":1", output);
        // An empty crafts map shows that both relic crafts have finished.
        Assert.Contains("crafts = {}", output);
        // The craft refused for lack of materials adds no successful request, so the two crafts
        // counted are the Ember Scale and the Tide Pearl.
        Assert.Equal(2, CityTests.Count(log, "POST game/item/craft_relic/ 200"));
        Assert.Contains("POST game/poll/equipment/ 200", log);
        Assert.Equal(2, CityTests.Count(log, "POST game/hero/equip_relic/ 200"));
    }
}

/// <summary>
/// The rules the dragons and relics rest on: the level a dragon's experience reaches on its curve, a recipe's
/// ingredients against the items owned, items read as the class of their kind, and a relic slot's state from the
/// items owned and the dragon's level.
/// </summary>
// The application and stores are the game's singletons: tests that set them run one at a time.
[Collection("Game stores")]
public class DragonRulesTests
{
    /// <summary>
    /// A curve level that needs the given experience.
    /// </summary>
    static HeroLevelCurveItem Needs(long experience) => new HeroLevelCurveItem { experienceRequired = experience };

    [Fact]
    public void ADragonsLevelIsTheHighestItsExperienceReachesAndTheNextIsItsGoal()
    {
        // The levels are inserted out of order, so the lookup cannot rely on the dictionary's
        // order.
        var curve = new HeroLevelCurve { levels = new Dictionary<int, HeroLevelCurveItem> { [3] = Needs(300), [1] = Needs(0), [2] = Needs(100) } };
        // Worked: 150 is at least level 2's 100 and below level 3's 300, giving lower 2 and upper
        // 3.
        var range = curve.GetLevelRangeForExperience(150);
        Assert.Equal((2, 100L, 3, 300L), (range.lowerId, range.lowerLevel.experienceRequired, range.upperId, range.upperLevel.experienceRequired));
        // A threshold counts as reached: 100 gives level 2, while 99 stays at level 1.
        Assert.Equal(2, curve.GetLevelRangeForExperience(100).lowerId);
        Assert.Equal(1, curve.GetLevelRangeForExperience(99).lowerId);
        // Past the top level, the upper id is one more than the highest, with no level object
        // behind it.
        var top = curve.GetLevelRangeForExperience(5000);
        Assert.Equal((3, 4), (top.lowerId, top.upperId));
        Assert.Null(top.upperLevel);
        // When even the first level needs more than the experience held, the lower side is id 0
        // with no level object.
        var late = new HeroLevelCurve { levels = new Dictionary<int, HeroLevelCurveItem> { [1] = Needs(50) } }.GetLevelRangeForExperience(10);
        Assert.Null(late.lowerLevel);
        Assert.Equal(0, late.lowerId);
    }

    /// <summary>
    /// ToDictionary throws on a repeated id, so each item id may appear only once.
    /// </summary>
    static Dictionary<int, UserCounterUnit> Owned(params (int id, int count)[] items) =>
        items.ToDictionary(i => i.id, i => new UserCounterUnit { counterUnitId = i.id, count = i.count });

    [Fact]
    public void ARecipeNeedsEachIngredientTimesItsCountLessWhatIsSetAside()
    {
        var recipe = new CounterUnitConversion
        {
            inputCounterUnits = new List<CounterUnitConversionItem> { new CounterUnitConversionItem { counterUnitId = 511, count = 3 }, new CounterUnitConversionItem { counterUnitId = 512, count = 1 } },
        };
        var owned = Owned((511, 6), (512, 2));
        // With a count of 2 the recipe needs 6 of 511 and 2 of 512, exactly what is owned. A count
        // of 3 would need 9 and 3.
        Assert.True(recipe.IsSatisfied(owned, null, 2, false));
        Assert.False(recipe.IsSatisfied(owned, null, 3, false));
        // Setting 4 of the 511 aside leaves 2, under the 3 that one count needs.
        Assert.False(recipe.IsSatisfied(owned, new Dictionary<int, int> { [511] = 4 }, 1, false));
        // An ingredient that is not owned at all fails the recipe.
        Assert.False(recipe.IsSatisfied(Owned((511, 6)), null, 1, false));
    }

    /// <summary>
    /// The type field picks the class each item is read as: 6 is food, 7 a relic and 1 an inventory
    /// item, as the test below checks.
    /// </summary>
    const string Items = @"{
        ""601"": { ""id"": 601, ""name"": ""Salted Fish"", ""type"": 6, ""value"": 40, ""biome"": 2 },
        ""501"": { ""id"": 501, ""name"": ""Ember Scale"", ""type"": 7, ""stars"": 2, ""conversionMap"": { ""4"": { ""inputCounterUnits"": [{ ""counterUnitId"": 511, ""count"": 3 }] } } },
        ""511"": { ""id"": 511, ""name"": ""Ember Shard"", ""type"": 7 },
        ""301"": { ""id"": 301, ""name"": ""5 Minute Speedup"", ""type"": 1, ""value"": 300 } }";

    [Fact]
    public void AnItemIsReadAsTheClassOfItsKind()
    {
        var items = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<int, CounterUnit>>(Items);
        var food = Assert.IsType<DragonFoodCounterUnit>(items[601]);
        Assert.Equal((40, 2), (food.value, food.biome));
        var relic = Assert.IsType<RelicCounterUnit>(items[501]);
        // The conversion keyed "4" comes back in CraftMap under 4, with its id set to that key.
        Assert.Equal(4, relic.CraftMap[4].id);
        // 511 gives no stars in the JSON and reads as 1.
        Assert.Equal(1, ((RelicCounterUnit)items[511]).stars);
        Assert.Equal(300, Assert.IsType<InventoryCounterUnit>(items[301]).value);
    }

    /// <summary>The stores as the game holds them: these items in the tech tree and these owned.</summary>
    static void Stores(params (int id, int count)[] owned)
    {
        var application = new GameObject("KrakenApplication");
        application.SetActive(false);
        var kraken = application.AddComponent<KrakenApplication>();
        SingletonBehaviour<BaseApplication>.Instance = kraken;
        typeof(BaseApplication).GetProperty("remoteClient").SetValue(kraken, new BestHttpRemoteClient(new RemoteClientConfiguration(), false));
        var tree = new TechTree { items = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<int, CounterUnit>>(Items) };
        Singleton<TechTreeStore>.Instance = new TechTreeStore();
        Singleton<TechTreeStore>.Instance.UpdateTechTree(tree);
        // OnUserItemsUpdate merges into what the store holds, so a new ItemStore is made on each
        // call. A slot built afterwards sees only the items passed in.
        Singleton<ItemStore>.Instance = new ItemStore();
        Singleton<ItemStore>.Instance.OnUserItemsUpdate(Owned(owned));
    }

    /// <summary>
    /// A dragon of the given level and relicsFilled, against slot 2, which holds relic 501 and
    /// needs level 2. The hero's other values stay fixed.
    /// </summary>
    static DragonRelic.State Slot(int level, int relicsFilled = 0) =>
        new DragonRelic(new UserHero(1, 1, 1, level, true, 0, 0, null, 0, 0, null, relicsFilled, null, null, false, 1), new HeroTierRelicSlot { slotId = 2, relicId = 501, levelRequired = 2 }).state;

    [Fact]
    public void ARelicSlotOffersWhatTheItemsOwnedAndTheDragonsLevelAllow()
    {
        // Two Ember Shards are fewer than the three the relic's recipe needs, so even at level 2
        // the slot is unowned.
        Stores((511, 2));
        Assert.Equal(DragonRelic.State.UNOWNED, Slot(2));
        Stores((511, 3));
        // Three shards make the relic craftable, but level 1 is below the slot's required level 2.
        Assert.Equal(DragonRelic.State.CRAFTABLE_REQ_NOT_MET, Slot(1));
        Assert.Equal(DragonRelic.State.CRAFTABLE, Slot(2));
        Stores((501, 1));
        // With the relic itself owned, level 1 cannot equip it and level 2 can. A relicsFilled of
        // 2 makes the slot read as equipped.
        Assert.Equal(DragonRelic.State.UNEQUIPABLE, Slot(1));
        Assert.Equal(DragonRelic.State.OWNED, Slot(2));
        Assert.Equal(DragonRelic.State.EQUIPPED, Slot(2, 2));
    }
}
