/*
 * Checks research, troop training and troop healing end to end, then checks the troop store's
 * rules and the energy refill directly. The end-to-end tests match the transcript and use Count on
 * the server log to pin how many times each call succeeded. The rule tests first build a disabled
 * application object that holds a remote client. They then feed hand-built updates to a fresh
 * store, or hand-built energy values, and compare what comes out.
 */
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Jobs 9 to 11: research, troop training and troop healing, through the Player against the server stand-in.</summary>
public class TroopTests
{
    const string Aldric = "aldric-refresh-token";

    /// <summary>
    /// Regex.Escape makes the text match literally, so a line such as "POST
    /// game/purchase/buy_troops/ 200" is counted as written. Matches do not overlap.
    /// </summary>
    static int Count(string log, string text) => Regex.Matches(log, Regex.Escape(text)).Count;

    [Fact]
    public void ResearchesTwoLevelsTheSecondOfferingToFinishTheFirst()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "wait 1",
            "press researchMenuButton",
            "until \"Military\" 15",
            "press viewButton",
            "until \"Spearmen strike harder.\" 15",
            "press researchButton",
            "wait 2",
            // While Spearmen level 2 (ten minutes) runs, Masonry, reached from the University on the city's far land,
            // offers to finish it first, for 10 jewels.
            "back",
            "back",
            "tap Land 11",
            "press Research",
            "until \"Military\" 15",
            "press viewButton#3",
            "until \"Masonry\" 15",
            "press researchButton",
            "until \"Finish Spearmen 2 now?\" 15",
            "press timerButton",
            "until \"Researching Spearmen Lv. 2\" 15",
            "press SpeedupInventory(Clone)/speedupButton",
            "until \"for 10 jewels\" 15",
            "press actionButton",
            "wait 2",
            "press researchButton",
            "wait 7",
            "show RequirementStore.Instance.userRequirements",
            "show BankStore.Instance.bankAccountAmounts",
            "list",
            "quit");
        var log = session.ServerLog;
        Assert.Contains("\"301\":{\"requirementId\":301,\"level\":2", output);
        Assert.Contains("\"302\":{\"requirementId\":302,\"level\":1", output);
        Assert.Contains("bankAccountAmounts = {\"2\":140}", output);
        Assert.Contains("ResearchTreeDialogController/levelText: \"Level 1/1\"", output);
        // Two purchases go through: Spearmen level 2 and Masonry. The 10-jewel finish is a
        // separate call, made exactly once.
        Assert.Equal(2, Count(log, "POST game/purchase/buy_research/ 200"));
        Assert.Equal(1, Count(log, "POST game/points/buy_research_speedup/ 200"));
        Assert.Contains("POST game/poll/research/ 200", log);
    }

    [Fact]
    public void TrainsOneTroopThenTenFinishedWithJewels()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "wait 1",
            "tap Land 3",
            "press Train",
            "until \"Train Spearman: \" 15",
            // The slider is set to the most that can be trained once the dialog has its troop.
            "until \"trainingCountText: \"30\"\" 15",
            "type sliderMenu/slider 1",
            "press trainButton",
            "until \"Spearman: 1 trained\" 15",
            "show TroopStore.Instance.cityTroops",
            "type sliderMenu/slider 10",
            "press trainButton",
            "wait 2",
            "press speedupButton",
            "until \"Training 10 tier 1 Spearman\" 15",
            "press SpeedupInventory(Clone)/speedupButton",
            "until \"Finish training 10 Troops\" 15",
            "press actionButton",
            "wait 2",
            "show TroopStore.Instance.cityTroops",
            "show BankStore.Instance.bankAccountAmounts",
            "quit");
        var log = session.ServerLog;
        Assert.Contains("seen: Spearman: 1 trained", output);
        // One Spearman is trained on top of 100, which gives 101. The ten finished with jewels
        // then make 111.
        Assert.Contains("cityTroops = {\"1\":101}", output);
        Assert.Contains("cityTroops = {\"1\":111}", output);
        Assert.Contains("bankAccountAmounts = {\"2\":149}", output);
        Assert.Equal(2, Count(log, "POST game/purchase/buy_troops/ 200"));
        Assert.Contains("POST game/poll/troop_training/ 200", log);
        Assert.Equal(1, Count(log, "POST game/points/buy_troop_training_speedup/ 200"));
    }

    [Fact]
    public void HealsFiveInjuredWithEnergyThenThreeWithResources()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "wait 1",
            "tap Land 10",
            "press Heal",
            "until \"40 injured\" 15",
            // The healing energy (10, a Spearman's attack of 2 a troop) heals five at once.
            "press freeHealButton",
            "until \"35 injured\" 15",
            "type sliderMenu/slider 3",
            "press healButton",
            "until \"Healing Spearman: \" 15",
            "until \"3 troops are healed\" 15",
            "show TroopStore.Instance.cityTroops",
            "show TroopStore.Instance.cityInjuredTroops",
            "show ResourceStore.Instance.userEnergy",
            "quit");
        var log = session.ServerLog;
        Assert.Contains("seen: 3 troops are healed", output);
        // Healing starts with 40 injured. Energy heals 5 (35 left), then resources heal 3 (32
        // left). Home troops rise by 8, to 108.
        Assert.Contains("cityTroops = {\"1\":108}", output);
        Assert.Contains("cityInjuredTroops = {\"1\":32}", output);
        // The five healed with energy leave the energy amount at 0.
        Assert.Contains("userEnergy = {\"2\":{\"energyType\":2,\"amount\":0.0", output);
        Assert.Equal(2, Count(log, "POST game/purchase/heal_troops/ 200"));
        Assert.Contains("POST game/poll/troop_healing/ 200", log);
    }

    /// <summary>
    /// Ulfhild's university stands, but her requirements do not unfold research; her 60 gold can't pay for ten
    /// Spearmen, so the resource store is offered instead.
    /// </summary>
    [Fact]
    public void ResearchWithoutTheUnfoldingAndATrainingNotPaidForAreTurnedAway()
    {
        using var session = new Session();
        // Ulfhild's slider tops out at 6 troops. Asking for 10 must open the resource store, and
        // no buy_troops call may reach the server.
        var output = session.PlayAs("ulfhild-refresh-token",
            "until \"CityBuilding_1_1\" 60",
            "wait 1",
            "tap Land 2",
            "press Research",
            "until \"Cannot Research!\" 15",
            "press continueButton",
            "back",
            "tap Land 3",
            "press Train",
            "until \"Train Spearman: \" 15",
            "until \"trainingCountText: \"6\"\" 15",
            "type sliderMenu/slider 10",
            "press trainButton",
            "until \"Not Enough Resources\" 15",
            "list",
            "quit");
        Assert.Contains("seen: Cannot Research!", output);
        Assert.DoesNotContain("ResearchMenuController", output);
        Assert.Contains("StoreModalController/purchaseButton [button]", output);
        Assert.DoesNotContain("game/purchase/buy_troops", session.ServerLog);
    }
}

