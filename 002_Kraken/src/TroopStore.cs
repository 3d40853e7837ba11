/*
 * Holds the player's troop counts, split into city, march and PVE-march pools with injured counts
 * and overall totals, along with the current training and healing jobs. Updates arrive through
 * response hooks registered in the constructor, or all at once through OnGameStateUpdate. Each
 * update clears and refills its dictionaries inside a transaction, so observers get one commit
 * rather than every single change. Count queries sum over these dictionaries. A null training or
 * healing update after load marks the job as finished and raises a toast whose click calls the
 * matching TroopService link.
 */
using UnityEngine;
using System.Collections.Generic;
using JALMELIO.Extension;
using JALMELIO.Observation;

public sealed class TroopStore : KrakenBaseStore<TroopStore> {

  /// <summary>
  /// Outer keys of the user_troops payload are pool types: 0 is the city, 1 marches and 2 PVE
  /// marches. The city's troops sit under the inner pool id 1.
  /// </summary>
  private int POOL_TYPE_CITY = 0;
  private int POOL_TYPE_MARCH = 1;
  private int POOL_TYPE_PVE_MARCH = 2;
  private int POOL_ID_CITY = 1;

  /// <summary>
  /// Per troop id totals, summed across every pool type and pool id in the last accepted payload.
  /// </summary>
  public ObservableDictionary<int, ulong> allTroops;
  public ObservableDictionary<int, ulong> allInjuredTroops;
  public ObservableDictionary<int, ulong> cityTroops;
  public ObservableDictionary<int, ulong> cityInjuredTroops;
  /// <summary>
  /// March dictionaries are keyed by the inner pool id from the payload, and each maps troop id to
  /// amount.
  /// </summary>
  public ObservableDictionary<int, Dictionary<int,ulong>> marchTroops;
  public ObservableDictionary<int, Dictionary<int,ulong>> marchInjuredTroops;
  public ObservableDictionary<int, Dictionary<int,ulong>> marchPveTroops;
  public ObservableDictionary<int, TroopTraining> troopTrainings;
  public ObservableDictionary<int, TroopHealing> troopHealings;

  /// <summary>
  /// Highest payload version accepted so far; payloads with a lower version are dropped.
  /// </summary>
  private ulong latestTroopsVersion;

  public TroopStore() 
    : base() {
      storeTrx.Add(allTroops = new ObservableDictionary<int, ulong>());
      storeTrx.Add(allInjuredTroops = new ObservableDictionary<int, ulong>());
      storeTrx.Add(cityTroops = new ObservableDictionary<int, ulong>());
      storeTrx.Add(cityInjuredTroops = new ObservableDictionary<int, ulong>());
      storeTrx.Add(marchTroops = new ObservableDictionary<int, Dictionary<int, ulong>>());
      storeTrx.Add(marchInjuredTroops = new ObservableDictionary<int, Dictionary<int, ulong>>());
      storeTrx.Add(marchPveTroops = new ObservableDictionary<int, Dictionary<int, ulong>>());
      storeTrx.Add(troopTrainings = new ObservableDictionary<int, TroopTraining>());
      storeTrx.Add(troopHealings = new ObservableDictionary<int, TroopHealing>());

      KrakenApplication.Instance.remoteClient.AddResponseHook<Dictionary<int, Dictionary<int, UserTroops>>>("user_troops", this, OnUserTroopsUpdate);
      KrakenApplication.Instance.remoteClient.AddResponseHook<TroopTraining>("troop_training", this, OnTroopTrainingUpdate);
      KrakenApplication.Instance.remoteClient.AddResponseHook<TroopHealing>("troop_healing", this, OnTroopHealingUpdate);
  }

  public void OnToastClick(ToastOverlayController<ToastType>.ToastNotification toast) {
    switch (toast.type) {
      case ToastType.TroopHealingComplete:
        TroopService.HealingLink();
        break;
      case ToastType.TroopTrainingComplete:
        TroopService.TrainingLink();
        break;
    }
  }

  public void OnGameStateUpdate(GameState gameState) {
    OnUserTroopsUpdate(gameState.userTroops);
    OnTroopHealingUpdate(gameState.troopHealing);
    OnTroopTrainingUpdate(gameState.troopTraining);
  }

