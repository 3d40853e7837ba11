/// <summary>
/// Quest families; each has its own quest class (BaseQuest.GetQuestClassByType) and server paths.
/// </summary>
public enum QuestType
{
	NON_QUEST = 0,
	CITY_QUEST = 1,
	CITY_TIMER_QUEST = 2,
	CLAN_TIMER_QUEST = 3,
	REALM_QUEST = 4,
	STORY_QUEST = 5
}
