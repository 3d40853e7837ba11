/*
 * Holds the player's ally state as observable values: the current ally, ally statistics, resources
 * that cannot be looted, and an optional map of changed allies keyed by user id. Server data
 * arrives through response hooks registered in the constructor, through whole game states and ally
 * status packets, and through notices, which are applied only after a KrakenScreenController has
 * started. Writes are grouped between BeginTransaction and CommitTransaction, committing only when
 * the begin call returned true. Derived values such as slot count and resource bonus read
 * AttributeStore, and the notice read marker lives in PreferenceStore.
 */
using System;
using System.Collections.Generic;
using JALMELIO.Observation;
using JALMELIO.UI;
using UnityEngine;

public class AllyStore : BaseAllyStore {

  public readonly ObservableObject<Ally> ally;
  public readonly ObservableDictionary<ResourceType, long> unlootableResources;
  /// <summary>
  /// When true, UpdateAlly records allies in updatedAllies; when false, UpdateAlly drops them.
  /// </summary>
  public bool keepUpdatedAllies; 
  public readonly Dictionary<int, Ally> updatedAllies;

  /// <summary>
  /// True until stats arrive from the server, and set again when a sale notice changes the stats
  /// locally.
  /// </summary>
  public bool statsNeedsUpdate { get; private set; }

  /// <summary>
  /// Highest notice timestamp applied so far; HandleNotices skips notices at or below it, so a
  /// re-sent notice is not applied twice.
  /// </summary>
  private int lastNoticeTimestamp = 0;

  protected bool gameLoaded = false;

  public static AllyStore Instance {
    get {
      return Singleton<BaseAllyStore>._instance as AllyStore;
    }
  }

  public AllyStore() {
    storeTrx.Add(ally = new ObservableObject<Ally>());
    storeTrx.Add(unlootableResources = new ObservableDictionary<ResourceType, long>());
    ally.val = new Ally();

    statsNeedsUpdate = true;
    keepUpdatedAllies = false;
    updatedAllies = new Dictionary<int, Ally>();

    // Both hooks send server responses to the same handlers that OnGameStateUpdate calls.
    KrakenApplication.Instance.remoteClient.AddResponseHook<AllyStatsInfo>("ally_stats_info", this, OnAllyStatsInfoUpdate);
    KrakenApplication.Instance.remoteClient.AddResponseHook<Dictionary<int, long>>("unlootable_resources", this, OnUnlootableResourcesUpdate);

  }

  public override void OnScreenStarted(BaseScreenController screen) {
    base.OnScreenStarted(screen);
    if (screen is KrakenScreenController) {
      gameLoaded = true;
    }
  }

  public void OnGameStateUpdate(GameState gameState) {
    OnAllyStatsInfoUpdate(gameState.allyStatsInfo);
    OnUnlootableResourcesUpdate(gameState.unlootableResources);
  }

  /// <summary>
  /// A null info is ignored, leaving the previous stats and the flag unchanged.
  /// </summary>
  public void OnAllyStatsInfoUpdate(AllyStatsInfo info) {
    if (info != null) {
      statsNeedsUpdate = false;
      allyStatsInfo.val = info;
    }
  }

  public void OnAllyStatusPacketUpdate(AllyStatusPacket packet) {
    ally.val = packet.ally;
  }

  /// <summary>
  /// Replaces the whole map: it is cleared first, so a null argument leaves it empty. Integer keys
  /// are cast to ResourceType.
  /// </summary>
  public void OnUnlootableResourcesUpdate(Dictionary<int, long> resources) {
    var needsCommit = unlootableResources.BeginTransaction();

    unlootableResources.Clear();
    if (resources != null) {
      foreach (var kvp in resources) {
        unlootableResources[(ResourceType)kvp.Key] = kvp.Value;
      }
    }

    if (needsCommit) {
      unlootableResources.CommitTransaction();
    }
  }

  public void HandleNotices(List<Notice> notices) {
    // Both transactions begin before the gameLoaded check, so they are committed even when no
    // notice is applied.
    bool needsAllyCommit = ally.BeginTransaction();
    bool needsAllyStatsCommit = allyStatsInfo.BeginTransaction();

    bool needsNotify = false;

    if (gameLoaded) {
      // Notices are handled in list order, so with a last timestamp of 0, timestamps 5, 3, 7 apply
      // 5, skip 3 and apply 7.
      foreach (Notice notice in notices) {
        if (notice.isAllyNotice && notice.timestamp > lastNoticeTimestamp) {
          lastNoticeTimestamp = notice.timestamp;
          
          if (notice.data.ContainsKey("cost")) {
            ally.val.cost = Convert.ToInt64(notice.data["cost"]);
            needsNotify = true;
          }

          if (notice.data.ContainsKey("unlootable")) {
            unlootableResources[ResourceType.GOLD] = Convert.ToInt64(notice.data["unlootable"]);
          }

          if (notice.type == NoticeType.ALLY_SOLD) {
            allyStatsInfo.val.count = Convert.ToInt32(notice.data["count"]);
            allyStatsInfo.val.totalCost = Convert.ToInt64(notice.data["total_cost"]);
            statsNeedsUpdate = true;
          }
        }
      }
    }

    if (needsAllyCommit) {
      ally.CommitTransaction();
      // Observers are notified only when a notice changed the ally's cost.
      if (needsNotify) {
        ally.NotifyObservers();
      }
    }

		if (needsAllyStatsCommit) {
			allyStatsInfo.CommitTransaction();
			if (statsNeedsUpdate) {
				allyStatsInfo.NotifyObservers();
			}
		}
  }

  public int MaxCount {
    get {
      return (int) Singleton<AttributeStore>.Instance.GetValueForAttributeKey(AttributeKey.ALLY_SLOTS_ADDITION, true);
    }
  }

  public int LastViewedNoticeTimestamp {
    get {
      return PreferenceStore.Instance.lastReadAllyNoticeTime;
    }
    set {
      // Only moves forward: an equal or older timestamp neither changes the preference nor
      // notifies NoticeStore observers.
      if (value > PreferenceStore.Instance.lastReadAllyNoticeTime) {
        PreferenceStore.Instance.lastReadAllyNoticeTime = value;
        Singleton<NoticeStore>.Instance.NotifyNoticeViewedObservers();
      }
    }
  }

  public float ResourceBonus {
    get {
      // The stored bonus is divided by DATA_PERCENTAGE_BASE and then capped by ResourceBonusCap,
      // which is scaled the same way.
      return Mathf.Min((allyStatsInfo.val as AllyStatsInfo).resourceBonus / AttributeUtility.DATA_PERCENTAGE_BASE, ResourceBonusCap);
    }
  }

  public float ResourceBonusCap {
    get {
      return Singleton<AttributeStore>.Instance.GetValueForAttributeKey(AttributeKey.ALLY_RESOURCE_BONUS_CAP_ADDITION, true) / AttributeUtility.DATA_PERCENTAGE_BASE;
    }
  }

  public AllyStatsInfo Stats {
    get {
      return (AllyStatsInfo)allyStatsInfo.val;
    }
  }

  public void UpdateAlly(Ally ally) {
    if (keepUpdatedAllies) {
      // A later update for the same userId overwrites the earlier one.
      updatedAllies[ally.userId] = ally;
    }
  }

  public void ClearUpdatedAllies() {
    updatedAllies.Clear();
  }
}
