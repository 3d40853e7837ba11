/*
 * Keeps client-side caches of combats, scout results and resource gatherings, keyed by integer id,
 * filled by three remote-client response hooks registered in the constructor and by
 * OnGameStateUpdate. Each update merges the incoming dictionary entry by entry: a null value
 * deletes the key, and any other value overwrites it. Combat updates first compare the incoming
 * combat with the cached one to decide whether to enqueue a rally-related toast, so that
 * comparison has to happen before the overwrite. Scout updates also maintain scoutByUser, which
 * GetScoutResult uses to find the latest scout report for a target.
 */
using System.Collections.Generic;

public class CombatStore : KrakenBaseStore<CombatStore> {

    public JALMELIO.Observation.ObservableDictionary<int, Combat> combatResults;

    public JALMELIO.Observation.ObservableDictionary<int, ScoutResult> scoutResults;

    public JALMELIO.Observation.ObservableDictionary<int, ResourceGathering> gatheringResults;

    /// <summary>
    /// Maps a scout's targetId to the scoutInstanceId last received for it. Later scouts of the
    /// same target overwrite the entry, and nothing here removes entries when the scout result
    /// itself is removed, so GetScoutResult may find an id whose result is gone and then returns
    /// null.
    /// </summary>
    public Dictionary<int, int> scoutByUser = new Dictionary<int, int>();

    public CombatStore() {
        // Each assignment inside Add both sets the field and registers the same observable with
        // storeTrx.
        storeTrx.Add(combatResults = new JALMELIO.Observation.ObservableDictionary<int, Combat>());
        storeTrx.Add(scoutResults = new JALMELIO.Observation.ObservableDictionary<int, ScoutResult>());
        storeTrx.Add(gatheringResults = new JALMELIO.Observation.ObservableDictionary<int, ResourceGathering>());
       RemoteClient remoteClient = KrakenApplication.Instance.remoteClient;
       // Routes the "combats", "scout_results" and "resource_gatherings" payloads into the same
       // Update methods that OnGameStateUpdate calls.
       remoteClient.AddResponseHook<Dictionary<int, Combat>>("combats", this, UpdateCombatResults, null, null);
       remoteClient.AddResponseHook<Dictionary<int, ScoutResult>>("scout_results", this, UpdateScoutResults, null, null);
       remoteClient.AddResponseHook<Dictionary<int, ResourceGathering>>("resource_gatherings", this, UpdateGatheringResults, null, null);
    }

    public void OnToastClick(ToastOverlayController<ToastType>.ToastNotification toast) {
        NoticeStore.Instance.OnToastClick(toast);
    }

    public void UpdateCombatResults(Dictionary<int, Combat> combatResults) {
        // A null payload means there is nothing to merge, so the cache is left unchanged.
        if (combatResults == null) return;

        foreach(KeyValuePair<int, Combat> kvp in combatResults) {
            if(kvp.Value != null) {
                if (this.combatResults.ContainsKey(kvp.Key)) {
                    CheckForToastsUpdate(kvp.Value, this.combatResults[kvp.Key]);
                } else {
                    CheckForToastsUpdate(kvp.Value, null);
                }
                this.combatResults[kvp.Key] = kvp.Value;
            } else {
                // A null value acts as a deletion marker and is removed without any toast check.
                this.combatResults.Remove(kvp.Key);
            }
        }
    }

    public void UpdateScoutResults(Dictionary<int, ScoutResult> scoutResults) {
        if (scoutResults == null) return;
        
        foreach(KeyValuePair<int, ScoutResult> kvp in scoutResults) {
            if(kvp.Value != null) {
                this.scoutResults[kvp.Key] = kvp.Value;
                // For example, scouts 7 and then 9 on target 42 leave scoutByUser[42] = 9.
                scoutByUser[kvp.Value.targetId] = kvp.Value.scoutInstanceId;
            } else {
                this.scoutResults.Remove(kvp.Key);
            }
        }
    }
    
    public void UpdateGatheringResults(Dictionary<int, ResourceGathering> gatheringResults) {
        if (gatheringResults == null) return;

        foreach(KeyValuePair<int, ResourceGathering> kvp in gatheringResults) {
            if(kvp.Value != null) {
                this.gatheringResults[kvp.Key] = kvp.Value;
            } else {
                this.gatheringResults.Remove(kvp.Key);
            }
        }
    }

    /// <summary>
    /// gameState itself is dereferenced here. Any of its three dictionaries may be null, and each
    /// Update method's own guard then skips it.
    /// </summary>
    public void OnGameStateUpdate(GameState gameState) {
        UpdateCombatResults(gameState.combats);
        UpdateScoutResults(gameState.scoutResults);
        UpdateGatheringResults(gameState.resourceGatherings);
    }

