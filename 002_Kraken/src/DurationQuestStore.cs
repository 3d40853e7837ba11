using System.Collections.Generic;
using JALMELIO.Observation;

/// <summary>
/// Holds the city and clan duration quests (one DurationQuestInfo kept for the life of the store,
/// updated in place from "duration_quests" responses) and counts the quests waiting to be
/// collected.
/// </summary>
public class DurationQuestStore : KrakenBaseStore<DurationQuestStore> {

    public readonly ObservableObject<DurationQuestInfo> observableQuestInfo;

    public DurationQuestStore() {
        storeTrx.Add(observableQuestInfo = new ObservableObject<DurationQuestInfo>());
        observableQuestInfo.val = new DurationQuestInfo();
        KrakenApplication.Instance.remoteClient.AddResponseHook<DurationQuestInfo>("duration_quests", this, OnDurationQuestInfoUpdate);
    }

    public DurationQuestInfo QuestInfo {
        get { return observableQuestInfo.val; }
    }

    /// <summary>
    /// Parts missing from the payload are kept as they were.
    /// </summary>
    public void OnDurationQuestInfoUpdate(DurationQuestInfo update) {
        if (update == null) {
            return;
        }
        var info = QuestInfo;
        if (update.cityQuests != null) {
            info.cityQuests = update.cityQuests;
        }
        if (update.clanQuests != null) {
            info.clanQuests = update.clanQuests;
        }
        if (update.cityQuestUpdate != null) {
            info.cityQuestUpdate = update.cityQuestUpdate;
        }
        if (update.clanQuestUpdate != null) {
            info.clanQuestUpdate = update.clanQuestUpdate;
        }
        if (update.lastUpdated.HasValue) {
            info.lastUpdated = update.lastUpdated;
        }
        observableQuestInfo.NotifyObservers();
    }

    public DurationQuest FindQuest(QuestType questType, int questId) {
        List<DurationQuest> quests = null;
        if (questType == QuestType.CITY_TIMER_QUEST) {
            quests = QuestInfo.cityQuests;
        } else if (questType == QuestType.CLAN_TIMER_QUEST) {
            quests = QuestInfo.clanQuests;
        }
        if (quests == null) {
            return null;
        }
        foreach (var quest in quests) {
            if (quest != null && quest.id == questId) {
                return quest;
            }
        }
        return null;
    }

    public int CityQuestBadgeCount {
        get { return CountFinished(QuestInfo.cityQuests); }
    }

    public int ClanQuestBadgeCount {
        get { return CountFinished(QuestInfo.clanQuests); }
    }

    /// <summary>
    /// Server time of the next city quest refresh, 0 when none is known.
    /// </summary>
    public int NextCityQuestRefresh {
        get { return QuestInfo.cityQuestUpdate != null ? QuestInfo.cityQuestUpdate.nextRefresh.GetValueOrDefault(0) : 0; }
    }

    public int NextClanQuestRefresh {
        get { return QuestInfo.clanQuestUpdate != null ? QuestInfo.clanQuestUpdate.nextRefresh.GetValueOrDefault(0) : 0; }
    }

    /// <summary>
    /// Started quests whose time has run out: they wait to be collected.
    /// </summary>
    private static int CountFinished(List<DurationQuest> quests) {
        if (quests == null) {
            return 0;
        }
        int count = 0;
        foreach (var quest in quests) {
            if (quest != null && quest.startDate.HasValue && quest.completionDate.HasValue
                && Singleton<TimeSyncStore>.Instance.TimeRemained(quest.completionDate.Value).TotalSeconds <= 0) {
                count++;
            }
        }
        return count;
    }
}
