using System.Collections.Generic;
using JALMELIO.Observation;

/// <summary>
/// Holds the player's reward containers (chests) by instance id from "user_reward_containers", the
/// locked ones among them (waiting or unlocking: all but the collectable ones), and the running
/// unlockings from "unlockings" (keyed by the chest's instance id), refreshed from responses and
/// game-state snapshots.
/// </summary>
public class ChestStore : KrakenBaseStore<ChestStore> {

    public readonly ObservableDictionary<int, UserRewardContainer> chests;
    public readonly ObservableDictionary<int, UserRewardContainer> lockedChests;
    public readonly ObservableDictionary<int, Unlocking> unlockings;

    public ChestStore() {
        storeTrx.Add(chests = new ObservableDictionary<int, UserRewardContainer>());
        storeTrx.Add(lockedChests = new ObservableDictionary<int, UserRewardContainer>());
        storeTrx.Add(unlockings = new ObservableDictionary<int, Unlocking>());

        RemoteClient remote = KrakenApplication.Instance.remoteClient;
        remote.AddResponseHook<List<UserRewardContainer>>("user_reward_containers", this, OnRewardContainersUpdate);
        remote.AddResponseHook<List<Unlocking>>("unlockings", this, OnUnlockingsUpdate);
    }

    public void OnGameStateUpdate(GameState gameState) {
        OnRewardContainersUpdate(gameState.userRewardContainers);
        OnUnlockingsUpdate(gameState.unlockings);
    }

    /// <summary>
    /// The list is the player's whole set of chests: chests missing from it were opened.
    /// </summary>
    public void OnRewardContainersUpdate(List<UserRewardContainer> containers) {
        if (containers == null) {
            return;
        }
        var trx = new AggregatedTransactional(chests, lockedChests);
        var hasTrx = trx.BeginTransaction();
        chests.Clear();
        lockedChests.Clear();
        foreach (var container in containers) {
            if (container == null || container.count <= 0) {
                continue;
            }
            chests[container.instanceId] = container;
            if (container.state != UserRewardContainer.State.COLLECTABLE) {
                lockedChests[container.instanceId] = container;
            }
        }
        if (hasTrx) {
            trx.CommitTransaction();
        }
    }

    /// <summary>
    /// The list holds every running unlocking; finished ones are dropped.
    /// </summary>
    public void OnUnlockingsUpdate(List<Unlocking> newUnlockings) {
        if (newUnlockings == null) {
            return;
        }
        var hasTrx = unlockings.BeginTransaction();
        unlockings.Clear();
        foreach (var unlocking in newUnlockings) {
            if (unlocking != null) {
                unlockings[unlocking.rewardContainerInstanceId] = unlocking;
            }
        }
        if (hasTrx) {
            unlockings.CommitTransaction();
        }
    }
}