/// <summary>
/// The rules training and healing rest on: the troop store's pools (a stale version of them dropped; injured troops,
/// marches and a healing counted in the total) and the healing energy's refill.
/// </summary>
public class TroopRulesTests
{
    /// <summary>
    /// The object is deactivated before KrakenApplication is added, so Unity runs none of its Awake
    /// or OnEnable. The remote client is then set through reflection, and the stores join its
    /// response hooks.
    /// </summary>
    static void Application()
    {
        var application = new UnityEngine.GameObject("KrakenApplication");
        application.SetActive(false);
        var kraken = application.AddComponent<KrakenApplication>();
        SingletonBehaviour<BaseApplication>.Instance = kraken;
        typeof(BaseApplication).GetProperty("remoteClient").SetValue(kraken, new BestHttpRemoteClient(new RemoteClientConfiguration(), false));
    }

    /// <summary>
    /// Builds two pools with the same version. Outer key 0, troop 1, holds the home and injured
    /// amounts. Outer key 1, inner key 7, holds the troops the test counts as marching.
    /// </summary>
    static Dictionary<int, Dictionary<int, UserTroops>> Pools(ulong version, ulong home, ulong injured, ulong marching) => new()
    {
        [0] = new() { [1] = new UserTroops { amount = new() { [1] = home }, injuredAmount = new() { [1] = injured }, version = version } },
        [1] = new() { [7] = new UserTroops { amount = new() { [1] = marching }, injuredAmount = new(), version = version } },
    };

    [Fact]
    public void TheTroopPoolsTakeNoStaleVersionAndCountInjuredMarchingAndHealingTroops()
    {
        Application();
        var store = new TroopStore();
        store.OnUserTroopsUpdate(Pools(2, 100, 40, 20));
        // This version-1 update arrives after version 2 and is dropped, so the city count stays
        // 100 instead of 5.
        store.OnUserTroopsUpdate(Pools(1, 5, 0, 0));
        store.OnTroopHealingUpdate(new TroopHealing { troopId = 1, amount = 5 });
        Assert.Equal(100UL, store.GetCityTroopCount(1));
        Assert.Equal(40UL, store.GetCityInjuredTroopCount());
        // Passing false counts only home and marching troops (120). The default also adds the 40
        // injured and the 5 being healed, for 165.
        Assert.Equal(100UL + 20, store.GetTroopCount(false));
        Assert.Equal(100UL + 40 + 20 + 5, store.GetTroopCount());
        Assert.Equal(100UL + 40 + 20 + 5, store.GetTroopCountForType(1));
        // An update with the same version 2 is taken, so only an older version is dropped.
        store.OnUserTroopsUpdate(Pools(2, 110, 30, 0));
        Assert.Equal(110UL, store.GetCityTroopCount(1));
    }

    [Fact]
    public void EnergyRefillsByItsRateUpToItsCapOnly()
    {
        Application();
        // CurrentServerTimestamp needs a TimeSyncStore instance first.
        Singleton<TimeSyncStore>.Instance = new TimeSyncStore();
        var now = (int)TimeSyncStore.Instance.CurrentServerTimestamp;
        var refilling = new Energy { energyType = 2, amount = 4, cap = 10, rate = 0.5f, lastUpdated = now - 6 };
        // Six seconds at 0.5 a second adds 3 to the stored 4, for 7.
        Assert.Equal(7, refilling.DisplayedAmount);
        // Reaching the cap of 10 needs 3 more at 0.5 a second, which is 6 seconds. The range
        // allows for part of a second already passed.
        Assert.InRange(refilling.TimeToFull, 5f, 6f);
        // One unit takes 2 seconds at this rate, so the next one is due within 1 to 2 seconds.
        Assert.InRange(refilling.TimeToRefresh, 1f, 2f);
        var full = new Energy { energyType = 2, amount = 12, cap = 10, rate = 0.5f, lastUpdated = now - 60 };
        // An amount above the cap stays as it is (12, not cut to 10). Nothing is refilling, so
        // TimeToRefresh is -1.
        Assert.Equal(12, full.DisplayedAmount);
        Assert.Equal(-1f, full.TimeToRefresh);
        // A rate of 0 leaves the amount at 3 however long ago it was updated.
        Assert.Equal(3f, new Energy { amount = 3, cap = 10, rate = 0, lastUpdated = now - 60 }.CurrentAmount);
    }
}
