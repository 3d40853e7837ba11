/*
 * Keeps the player's quest data in one QuestInfo object and exposes it through typed accessors.
 * The constructor registers OnQuestInfoUpdated as the remote client's response hook for "quests".
 * OnGameStateUpdate sends a game state's quests through the same method. When incoming data
 * differs, it is copied into the existing QuestInfo with Update, and observers of
 * observableQuestInfo are notified. Because the same instance is kept and changed in place,
 * references obtained from questInfo or observableQuestInfo stay current. Badge counts and lookup
 * helpers all read the lists held by QuestInfo.
 */
using System.Collections.Generic;
using JALMELIO.Observation;
using JALMELIO;
using System;
using System.Linq;

public class QuestStore : KrakenBaseStore<QuestStore> {
    protected QuestInfo _questInfo;

    public ObservableObject<QuestInfo> observableQuestInfo;

    public QuestStore () {
        var krakenApp = KrakenApplication.Instance;
        krakenApp.remoteClient.AddResponseHook<QuestInfo>("quests", this, OnQuestInfoUpdated);

        // Creates the QuestInfo and wraps it in an observable that is handed to storeTrx.Add.
        // Later updates mutate this same object instead of replacing it.
        if (_questInfo == null) {
            _questInfo = new QuestInfo();
            storeTrx.Add(observableQuestInfo = new ObservableObject<QuestInfo>());
            observableQuestInfo.val = _questInfo;
        }
    }

    public QuestInfo questInfo {
        get {
            return _questInfo;
        }
    }

    public System.DateTime questRefreshTime {
        get {
            // Picks the earlier of the two refresh timestamps. Both nullable values must be set,
            // because .Value on a null throws InvalidOperationException.
            int time = Math.Min(_questInfo.cityTimerQuestRefreshTime.Value, _questInfo.realmQuestRefreshTime.Value);
            return KrakenUtility.TimestampToDateTime(time);
        }
    }

    public int? lastUpdated {
        get {
            return _questInfo.lastUpdated;
        }
    }

    public int cityTimerQuestOngoing {
        get {
            // A missing count reads as 0.
            return this._questInfo.cityTimerQuestOngoing ?? 0;
        }
    }

    public int cityTimerQuestSlotsRemaining {
        get {
            // A missing count reads as int.MaxValue, so the badge logic treats slots as available.
            return this._questInfo.cityTimerQuestSlotsRemaining ?? int.MaxValue;
        }
    }

    /// <summary>
    /// Completed quests take priority: if any are completed, the badge shows only that number.
    /// Otherwise it shows the actionable count, but only while slots remain. For example, 3
    /// actionable and 1 completed give 1; 3 actionable, 0 completed and 0 slots give 0.
    /// </summary>
    public int cityTimerQuestBadgeCount {
        get {
            int count = 0;
            int completedCount = 0;
            foreach (var quest in cityTimerQuests) {
                if (quest.actionable) {
                    count++;
                }
                if (quest.completed){
                    completedCount++;
                }
            }
            int resultCount = 0;
            if(completedCount > 0) {
                resultCount += completedCount;
            } else if(cityTimerQuestSlotsRemaining > 0) {
                resultCount += count;
            }
            
            return resultCount;
        }
    }

    public int clanTimerQuestOngoing {
        get {
            return this._questInfo.clanTimerQuestOngoing ?? 0;
        }
    }

    public int clanTimerQuestSlotsRemaining {
        get {
            return this._questInfo.clanTimerQuestSlotsRemaining ?? int.MaxValue;
        }
    }

    /// <summary>
    /// Same rule as cityTimerQuestBadgeCount, applied to clan timer quests and clan slots.
    /// </summary>
    public int clanTimerQuestBadgeCount {
        get {
            int count = 0;
            int completedCount = 0;
            foreach (var quest in clanTimerQuests) {
                if (quest.actionable) {
                    count++;
                }

                if(quest.completed) {
                    completedCount++;
                }
            }
            int resultCount = 0;
            if(completedCount > 0) {
                resultCount += completedCount;
            } else if(clanTimerQuestSlotsRemaining > 0) {
                resultCount += count;
            }
            
            return resultCount;
        }
    }

