using System.Text.RegularExpressions;
using Xunit;

/// <summary>Jobs 16 and 17: the dragon spire's dragons and their relics, through the Player against the server stand-in.</summary>
public class DragonTests
{
    const string Aldric = "aldric-refresh-token";

    static int Count(string log, string text) => Regex.Matches(log, Regex.Escape(text)).Count;

    [Fact]
    public void HatchesFeedsRanksAndEvolvesTheDragonsAndRefusesAFeedWithNoFood()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "press Dragons",
            "until \"TAP TO SUMMON!\" 5",
            "press hatchButton",
            "until \"/100\" 8",
            // Nothing chosen to eat: the dialog refuses the feed.
            "press feedingToggle",
            "press feedButton",
            "until \"No food amount selected\" 3",
            "press OK",
            "press increaseButton",
            "press increaseButton",
            "press increaseButton#2",
            "press feedButton",
            "until \"Lv 2\" 3",
            // A rank completed by its poll, then one finished with jewels.
            "press statsToggle",
            "press rankButton",
            "until \"Power up to Tide Drake\" 3",
            "press rankUpConfirmButton",
            "until \"Rank 2\" 8",
            "press rankButton",
            "until \"Power up to Tide Wyrm\" 3",
            "press rankUpConfirmButton",
            "until \"10m\" 3",
            "press rankSpeedupButton",
            "until \"for 10 jewels\" 3",
            "press actionButton",
            "until \"Rank 3\" 3",
            // Evolving: a speedup token from the inventory, then jewels for the rest.
            "press relicToggle",
            "press evolveButton",
            "until \"Evolve to Torrent\" 3",
            "press tierUpConfirmButton",
            "until \"10m\" 3",
            "press evolveSpeedupButton",
            "until \"Own: <b>2</b>\" 3",
            "call InventoryItemController.Use",
            "call InventoryStackModalController.Use",
            "until \"Own: <b>1</b>\" 3",
            "press SpeedupInventory(Clone)/speedupButton",
            "until \"for 5 jewels\" 3",
            "press actionButton",
            "wait 1",
            // The other dragon eats the roast boar left.
            "press feedingToggle",
            "press DragonSpireDialogController/nextButton",
            "until \"Hatchling\" 3",
            "press increaseButton#2",
            "press feedButton",
            "until \"Lv 2\" 3",
            "show HeroStore.Instance.userHeroes",
            "show BankStore.Instance.bankAccountAmounts",
            "objects CityDragonController",
            "quit");
        var log = session.ServerLog;
        Assert.Contains("seen: No food amount selected", output);
        Assert.Matches("\"heroType\":1,\"heroTier\":1,\"heroRank\":1,\"level\":2,\"experience\":150,", output);
        Assert.Matches("\"heroType\":2,\"heroTier\":2,\"heroRank\":3,\"level\":2,\"experience\":230,", output);
        Assert.Contains("bankAccountAmounts = {\"2\":135}", output);
        Assert.Contains("Dragon_Tide_City(Clone)", output);
        Assert.Equal(1, Count(log, "POST game/hero/hire/ 200"));
        Assert.Equal(2, Count(log, "POST game/hero/feed_v2/ 200"));
        Assert.Equal(2, Count(log, "POST game/hero/rank_up/ 200"));
        Assert.Contains("POST game/hero/gamestate/ 200", log);
        Assert.Contains("POST game/hero/speedup_rank_up/ 200", log);
        Assert.Contains("POST game/hero/tier_up/ 200", log);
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
            "until \"TAP TO SUMMON!\" 5",
            "press DragonSpireDialogController/nextButton",
            "press relicToggle",
            "until \"CRAFT\" 3",
            // The Ember Scale: three Ember Shards are needed, one is owned; the Ember Crown breaks into it.
            "press poolableObject(Clone)#1",
            "until \"Ember Crown\" 3",
            "press equippableRelicPrefab(Clone)/button",
            "until \"enough materials\" 3",
            "press OK",
            "press breakButton",
            "until \"Before you break\" 3",
            "press Continue",
            "until \"EQUIP\" 8",
            "press equippableRelicPrefab(Clone)/button",
            "wait 1",
            // The Tide Pearl, crafted from two Pearl Shards.
            "press poolableObject(Clone)#2",
            "until \"Tide Pearl\" 3",
            "press equippableRelicPrefab(Clone)/button",
            "until \"EQUIP\" 8",
            "press equippableRelicPrefab(Clone)/button",
            "wait 1",
            "show HeroStore.Instance.userHeroes",
            "show ItemStore.Instance.userItems",
            "show EquipmentStore.Instance.crafts",
            "quit");
        var log = session.ServerLog;
        Assert.Contains("seen: enough materials", output);
        Assert.Contains("\"relicsFilled\":3", output);
        Assert.DoesNotContain("\"521\":", output);
        Assert.DoesNotContain("\"512\":", output);
        Assert.Contains("\"511\":{\"count\":1", output);
        Assert.Contains("crafts = {}", output);
        Assert.Equal(2, Count(log, "POST game/item/craft_relic/ 200"));
        Assert.Contains("POST game/poll/equipment/ 200", log);
        Assert.Equal(2, Count(log, "POST game/hero/equip_relic/ 200"));
    }
}
