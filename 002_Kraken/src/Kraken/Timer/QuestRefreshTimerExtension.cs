
/*
 * Creates a QuestRefreshTimerTracker, falling back to QuestStore's shared questInfo when no model
 * is passed.
 */
namespace Kraken.Timer {
public static class QuestRefreshTimerExtension {
	public static AbstractTimerTracker CreateTracker (
		QuestInfo model,
		TimerType timerType,
		int id)
	{
		QuestInfo quest = model;
		if (model == null)
		{
			quest = QuestStore.Instance.questInfo;
		}	
		return new QuestRefreshTimerTracker (id, timerType, quest);
	}
}
}