    public List<CityQuest> cityQuests {
        get {
            return this._questInfo.cityQuests;
        }
    }

    public List<CityTimerQuest> cityTimerQuests {
        get {
            return this._questInfo.cityTimerQuests;
        }
    }

    public List<ClanTimerQuest> clanTimerQuests {
        get {
            return this._questInfo.clanTimerQuests;
        }
    }

    public List<RealmQuest> realmQuests {
        get {
            return this._questInfo.realmQuests;
        }
    }

    public List<StoryQuest> storyQuests {
        get {
            return this._questInfo.storyQuests;
        }
    }

    /// <summary>
    /// Opens the task list dialog whatever the toast contains.
    /// </summary>
    public void OnToastClick (ToastOverlayController<ToastType>.ToastNotification toast) {
        KrakenScreenController.Instance.ShowDialog<TaskListDialogController>();
    }

    /// <summary>
    /// Null input is ignored. Equal data causes no update and no notification, so observers hear
    /// only of real changes.
    /// </summary>
    public void OnQuestInfoUpdated (QuestInfo questInfo) {
        if (questInfo == null)
            return;

        if (!this._questInfo.Equals(questInfo)) {
            _questInfo.Update(questInfo);
            this.observableQuestInfo.NotifyObservers();
        }
    }

    public void OnGameStateUpdate (GameState gameState) {
        OnQuestInfoUpdated(gameState.quests);
    }

    /// <summary>
    /// Chooses the list by the exact type of T; any other T, including subclasses, yields null. An
    /// empty list also yields null.
    /// </summary>
    public T GetFirstQuest<T>() where T : BaseQuest {
        BaseQuest quest = null;

        if (typeof(T) == typeof(CityQuest)) {
            List<CityQuest> cityQuests = this._questInfo.cityQuests;
            quest = cityQuests.Count == 0 ? null : cityQuests[0];
        }
        else if (typeof(T) == typeof(CityTimerQuest)) {
            List<CityTimerQuest> cityTimerQuests = this._questInfo.cityTimerQuests;
            quest = cityTimerQuests.Count == 0 ? null : cityTimerQuests[0];
        }
        else if (typeof(T) == typeof(ClanTimerQuest)) {
            List<ClanTimerQuest> clanTimerQuests = this._questInfo.clanTimerQuests;
            quest = clanTimerQuests.Count == 0 ? null : clanTimerQuests[0];
        } else if (typeof(T) == typeof(RealmQuest)) {
            List<RealmQuest> realmQuests = this._questInfo.realmQuests;
            quest = realmQuests.Count == 0 ? null : realmQuests[0];
        } else if (typeof(T) == typeof(StoryQuest)) {
            List<StoryQuest> storyQuests = this._questInfo.storyQuests;
            quest = storyQuests.Count == 0 ? null : storyQuests[0];
        }

        return (T)quest;
    }

    /// <summary>
    /// Scans the whole list without stopping early. With duplicate ids the last match wins; with no
    /// match it returns null.
    /// </summary>
    private T FindQuest<T>(List<T> quests, int targetQuestId) where T : BaseQuest {
        T foundQuest = null;

        foreach (var item in quests) {
            if (item.questInstanceId == targetQuestId) {
                foundQuest = item;
            }
        }

        return foundQuest;
    }

    /// <summary>
    /// Dispatches on the exact type of T, like GetFirstQuest. Unlisted types return null.
    /// </summary>
    public T FindQuest<T>(int questId) where T : BaseQuest {
        BaseQuest quest = null;

        if (typeof(T) == typeof(CityQuest)) {
            quest = FindQuest(this._questInfo.cityQuests, questId);
        } else if (typeof(T) == typeof(CityTimerQuest)) {
            quest = FindQuest(this._questInfo.cityTimerQuests, questId);
        } else if (typeof(T) == typeof(ClanTimerQuest)) {
            quest = FindQuest(this._questInfo.clanTimerQuests, questId);
        } else if (typeof(T) == typeof(RealmQuest)) {
            quest = FindQuest(this._questInfo.realmQuests, questId);
        } else if (typeof(T) == typeof(StoryQuest)) {
            quest = FindQuest(this._questInfo.storyQuests, questId);
        }

        return (T)quest;
    }
}