  public void OnUserTroopsUpdate(Dictionary<int, Dictionary<int, UserTroops>> userTroops) {
    if (userTroops == null) {
      return;
    }

    {
      // The version comes from the first entry of the last non-empty pool enumerated. An empty
      // payload gives 0, which passes only while no higher version has been seen; an equal version
      // is accepted.
      ulong version = 0;
      foreach (var kv1 in userTroops) {
        foreach (var kv2 in kv1.Value) {
          version = kv2.Value.version;
          break;
        }
      }
      if (version < latestTroopsVersion) {
        return;
      }
      latestTroopsVersion = version;
    }
    
    // All seven dictionaries are grouped so the clears and refills below reach observers together,
    // committed only when BeginTransaction returned true.
    var trx = new AggregatedTransactional(allTroops, allInjuredTroops, cityTroops, cityInjuredTroops, marchTroops,
      marchInjuredTroops, marchPveTroops);
    var hasTrx = trx.BeginTransaction();
    cityTroops.Clear();
    cityInjuredTroops.Clear();
    if (userTroops.ContainsKey(POOL_TYPE_CITY)) {
      // When pool type 0 is present it must contain pool id 1, or the indexer throws
      // KeyNotFoundException.
      foreach (var kv in userTroops[POOL_TYPE_CITY][POOL_ID_CITY].injuredAmount) {
        cityInjuredTroops[kv.Key] = kv.Value;
      }
      foreach (var kv in userTroops[POOL_TYPE_CITY][POOL_ID_CITY].amount) {
        cityTroops[kv.Key] = kv.Value;
      }
    }

    marchTroops.Clear();
    marchInjuredTroops.Clear();
    if (userTroops.ContainsKey(POOL_TYPE_MARCH)) {
      foreach (var kv in userTroops[POOL_TYPE_MARCH]) {
        marchInjuredTroops[kv.Key] = kv.Value.injuredAmount;
        marchTroops[kv.Key] = kv.Value.amount;
      }
    }

    marchPveTroops.Clear();
    if (userTroops.ContainsKey(POOL_TYPE_PVE_MARCH)) {
      foreach (var kv in userTroops[POOL_TYPE_PVE_MARCH]) {
        marchPveTroops[kv.Key] = kv.Value.amount;
      }
    }

    allTroops.Clear();
    allInjuredTroops.Clear();
    // Totals add up every pool, so a troop id with 10 in the city and 5 on a march yields 15.
    foreach (var kv1 in userTroops.Values) {
      foreach (var kv2 in kv1.Values) {
        foreach (var kv in kv2.amount) {
          allTroops[kv.Key] = allTroops.GetValueOrDefault(kv.Key) + kv.Value;
        }
        foreach (var kv in kv2.injuredAmount) {
          allInjuredTroops[kv.Key] = allInjuredTroops.GetValueOrDefault(kv.Key) + kv.Value;
        }
      }
    }
    if (hasTrx) {
      trx.CommitTransaction();
    }
  }

  public ulong GetTroopCount() {
    return GetTroopCount(true);
  }

  /// <summary>
  /// Adds up every pool; with withInjured it also adds injured troops and the amounts in healing
  /// jobs. Training jobs are never counted.
  /// </summary>
  public ulong GetTroopCount(bool withInjured) {
    ulong count = 0;

    // find total troops in all cities at home
    foreach (ulong num in cityTroops.Values) {
      count += num;
    }
    if (withInjured) {
      foreach (ulong num in cityInjuredTroops.Values) {
        count += num;
      }
    }

    // find total troops used in marches
    foreach (Dictionary<int, ulong> attribs in marchTroops.Values) {
      foreach (ulong num in attribs.Values) {
        count += num;
      }
    }
    if (withInjured) {
      foreach (Dictionary<int, ulong> attribs in marchInjuredTroops.Values) {
        foreach (ulong num in attribs.Values) {
          count += num;
        }
      }
    }
    foreach (Dictionary<int, ulong> attribs in marchPveTroops.Values) {
      foreach (ulong num in attribs.Values) {
        count += num;
      }
    }

    if (withInjured) {
      foreach (TroopHealing healing in troopHealings.Values) {
        count += healing.amount;
      }
    }

    return count;
  }

  public ulong GetCityTroopCount(int troopId) {
    ulong amount = 0;
    return cityTroops.TryGetValue(troopId, out amount) ? amount : 0;
  }

  public ulong GetCityInjuredTroopCount() {
    ulong amount = 0;
    foreach (ulong num in cityInjuredTroops.Values) {
      amount += num;
    }
    return amount;
  }
  
  public ulong GetCityInjuredTroopCount(int troopId) {
    ulong amount = 0;
    return cityInjuredTroops.TryGetValue(troopId, out amount) ? amount : 0;
  }

