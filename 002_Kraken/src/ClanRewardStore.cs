using System.Collections.Generic;
using JALMELIO.Observation;

/// <summary>
/// Holds the clan chests the player received (by instance id, from "user_clan_chests") and the
/// player's clan chest progress (from "user_clan_chest_reward_stats"), from responses and
/// game-state snapshots.
/// </summary>
public class ClanRewardStore : KrakenBaseStore<ClanRewardStore> {

    public readonly ObservableDictionary<int, UserClanChest> chests;
    public readonly ObservableObject<ClanChestRewardStats> rewardStats;

    public ClanRewardStore() {
        storeTrx.Add(chests = new ObservableDictionary<int, UserClanChest>());
        storeTrx.Add(rewardStats = new ObservableObject<ClanChestRewardStats>());

        RemoteClient remote = KrakenApplication.Instance.remoteClient;
        remote.AddResponseHook<List<UserClanChest>>("user_clan_chests", this, OnClanChestsUpdate);
        remote.AddResponseHook<ClanChestRewardStats>("user_clan_chest_reward_stats", this, OnRewardStatsUpdate);
    }

    public void OnGameStateUpdate(GameState gameState) {
        OnClanChestsUpdate(gameState.userClanChests);
        OnRewardStatsUpdate(gameState.userClanChestRewardStats);
    }

    /// <summary>
    /// Collected chests leave the store; others replace the stored one with the same id.
    /// </summary>
    public void OnClanChestsUpdate(List<UserClanChest> newChests) {
        if (newChests == null) {
            return;
        }
        var hasTrx = chests.BeginTransaction();
        foreach (var chest in newChests) {
            if (chest == null) {
                continue;
            }
            if (chest.collected || !chest.active) {
                chests.Remove(chest.instanceId);
            } else {
                chests[chest.instanceId] = chest;
            }
        }
        if (hasTrx) {
            chests.CommitTransaction();
        }
    }

    public void OnRewardStatsUpdate(ClanChestRewardStats stats) {
        if (stats != null) {
            rewardStats.val = stats;
        }
    }

    /// <summary>
    /// Chests waiting to be collected that have not expired.
    /// </summary>
    public int ClanRewardBadgeCount {
        get {
            int count = 0;
            foreach (var chest in chests.Values) {
                if (!chest.expiredDate.HasValue || Singleton<TimeSyncStore>.Instance.TimeRemained(chest.expiredDate.Value).TotalSeconds > 0) {
                    count++;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Chests the player holds, which count against the clan chest slots.
    /// </summary>
    public int GetUserPveChestCount() {
        return chests.Count;
    }
}
