/*
 * Static wrappers for duration quest requests on the application's remote client. Fetching by
 * type, starting and collecting each choose one of two endpoint paths from the quest type, city or
 * clan timer quest, and send the same call shape to either. Start and collect take a DurationQuest
 * and send its id as "quest_instance_id".
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using JALMELIO;

public class DurationQuestManager : BaseManager
{
    public static void GetQuests(
        RemoteSuccessCallback<JObject> success, 
        RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/duration_quests/get_quests/",
                success,
                failure,
                retry
            );
    }

    /// <summary>
    /// Picks the path from questType: CITY_TIMER_QUEST maps to get_city_quests and CLAN_TIMER_QUEST
    /// to get_clan_quests, and no payload is sent.
    /// </summary>
    public static void GetQuestsByType(QuestType questType,
        RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        string URL = null;
        if (questType == QuestType.CITY_TIMER_QUEST) {
            URL = "game/duration_quests/get_city_quests/";
        }
        else if (questType == QuestType.CLAN_TIMER_QUEST) {
            URL = "game/duration_quests/get_clan_quests/";
        }

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                URL,
                success,
                failure,
                retry
            );
    }

    public static void StartQuest(
        DurationQuest quest, 
        RemoteSuccessCallback<JObject> success,
        RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>()
        {
            { "quest_instance_id", quest.id },
        };

        // DurationQuest.questType is compared against the enum cast to short, so the stored number
        // must equal the enum member's numeric value for a path to be chosen.
        string kURL = null;
        if (quest.questType == (short) QuestType.CITY_TIMER_QUEST) {
            kURL = "game/duration_quests/start_city_quest/";
        }
        else if (quest.questType == (short) QuestType.CLAN_TIMER_QUEST) {
            kURL = "game/duration_quests/start_clan_quest/";
        }

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                kURL,
                payload,
                success,
                failure,
                retry
            );
    }

    /// <summary>
    /// Mirrors StartQuest's city or clan path choice, but success expects a RewardCollectingPacket
    /// and goes through Wrap.
    /// </summary>
    public static void CollectQuest(
        DurationQuest quest,
        RemoteSuccessCallback<RewardCollectingPacket> success,
        RemoteFailureCallback<JObject> failure = null,
        bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>()
        {
            { "quest_instance_id", quest.id }
        };

        string url = null;
        if (quest.questType == (short) QuestType.CITY_TIMER_QUEST) {
            url = "game/duration_quests/collect_city_quest/";
        }
        else if (quest.questType == (short) QuestType.CLAN_TIMER_QUEST) {
            url = "game/duration_quests/collect_clan_quest/";
        }

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                  url,
                  payload,
                  Wrap(success),
                  failure,
                  retry
              );
    }
}