  /// <summary>
  /// Counts one troop id in every state, with injured troops and healing always included.
  /// </summary>
  public ulong GetTroopCountForType(int troopId) {
    ulong count = 0;
    ulong num = 0;

    // find total troops in all cities at home
    num = (cityTroops.TryGetValue(troopId, out num) ? num : 0);
    count += num;
    num = (cityInjuredTroops.TryGetValue(troopId, out num) ? num : 0);
    count += num;
    TroopHealing thealing;
    // Healing jobs are keyed by troop id, or by 0 when the job has none, so such a job is counted
    // only when troopId is 0.
    num = (troopHealings.TryGetValue(troopId, out thealing) ? thealing.amount : 0);
    count += num;

    // find total troops used in marches
    foreach (Dictionary<int, ulong> attribs in marchTroops.Values) {
      num = (attribs.TryGetValue(troopId, out num) ? num : 0);
      count += num;
    }
    foreach (Dictionary<int, ulong> attribs in marchInjuredTroops.Values) {
      num = (attribs.TryGetValue(troopId, out num) ? num : 0);
      count += num;
    }
    foreach (Dictionary<int, ulong> attribs in marchPveTroops.Values) {
      num = (attribs.TryGetValue(troopId, out num) ? num : 0);
      count += num;
    }

    return count;
  }

  public void OnTroopTrainingUpdate(TroopTraining troopTraining) {
    ProcessTroopTraining(troopTraining);
  }

  public void OnTroopHealingUpdate(TroopHealing troopHealing) {
    ProcessTroopHealing(troopHealing);
  }

  private void ProcessTroopTraining(TroopTraining troopTraining) {
    var hasTrx = troopTrainings.BeginTransaction();
    
    // A null update while a job is still stored and the game is loaded means the job finished. The
    // first stored job supplies the amount and troop for the toast before the store is cleared.
    if (this.gameLoaded && (troopTraining == null) && (troopTrainings.Count > 0)) {
      TroopTraining doneTraining = null;
      foreach (var training in troopTrainings.Values) {
        doneTraining = training;
        break;
      }
      
      // The indexer requires the finished job's troop id to exist in the tech tree.
      Troop troop = Singleton<TechTreeStore>.Instance.techTree.troops[doneTraining.troopId];
      
      ToastOverlayController<ToastType>.ToastNotification newToast = new ToastOverlayController<ToastType>.ToastNotification(ToastType.TroopTrainingComplete, this.OnToastClick);
      newToast.arguments = new object[] { doneTraining.amount, troop.name };
      KrakenScreenController.Instance.toastOverlay.EnqueueToast(newToast);
    }
    
    // Only the latest job is kept, keyed by its troop id, and a null update leaves the store
    // empty.
    troopTrainings.Clear();
    if (troopTraining != null) {
      troopTrainings[troopTraining.troopId] = troopTraining;
    }
    if (hasTrx) {
      troopTrainings.CommitTransaction();
    }
  }

  private void ProcessTroopHealing(TroopHealing troopHealing) {
    var hasTrx = troopHealings.BeginTransaction();
    // Same completion rule as training: a null update with a stored job raises the healing toast,
    // which shows the amount.
    if (this.gameLoaded && (troopHealing == null) && (troopHealings.Count > 0)) {
      TroopHealing doneHealing = null;
      foreach (var healing in troopHealings.Values) {
        doneHealing = healing;
        break;
      }
      
      ToastOverlayController<ToastType>.ToastNotification newToast = new ToastOverlayController<ToastType>.ToastNotification(ToastType.TroopHealingComplete, this.OnToastClick);
      newToast.arguments = new object[] { doneHealing.amount };
      KrakenScreenController.Instance.toastOverlay.EnqueueToast(newToast);
    }
    
    troopHealings.Clear();
    if (troopHealing != null) {
      // A job without a troop id is stored under key 0.
      int troopId = troopHealing.troopId.HasValue ? troopHealing.troopId.Value : 0;
      troopHealings[troopId] = troopHealing;
    }
    if (hasTrx) {
      troopHealings.CommitTransaction();
    }
  }

  /// <summary>
  /// A troop counts as unlocked when its TRAINING_UNLOCK attribute, queried for that troop id, is
  /// above zero.
  /// </summary>
  public static bool IsTroopUnlocked(int troopId) {
    return (Singleton<AttributeStore>.Instance.QuerySingleIndexed(AttributeType.TRAINING_UNLOCK, 0, AttributeContext.NONE, AttributeTarget.TROOPS, AttributeModifier.ALL, AttributeTarget.PER_TROOP, troopId) > 0);
  }
}
