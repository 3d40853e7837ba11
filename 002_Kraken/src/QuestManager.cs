/*
 * Fetches quests, and starts, cancels or collects rewards for a single quest, by choosing a server
 * endpoint from the quest kind. GetQuests and GetQuestsFor send no parameters. The three per-quest
 * actions send only the quest's questInstanceId and pick the path from the quest object's runtime
 * type. The chosen path and the caller's callbacks go to the shared remote client, and reward
 * collection returns a typed packet through the inherited Wrap helper.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JALMELIO;

public class QuestManager : BaseManager
{
    /*
     * GetQuests
     */
    public static void GetQuests(RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/quests/get_quests/", success, failure, retry);
    }

    /*
     * GetQuestsFor
     */
    public static void GetQuestsFor(QuestType type, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        // The path is chosen from five QuestType values, and any other value leaves it null; that
        // null is what PerformRemoteCall receives.
        string url = null;
        if(type == QuestType.CITY_QUEST)
        {
            url = "game/quests/get_city_quests/";
        }
        else if(type == QuestType.CITY_TIMER_QUEST)
        {
            url = "game/quests/get_city_timer_quests/";
        }
        else if(type == QuestType.CLAN_TIMER_QUEST)
        {
            url = "game/quests/get_clan_timer_quests/";
        }
        else if(type == QuestType.REALM_QUEST)
        {
            url = "game/quests/get_realm_quests/";
        }
        else if(type == QuestType.STORY_QUEST)
        {
            url = "game/quests/get_story_quests/";
        }

        KrakenApplication.Instance.remoteClient.PerformRemoteCall(url, success, failure, retry);
    }

    /*
     * StartQuest
     */
    public static void StartQuest(BaseQuest quest, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> param = new Dictionary<string, object> { { "quest_instance_id", quest.questInstanceId } };

        string url = null;
        // GetType() comparisons match exact classes only, so an instance of a subclass of, say,
        // RealmQuest selects no path. Because the exact types exclude each other, the standalone
        // first if and the following else-if chain never both assign: a CityTimerQuest skips every
        // later branch and keeps the city timer path.
        if(quest.GetType() == typeof(CityTimerQuest))
        {
            url = "game/quests/start_city_timer_quest/";
        }
        if(quest.GetType() == typeof(ClanTimerQuest))
        {
            url = "game/quests/start_clan_timer_quest/";
        }
        else if(quest.GetType() == typeof(RealmQuest))
        {
            url = "game/quests/start_realm_quest/";
        }
        else if(quest.GetType() == typeof(StoryQuest))
        {
            url = "game/quests/start_story_quest/";
        }

        KrakenApplication.Instance.remoteClient.PerformRemoteCall(url, param, success, failure, retry);
    }

    /*
     * CancelQuest
     */
    public static void CancelQuest(BaseQuest quest, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        // Uses the same exact-type dispatch as StartQuest over the same four quest classes, so any
        // other class, CityQuest included, leaves the path null.
        Dictionary<string, object> param = new Dictionary<string, object> { { "quest_instance_id", quest.questInstanceId } };

        string url = null;
        if(quest.GetType() == typeof(CityTimerQuest))
        {
            url = "game/quests/cancel_city_timer_quest/";
        }
        if(quest.GetType() == typeof(ClanTimerQuest))
        {
            url = "game/quests/cancel_clan_timer_quest/";
        }
        else if(quest.GetType() == typeof(RealmQuest))
        {
            url = "game/quests/cancel_realm_quest/";
        }
        else if(quest.GetType() == typeof(StoryQuest))
        {
            url = "game/quests/cancel_story_quest/";
        }

        KrakenApplication.Instance.remoteClient.PerformRemoteCall(url, param, success, failure, retry);
    }

    /*
     * CollectQuestRewards
     */
    public static void CollectQuestRewards(BaseQuest quest, RemoteSuccessCallback<RewardCollectingPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> param = new Dictionary<string, object> { { "quest_instance_id", quest.questInstanceId } };

        string url = null;
        // Unlike starting and cancelling, collection also accepts CityQuest, giving five classes.
        // Each of the three leading ifs stands alone, but exact type matching still lets at most
        // one branch assign.
        if(quest.GetType() == typeof(CityQuest))
        {
            url = "game/quests/collect_city_quest_rewards/";
        }
        if(quest.GetType() == typeof(CityTimerQuest))
        {
            url = "game/quests/collect_city_timer_quest_rewards/";
        }
        if(quest.GetType() == typeof(ClanTimerQuest))
        {
            url = "game/quests/collect_clan_timer_quest_rewards/";
        }
        else if(quest.GetType() == typeof(RealmQuest))
        {
            url = "game/quests/collect_realm_quest_rewards/";
        }
        else if(quest.GetType() == typeof(StoryQuest))
        {
            url = "game/quests/collect_story_quest_rewards/";
        }

        KrakenApplication.Instance.remoteClient.PerformRemoteCall(url, param, Wrap<RewardCollectingPacket>(success), failure, retry);
    }
}
