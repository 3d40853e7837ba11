using System.Collections.Generic;

/// <summary>
/// The duration quests as the server sends them under "duration_quests": the city and clan quest
/// lists and, for each, when the list is refreshed next. A part missing from a payload stays null.
/// </summary>
public class DurationQuestInfo
{
	/// <summary>
	/// Refresh timing of one quest list: the refresh period and the next refresh time.
	/// </summary>
	public class QuestUpdate
	{
		public int duration;
		public int? nextRefresh;
	}

	public List<DurationQuest> cityQuests;
	public List<DurationQuest> clanQuests;
	public QuestUpdate cityQuestUpdate;
	public QuestUpdate clanQuestUpdate;
	public int? lastUpdated;
}
