using System.Collections.Generic;
using JALMELIO.Observation;
using UnityEngine;

/// <summary>
/// Holds the player's notices (reports, ally and clan news) by id from "notices" responses and
/// game-state snapshots, and the transient notices the server sends only once
/// ("transient_notices"). Remembers the last notice id seen (sent with polls), the last id the
/// news list showed (also told to the server) and the newest report viewed, and tells its
/// viewed-observers when the player looked at notices.
/// </summary>
public class NoticeStore : KrakenBaseStore<NoticeStore> {

    private const string KEY_LAST_VIEWED_COMBAT_TIMESTAMP = "notice_last_viewed_combat_timestamp";
    private const string KEY_LAST_CLOSED_ID = "notice_last_closed_id";

    public readonly ObservableDictionary<int, Notice> notices;
    public readonly ObservableDictionary<int, Notice> transientNotices;

    private readonly SimpleObservable noticeViewedObservable = new SimpleObservable();

    public int lastId { get; private set; }
    public int lastViewedId { get; private set; }
    public int lastClosedId { get; private set; }
    public int lastViewedCombatTimestamp { get; private set; }

    public NoticeStore() {
        storeTrx.Add(notices = new ObservableDictionary<int, Notice>());
        storeTrx.Add(transientNotices = new ObservableDictionary<int, Notice>());

        lastViewedCombatTimestamp = PlayerPrefs.GetInt(KEY_LAST_VIEWED_COMBAT_TIMESTAMP, 0);
        lastClosedId = PlayerPrefs.GetInt(KEY_LAST_CLOSED_ID, Notice.NULL);

        RemoteClient remote = KrakenApplication.Instance.remoteClient;
        remote.AddResponseHook<List<Notice>>("notices", this, OnNoticesUpdate);
        remote.AddResponseHook<List<Notice>>("transient_notices", this, OnTransientNoticesUpdate);
        remote.AddResponseHook<int>("notices_last_viewed_id", this, OnLastViewedIdUpdate);
    }

    public void OnGameStateUpdate(GameState gameState) {
        OnNoticesUpdate(gameState.notices);
        if (gameState.noticesLastViewedId.HasValue) {
            OnLastViewedIdUpdate(gameState.noticesLastViewedId.Value);
        }
    }

    /// <summary>
    /// The toast that announces a new notice of each kind that has one; other kinds come without a toast.
    /// </summary>
    private static readonly Dictionary<NoticeType, ToastType> noticeToasts = new Dictionary<NoticeType, ToastType> {
        { NoticeType.COMBAT, ToastType.BattleComplete },
        { NoticeType.DEFENDED_CITY_UNDER_ATTACK, ToastType.CityAttacked },
        { NoticeType.SCOUT, ToastType.ScoutingComplete },
        { NoticeType.SCOUTED, ToastType.Scouted },
        { NoticeType.GATHERING, ToastType.GatheringComplete },
        { NoticeType.RESOURCES_RECEIVED, ToastType.GiftReceived },
        { NoticeType.RESOURCES_RETURNED, ToastType.GiftReturned },
    };

    /// <summary>
    /// New and changed notices replace the stored ones with the same id. Once the game is loaded, a notice not
    /// seen before is announced by its kind's toast, which carries the notice and its sender.
    /// </summary>
    public void OnNoticesUpdate(List<Notice> newNotices) {
        if (newNotices == null) {
            return;
        }
        var hasTrx = notices.BeginTransaction();
        foreach (var notice in newNotices) {
            if (notice == null) {
                continue;
            }
            ToastType toastType;
            if (gameLoaded && !notices.ContainsKey(notice.id) && noticeToasts.TryGetValue(notice.type, out toastType)) {
                var toast = new ToastOverlayController<ToastType>.ToastNotification(toastType, OnToastClick);
                toast.arguments = new object[] { notice.fromUsername ?? string.Empty };
                toast.data = notice;
                EnqueueToast(toast);
            }
            notices[notice.id] = notice;
            if (notice.id > lastId) {
                lastId = notice.id;
            }
        }
        if (hasTrx) {
            notices.CommitTransaction();
        }
    }

    /// <summary>
    /// Transient notices are only the latest batch: the previous batch is dropped.
    /// </summary>
    public void OnTransientNoticesUpdate(List<Notice> newNotices) {
        if (newNotices == null) {
            return;
        }
        var hasTrx = transientNotices.BeginTransaction();
        transientNotices.Clear();
        foreach (var notice in newNotices) {
            if (notice != null) {
                transientNotices[notice.id] = notice;
            }
        }
        if (hasTrx) {
            transientNotices.CommitTransaction();
        }
    }

    public void OnLastViewedIdUpdate(int viewedId) {
        if (viewedId > lastViewedId) {
            lastViewedId = viewedId;
        }
    }

    /// <summary>
    /// The news list showed notices up to this id; the server keeps it for the next session.
    /// </summary>
    public void SetLastViewedId(int viewedId) {
        if (viewedId <= lastViewedId) {
            return;
        }
        lastViewedId = viewedId;
        MessageManager.SetNoticesLastViewedId(viewedId, KrakenUtility.GetDefaultSuccessCallback(), KrakenUtility.GetDefaultFailureCallback());
        NotifyNoticeViewedObservers();
    }

    /// <summary>
    /// A report dialog for this notice was closed.
    /// </summary>
    public void SetLastClosedId(int closedId) {
        if (closedId <= lastClosedId) {
            return;
        }
        lastClosedId = closedId;
        PlayerPrefs.SetInt(KEY_LAST_CLOSED_ID, closedId);
        NotifyNoticeViewedObservers();
    }

    /// <summary>
    /// Reports up to this time count as viewed (their badges go away).
    /// </summary>
    public void SetLastViewedCombatTimestamp(int timestamp) {
        if (timestamp <= lastViewedCombatTimestamp) {
            return;
        }
        lastViewedCombatTimestamp = timestamp;
        PlayerPrefs.SetInt(KEY_LAST_VIEWED_COMBAT_TIMESTAMP, timestamp);
        NotifyNoticeViewedObservers();
    }

    public int GetAllyNoticeCount() {
        int count = 0;
        foreach (var notice in notices.Values) {
            if (notice.isAllyNotice) {
                count++;
            }
        }
        return count;
    }

    public void AddNoticeViewedCallback(ObserverCallback callback) {
        noticeViewedObservable.Observe(callback);
    }

    public void RemoveNoticeViewedCallback(ObserverCallback callback) {
        noticeViewedObservable.RemoveObservation(callback);
    }

    public void NotifyNoticeViewedObservers() {
        noticeViewedObservable.NotifyObserversSafe();
    }

    /// <summary>
    /// Toasts about attacks and reports open the reports list.
    /// </summary>
    public void OnToastClick(ToastOverlayController<ToastType>.ToastNotification toast) {
        switch (toast.type) {
            case ToastType.IncomingAttackOnOwnCity:
            case ToastType.IncomingAttackOnResourceNode:
            case ToastType.CityAttacked:
            case ToastType.BattleComplete:
            case ToastType.Scouted:
            case ToastType.ScoutingComplete:
            case ToastType.GatheringComplete:
                KrakenScreenController.Instance.ShowDialog<CombatDialogController>();
                break;
            default:
                KrakenScreenController.Instance.ShowDialog<NewsDialogController>();
                break;
        }
    }
}
