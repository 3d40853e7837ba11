using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Jobs 25 and 21: the store and the personal chests, through the Player against the server stand-in.</summary>
public class StoreTests
{
    const string Aldric = "aldric-refresh-token";

    static int Count(string log, string text) => Regex.Matches(log, Regex.Escape(text)).Count;

    /// <summary>
    /// A chest bought from its tile: its contents, the price paid and its rewards revealed one by one by presses (the
    /// chest's animation emits one each), the last one listed.
    /// </summary>
    static string[] Buy(string tile, string title, int rewards, string last)
    {
        var commands = new List<string> { "press " + tile, $"until \"{title}\" 15", "press pointsBuyButton", "until \"chestPlacement/UI_Chest_\" 15" };
        for (int left = rewards - 1; left >= 0; left--)
        {
            commands.AddRange(new[] { "press ChestRevealModalController", $"until \"itemsRemainingText: \"{left}\"\" 15" });
        }
        commands.AddRange(new[] { $"until \"rewardDetailsReveal/titleText: \"{last}\"\" 15", "list", "press ChestRevealModalController", "wait 1" });
        return commands.ToArray();
    }

    [Fact]
    public void BuysTwoChestsRefusesOneItCannotPayAndTheUnpaidJewelPack()
    {
        using var session = new Session();
        var commands = new List<string> { "until \"CityBuilding_1_3\" 60", "wait 1", "press Shop", "wait 1", "press chestTab/tab" };
        commands.AddRange(Buy("Wooden", "Wooden Chest", 2, "Food"));
        commands.AddRange(Buy("Iron", "Iron Chest", 2, "Shield Charge 8hr"));
        commands.AddRange(new[]
        {
            // The jewels are spent: the Kraken Chest is refused on the client, which offers the jewel packs.
            "press Kraken", "until \"Kraken Chest\" 15", "press pointsBuyButton", "until \"Not enough Jewels!\" 15", "press Continue",
            "until \"Pouch of Jewels\" 15", "press Pouch of Jewels", "wait 1", "press backButton",
            // A jewel speedup with no jewels left opens the jewel store's modal, and it the store's jewel tab.
            "tap Land 3", "press Upgrade", "until \"Upgrade To Level 2?\" 15", "press upgradeButton", "wait 1", "tap Land 3",
            "press upgradeSpeedupButton", "until \"Upgrading Barracks\" 15", "press SpeedupInventory(Clone)/speedupButton",
            "until \"for 10 jewels\" 15", "press actionButton", "until \"Not Enough Jewels\" 15", "press storeButton", "wait 1", "list",
            "show BankStore.Instance.bankAccountAmounts", "show ItemStore.Instance.userItems", "quit",
        });
        var output = session.PlayAs(Aldric, commands.ToArray());
        var log = session.ServerLog;
        Assert.Contains("rewardDetailsReveal/countText: \"+200\"", output);
        Assert.Contains("rewardDetailsReveal/titleText: \"Shield Charge 8hr\"", output);
        Assert.Contains("seen: Not enough Jewels!", output);
        Assert.Contains("store did not complete jewels_pouch", output);
        Assert.Contains("seen: Not Enough Jewels", output);
        Assert.Contains("jewelTab/tab [toggle on]", output);
        Assert.Contains("bankAccountAmounts = {\"2\":0}", output);
        Assert.Contains("\"302\":{\"count\":3,", output);
        Assert.Contains("\"2871\":{\"count\":2,", output);
        Assert.Equal(2, Count(log, "POST game/purchase/buy_local_store_product/ 200"));
        Assert.DoesNotContain("purchase_product", log);
        Assert.DoesNotContain("speedup_building_construction/", log);
    }

    [Fact]
    public void AChestUnlocksUntilItsTimeIsUpAndTheLockedOneWaits()
    {
        using var session = new Session();
        // The data's unlocking ends 20 seconds after the server's start: the city is reached before, and the wait ends after.
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "show ChestStore.Instance.unlockings",
            "show TimerTrackingController.Instance.timers",
            "until \"CityBuilding_7_1(Clone)/unlockingParticles [particles playing]\" 15",
            "wait 28",
            "show ChestStore.Instance.unlockings",
            "show ChestStore.Instance.chests",
            "show TimerTrackingController.Instance.timers",
            "record CityBuilding_7",
            "quit");
        Assert.Matches("unlockings = \\{\"11\":\\{\"rewardContainerInstanceId\":11", output);
        Assert.Contains("\"Unlocking\":{\"rewardContainerInstanceId\":11", output);
        Assert.Contains("unlockings = {}", output);
        // The treasure smith's effect plays while the chest unlocks, and stops once it is done.
        Assert.Contains("seen: CityBuilding_7_1(Clone)/unlockingParticles [particles playing]", output);
        Assert.Contains("CityBuilding_7_1(Clone)/unlockingParticles [particles stopped]", output.Split("> record")[1]);
        Assert.Contains("chests = {\"11\":{\"instanceId\":11,\"rewardContainerId\":1,\"state\":2", output);
        Assert.Equal(1, Count(session.ServerLog, "POST game/poll/unlocking/ 200"));
    }

    /// <summary>The application object with the remote client whose response hooks the stores join.</summary>
    internal static void Application()
    {
        var holder = new GameObject("KrakenApplication");
        holder.SetActive(false);
        var application = holder.AddComponent<KrakenApplication>();
        SingletonBehaviour<BaseApplication>.Instance = application;
        typeof(BaseApplication).GetProperty("remoteClient").SetValue(application, new BestHttpRemoteClient(new RemoteClientConfiguration(), false));
    }

    [Fact]
    public void OnlyAChestThatIsNotCollectableCountsAsLockedAndOneUnlocksAtATime()
    {
        Application();
        var store = Singleton<ChestStore>.Instance = new ChestStore();
        UserRewardContainer Chest(int id, UserRewardContainer.State? state, int count = 1) => new UserRewardContainer { instanceId = id, rewardContainerId = 1, state = state, count = count };

        store.OnRewardContainersUpdate(new List<UserRewardContainer> { Chest(1, null), Chest(2, UserRewardContainer.State.LOCKED), Chest(3, UserRewardContainer.State.COLLECTABLE), Chest(4, UserRewardContainer.State.LOCKED, 0) });
        store.OnUnlockingsUpdate(new List<Unlocking> { new Unlocking { rewardContainerInstanceId = 1 } });
        Assert.Equal(new[] { 1, 2, 3 }, store.chests.Keys.OrderBy(k => k));
        Assert.Equal(new[] { 1, 2 }, store.lockedChests.Keys.OrderBy(k => k));
        Assert.False(ChestService.UnlockingAvailable());

        store.OnUnlockingsUpdate(new List<Unlocking>());
        Assert.True(ChestService.UnlockingAvailable());
        store.OnRewardContainersUpdate(new List<UserRewardContainer> { Chest(1, UserRewardContainer.State.COLLECTABLE) });
        Assert.False(ChestService.UnlockingAvailable());
    }
}
