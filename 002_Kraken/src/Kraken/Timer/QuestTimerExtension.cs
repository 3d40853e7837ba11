/*
 * Creates a QuestTimerTracker. When no quest is passed, it looks one up by id, and the timer type
 * chooses which quest class to search among city, clan, realm and story quests.
 */
namespace Kraken.Timer {
public static class QuestTimerExtension {
	public static AbstractTimerTracker CreateTracker (TimerQuest model, TimerType timerType, int id)
	{
		TimerQuest quest = model;
		QuestStore store = QuestStore.Instance;
		
		if (model == null)
		{
			if (timerType == TimerType.QUESTING_CITY_TIMER_QUEST_ACTIVE)
			{
				quest = store.FindQuest<CityTimerQuest>(id);
			}
			else if (timerType == TimerType.QUESTING_CLAN_TIMER_QUEST_ACTIVE)
			{
				quest = store.FindQuest<ClanTimerQuest>(id);
			}
			else if (timerType == TimerType.QUESTING_REALM_QUEST_ACTIVE)
			{
				quest = store.FindQuest<RealmQuest>(id);
			}
			else if (timerType == TimerType.QUESTING_STORY_QUEST_ACTIVE)
			{
				quest = store.FindQuest<StoryQuest>(id);		
			}
		}

		// Any other timer type with no model yields a tracker holding null.
		return new QuestTimerTracker (id, timerType, quest);
	}
}
}