    /// <summary>
    /// Example: scoutByUser[42] = 9 and scoutResults[9] exists, so the call returns that result.
    /// For an unknown user, TryGetValue writes 0, and the &gt; 0 test then returns null.
    /// </summary>
    public ScoutResult GetScoutResult(int userId) {
        ScoutResult result = null;
        int scoutInstId = -1;
        scoutByUser.TryGetValue(userId, out scoutInstId);
        if(scoutInstId > 0) {
            scoutResults.TryGetValue(scoutInstId, out result);
        }
        return result;
    }
    
    /// <summary>
    /// Runs two independent checks: a rally start (no cached combat, not completed, attacker is not
    /// the local user) and a rally withdrawal (cached combat not completed, new one completed with
    /// a failed PVP_WITHDRAW). The first needs oldCombat to be null and the second needs it
    /// non-null, so one call enqueues at most one toast.
    /// </summary>
    private void CheckForToastsUpdate(Combat newCombat, Combat oldCombat) {
        if(oldCombat == null && newCombat.IsRallyCombat && !newCombat.completed && newCombat.attackerId != UserStore.Instance.gameUser.userId) {
            if(newCombat.attackerGroupId == Singleton<GroupStore>.Instance.groupId) { // ally attacking
               ToastOverlayController<ToastType>.ToastNotification toast = new ToastOverlayController<ToastType>.ToastNotification(ToastType.AllyOffensiveReinforcementInitiate, OnToastClick);
               toast.arguments = new object[] { newCombat.attackerName, newCombat.defenderName };
               EnqueueToast(toast);
            } else if(newCombat.defenderId != UserStore.Instance.gameUser.userId && newCombat.defenderGroupId.HasValue) { // enemy attacking
                if(newCombat.defenderGroupId == Singleton<GroupStore>.Instance.groupId) { // ally defender is attacked
                    ToastOverlayController<ToastType>.ToastNotification toast = null;
                    // Looks for the local user's USER_DEFENSIVE march to the defender's site. If
                    // that march is in activity, the defended-city toast is chosen; otherwise the
                    // clan-member toast is used.
                    March defenseMarch = Singleton<RealmStore>.Instance.GetUserMarchToSite(newCombat.defenderType, newCombat.defenderId, new HashSet<MarchType>{MarchType.USER_DEFENSIVE});
                    if(defenseMarch != null && defenseMarch.inActivity) {
                        toast = new ToastOverlayController<ToastType>.ToastNotification(ToastType.EnemyOffensiveReinforcementInitiateOnDefendedCity, OnToastClick);
                    } else {
                        toast = new ToastOverlayController<ToastType>.ToastNotification(ToastType.EnemyOffensiveReinforcementInitiateOnClanMember, OnToastClick);
                    }
                    toast.arguments = new object[] { newCombat.attackerName, newCombat.defenderName };
                    EnqueueToast(toast);
                }
            }
        }
        if(oldCombat != null && !oldCombat.completed && newCombat.completed && newCombat.IsRallyCombat && newCombat.attackerId != UserStore.Instance.gameUser.userId && !newCombat.attackerSuccess && newCombat.result == CombatResult.PVP_WITHDRAW) {
            if(newCombat.attackerGroupId == Singleton<GroupStore>.Instance.groupId) { // ally attacking
                bool withReinforcement = false;
                // Only a USER_RALLY_JOIN march aimed at this combat triggers the cancel toast, so
                // withdrawn ally rallies the user never joined stay silent.
                foreach(March march in Singleton<RealmStore>.Instance.userMarches.Values) {
                    if(march.marchType == MarchType.USER_RALLY_JOIN && march.targetActivityId == newCombat.combatInstanceId) {
                        withReinforcement = true;
                        break;
                    }
                }
                if(withReinforcement) {
                    ToastOverlayController<ToastType>.ToastNotification toast = new ToastOverlayController<ToastType>.ToastNotification(ToastType.AllyOffensiveReinforcementCancel, OnToastClick);
                    toast.arguments = new object[] { newCombat.attackerName, newCombat.defenderName };
                    EnqueueToast(toast);
                }
            } else if(newCombat.defenderId == UserStore.Instance.gameUser.userId) { // his defenders cancelled
                ToastOverlayController<ToastType>.ToastNotification toast = new ToastOverlayController<ToastType>.ToastNotification(ToastType.EnemyOffensiveReinforcementCancel, OnToastClick);
                // The literal "you" replaces the defender name because the local user is the
                // defender here.
                toast.arguments = new object[] { newCombat.attackerName, "you" };
                EnqueueToast(toast);
            }
        }
    }
}
