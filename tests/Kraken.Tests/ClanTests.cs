/*
 * Drives the client through the ally, clan and clan chest screens with scripted commands against a
 * server session. Each test checks the printed output, store dumps and the server's request log.
 * One test pushes a notice from a background task while the script runs. The last test calls
 * AllyService directly.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

/// <summary>Jobs 18 to 20: allies, the clan (membership, ranks and permissions) and clan chests.</summary>
public class ClanTests
{
    /// <summary>
    /// Login token for the account that owns the clan and has the Town Hall ally slots.
    /// </summary>
    const string Aldric = "aldric-refresh-token";

    /// <summary>
    /// Counts non-overlapping occurrences by splitting on plain text, so unlike a regex no escaping
    /// is needed. Two occurrences split the text into three pieces, giving 3 − 1 = 2.
    /// </summary>
    static int Count(string text, string part) => text.Split(part).Length - 1;

    /// <summary>Job 18: an ally found by name is hired from its profile, a hired one dropped, and the profit collected.</summary>
    [Fact]
    public void AlliesAreHiredAndDroppedFromTheirProfilesAndTheProfitCollected()
    {
        using var session = new Session();
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "show ResourceStore.Instance.serverResources",
            "press alliesButton",
            "until \"ownedCount: \"1/2\"\" 15",
            "until \"Gisela\" 15",
            "press searchModeButton",
            "type usernameInput Edda",
            "wait 1",
            "press m_Content/allyPrefab/viewButton",
            "until \"allyValue: \"400\" 15",
            "press hireButton",
            "press continueButtonLabel",
            "until \"allyOwnerUserName: \"Aldric\" 15",
            "press ProfileDialogController/closeButton",
            // Both of the Town Hall's ally slots are taken: a third hire is refused.
            "type usernameInput Thora",
            "wait 1",
            "press m_Content/allyPrefab/viewButton",
            "until \"allyValue: \"650\" 15",
            "press hireButton",
            "press continueButtonLabel",
            "until \"All your ally slots are taken\" 15",
            "press AlertModalController/continueButton",
            "press ProfileDialogController/closeButton",
            "type usernameInput Jorun",
            "wait 1",
            "press m_Content/allyPrefab/viewButton",
            "until \"allyValue: \"500\" 15",
            "press dropButton",
            "until \"drop Jorun for 250\" 15",
            "press continueButtonLabel",
            "until \"Not currently owned.\" 15",
            "press ProfileDialogController/closeButton",
            "press noticeTab/tab",
            "until \"profitText: \"250\" 15",
            "press noticeFooter/profitButton",
            "wait 1",
            "show ResourceStore.Instance.serverResources",
            "show AllyStore.Instance.Stats.count",
            "show AllyStore.Instance.Stats.totalCost",
            "show AllyStore.Instance.unlootableResources",
            "quit");
        Assert.Contains("seen: allyOwnerUserName: \"Aldric", output);
        Assert.Contains("seen: Not currently owned.", output);
        Assert.Contains("seen: All your ally slots are taken", output);
        // The profit adds to the resources brought up to date: the food grown since the login is kept.
        var food = Regex.Matches(output, "serverResources = .*\"2\":\\{\"amount\":([0-9.]+)").Select(m => double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        Assert.True(food[1] > food[0], $"food {food[0]} -> {food[1]}");
        // The script hires one ally and drops one, leaving a single owned ally, whose 400 makes up
        // the total cost.
        Assert.Contains("Stats.count = 1", output);
        Assert.Contains("Stats.totalCost = 400", output);
        Assert.Contains("unlootableResources = {}", output);
        var log = session.ServerLog;
        Assert.Contains("POST game/ally/search_allies_by_username/ 200", log);
        Assert.Contains("POST game/ally/buy_ally/ 200", log);
        // The 400 status is the third hire, refused because the slots are full.
        Assert.Contains("POST game/ally/buy_ally/ 400", log);
        Assert.Contains("POST game/ally/drop_ally/ 200", log);
        Assert.Contains("POST game/resource/collect_unlootable_resources/ 200", log);
    }

    /// <summary>
    /// Job 19: the owner sees the join requests a notice tells of, accepts one and rejects one, makes a member an
    /// officer, drops a member and hands the clan over.
    /// </summary>
    [Fact]
    public void TheOwnerAnswersJoinRequestsSetsRanksDropsAMemberAndHandsOverTheClan()
    {
        using var session = new Session();
        // PlayAs blocks until "quit", so the notice is pushed from a background task. That task
        // waits until the client has subscribed to notices, so the push cannot arrive before
        // anyone is listening.
        var push = Task.Run(() =>
        {
            session.WaitForServerLog("WS SUBSCRIBE game/subscribe/notices");
            session.Admin("notice", "user=Aldric&type=14&message=Hakon+wants+to+join+your+clan!");
        });
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "wait 3",
            "show GroupStore.Instance.joinRequests.Count",
            "press topHud/profileButton",
            "press clanButton",
            "until \"Thora\" 15",
            "press pendingRequestsButton",
            "until \"Gisela wants to join\" 15",
            "press continueButtonLabel",
            "until \"Hakon wants to join\" 15",
            "press cancelButtonLabel",
            "wait 1",
            "press Cedric",
            "until \"allyValue\" 15",
            "press rankButton",
            "press Officer",
            "press saveButton",
            "wait 1",
            "press ProfileDialogController/closeButton",
            "press Thora",
            "until \"allyValue\" 15",
            "press kickMemberButton",
            "press continueButtonLabel",
            "wait 1",
            "press ProfileDialogController/closeButton",
            "press Rowena",
            "until \"allyValue\" 15",
            "press rankButton",
            "press Leader",
            "press saveButton",
            "until \"Transfer clan ownership?\" 15",
            "press continueButtonLabel",
            "wait 1",
            "show GroupStore.Instance.groupInfo.val.role",
            "show GroupStore.Instance.members",
            "quit");
        // Waiting here makes a failure in the background task fail the test.
        push.Wait();
        Assert.Contains("joinRequests.Count = 2", output);
        // Takes the rest of the line after "members = " and parses it as JSON, keyed by member id.
        var members = JsonConvert.DeserializeObject<Dictionary<int, GroupMember>>(output.Split("members = ")[1].Split('\n')[0]);
        // The expected ids come out one fewer after the drop, with the accepted requester among
        // them.
        Assert.Equal(new[] { 1, 80, 110, 111, 115, 120 }, members.Keys.OrderBy(id => id));
        // After the handover, member 110 owns the clan, while the account running the script drops
        // to officer.
        Assert.Equal(Role.OWNER, members[110].role);
        Assert.Equal(Role.OFFICER, members[111].role);
        Assert.Equal(Role.MEMBER, members[115].role);
        // Ranks show as their numbers: 2 is OFFICER, 3 MEMBER.
        Assert.Contains("groupInfo.val.role = 2", output);
        var log = session.ServerLog;
        // The notice, not the clan dialog, fetched the requests first.
        Assert.True(log.IndexOf("POST game/group/get_join_requests/") < log.IndexOf("POST game/group/get_group/"));
        foreach (var path in new[] { "accept_join", "reject_join", "set_member_role", "drop_member", "change_group_owner" })
        {
            Assert.Contains($"POST game/group/{path}/ 200", log);
        }
    }

    /// <summary>Job 19: a player without a clan finds the clans from the clan hub, then one by name and joins it.</summary>
    [Fact]
    public void APlayerWithoutAClanFindsOneAndJoinsIt()
    {
        using var session = new Session();
        // Logs in as an account without a clan, whose city shows as CityBuilding_1_1.
        var output = session.PlayAs("brenna-refresh-token",
            "until \"CityBuilding_1_1\" 60",
            // The clan hub's no-clan view finds the clans too.
            "press chestsButton",
            "until \"Find a Clan\" 15",
            "press Find a Clan",
            "until \"ClanJoinDialogController/tableView/m_Content/summaryPrefab/title\" 15",
            "back",
            "back",
            "press topHud/profileButton",
            "press clanButton",
            "until \"Kraken Watch\" 15",
            "type searchInput iron",
            "press searchButton",
            "wait 1",
            "press m_Content/summaryPrefab/joinButton",
            "wait 1",
            "show GroupStore.Instance.groupInfo.val.groupName",
            "show GroupStore.Instance.groupInfo.val.role",
            "quit");
        Assert.Contains("seen: ClanJoinDialogController/tableView/m_Content/summaryPrefab/title", output);
        Assert.Contains("groupName = Iron Wolves", output);
        // Role 3 is MEMBER, the rank a player gets on joining.
        Assert.Contains("groupInfo.val.role = 3", output);
        var log = session.ServerLog;
        Assert.Contains("POST game/group/get_recommended_groups/ 200", log);
        Assert.Contains("POST game/group/search_groups/ 200", log);
        Assert.Contains("POST game/group/request_join/ 200", log);
    }

    /// <summary>Job 19's mistake: a member, whose rank may not change ranks or drop members, is offered neither.</summary>
    [Fact]
    public void AMemberIsOfferedNoRankChangeNorDrop()
    {
        using var session = new Session();
        var output = session.PlayAs("cedric-refresh-token",
            "until \"CityBuilding_1_1\" 60",
            "press topHud/profileButton",
            "press clanButton",
            "until \"Thora\" 15",
            "press Thora",
            "until \"allyValue\" 15",
            "list",
            "press rankButton",
            "press kickMemberButton",
            "quit");
        Assert.Contains("rankName: \"Member\"", output);
        // "press" prints this when no active object bears the name, which shows that neither
        // button was shown.
        Assert.Contains("nothing active named rankButton", output);
        Assert.Contains("nothing active named kickMemberButton", output);
        // Join requests were never fetched for this account.
        Assert.DoesNotContain("game/group/get_join_requests", session.ServerLog);
    }

    /// <summary>Job 20: the chests button lists the clan chests, their info modal opens and closes, and both are collected.</summary>
    [Fact]
    public void TheClanChestsAreListedAndCollected()
    {
        using var session = new Session();
        // The same path is pressed twice, and each press collects whichever chest is first in the
        // list.
        const string chest = "press viewMount/clanChestControllerPrefab(Clone)/tableView/m_Content/chestControllerPrefab(Clone)/chestButton";
        var output = session.PlayAs(Aldric,
            "until \"CityBuilding_1_3\" 60",
            "press chestsButton",
            "until \"Silver Clan Chest\" 15",
            "press infoButton",
            "until \"ClanChestInfoModalController/continueButton\" 15",
            "press continueButton",
            "list",
            chest,
            "wait 1",
            chest,
            "wait 1",
            "show ClanRewardStore.Instance.chests",
            "quit");
        Assert.Contains("seen: ClanChestInfoModalController", output);
        // Looks only at the output after the "list" command, so the info modal must have been
        // closed by continueButton.
        Assert.DoesNotContain("ClanChestInfoModalController", output.Split("> list")[1]);
        Assert.Contains("chestName: \"Wooden Clan Chest\"", output);
        Assert.Contains("xpAmountText: \"XP: 350/600\"", output);
        // The chest store is empty once both chests are collected.
        Assert.Contains("chests = {}", output);
        Assert.Equal(2, Count(session.ServerLog, "POST game/clan_reward/collect_user_clan_chest/ 200"));
        // A member without chest stats of his own sees his clan's.
        var eskil = session.PlayAs("eskil-refresh-token", "until \"CityBuilding_1_1\" 60", "press chestsButton", "until \"XP: 120/200\" 15", "quit");
        Assert.Contains("seen: XP: 120/200", eskil);
    }

    /// <summary>The ally list orders an ally's biome bonuses highest first.</summary>
    [Fact]
    public void BiomeBonusesAreOrderedHighestFirst()
    {
        // The result is sorted by bonus, highest first: 500 is bonus 2, 300 is bonus 3, 200 is
        // bonus 1 and 100 is bonus 5. The zero bonuses come after these four.
        var ordered = AllyService.GetOrderedMultipliers(200, 500, 300, 0, 100, 0, 0, 0);
        Assert.Equal(new[] { 2, 3, 1, 5 }, ordered.Take(4).Select(t => t.First));
    }
}
