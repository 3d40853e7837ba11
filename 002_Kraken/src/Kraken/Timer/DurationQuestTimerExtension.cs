/*
 * Builds a DurationQuestTimerTracker from the given quest. When none is passed, it looks the quest
 * up by id in DurationQuestStore under the city or clan quest type that timerType selects.
 */
namespace Kraken.Timer {
public static class DurationQuestTimerExtension {
	public static AbstractTimerTracker CreateTracker (DurationQuest model, TimerType timerType, int id)
	{
		DurationQuest quest = model;
		DurationQuestStore store = DurationQuestStore.Instance;
		
		if (model == null)
		{
			if (timerType == TimerType.QUESTING_CITY_DURATION_QUEST_ACTIVE)
			{
				quest = store.FindQuest(QuestType.CITY_TIMER_QUEST, id);
			}
			else if (timerType == TimerType.QUESTING_CLAN_DURATION_QUEST_ACTIVE)
			{
				quest = store.FindQuest(QuestType.CLAN_TIMER_QUEST, id);
			}
			else
			{
				// Other timer types are logged as errors and still get a tracker, holding a null
				// quest.
				JALMELIO.Utility.Logging.LogError("Invalid duration quest timer type " + timerType.ToString());
			}
		}

		return new DurationQuestTimerTracker (id, timerType, quest);
	}
}
}
