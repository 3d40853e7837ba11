/// <summary>
/// Tracks the refresh countdown for city, clan or realm timer quests from one shared QuestInfo,
/// with timerType choosing which refresh timestamp is read. Duration is the time still remaining
/// rather than the full period, so it shrinks as server time advances.
/// </summary>
public class QuestRefreshTimerTracker : AbstractTimerTracker {
	private QuestInfo model;
	
	public QuestRefreshTimerTracker (int id, TimerType timerType, QuestInfo model) : 
			base (id, timerType, false, false, false, false)
	{
		UpdateModel (model);
	}
	
	public override bool UpdateModel (object model)
	{
		this.model = (QuestInfo)model;
		return base.UpdateModel (model);
	}
	
	public override int GetDuration()
	{
		// -1 signals no model; the same value is returned for a timer type that has no refresh
		// field.
		if (model == null) { return -1; }
		
		if (timerType == TimerType.QUESTING_CITY_TIMER_QUEST_REFRESH)
		{
			// TimeRemained yields a TimeSpan whose TotalSeconds are truncated toward zero, e.g.
			// 59.8 seconds becomes 59.
			return (int)(TimeSyncStore.Instance.TimeRemained(model.cityTimerQuestRefreshTime.Value).TotalSeconds); 
		}
		else if (timerType == TimerType.QUESTING_CLAN_TIMER_QUEST_REFRESH)
		{
			return (int)(TimeSyncStore.Instance.TimeRemained(model.clanTimerQuestRefreshTime.Value).TotalSeconds);  
		}
		else if (timerType == TimerType.QUESTING_REALM_QUEST_REFRESH)
		{
			return (int)(TimeSyncStore.Instance.TimeRemained(model.realmQuestRefreshTime.Value).TotalSeconds);  
		}
		return -1;
	}
	
	public override bool IsStarted()
	{
		return model != null;
	}
	
	public override bool CanBeHelped()
	{
		return false;
	}
	
	public override int FreeStateTime()
	{
		// Unset refresh times and unknown timer types both give 0, so the free state and the
		// finish coincide at the refresh timestamp.
		if (timerType == TimerType.QUESTING_CITY_TIMER_QUEST_REFRESH)
		{
			return model.cityTimerQuestRefreshTime.GetValueOrDefault(0); 
		}
		else if (timerType == TimerType.QUESTING_CLAN_TIMER_QUEST_REFRESH)
		{
			return model.clanTimerQuestRefreshTime.GetValueOrDefault(0);
		}
		else if (timerType == TimerType.QUESTING_REALM_QUEST_REFRESH)
		{
			return model.realmQuestRefreshTime.GetValueOrDefault(0); 
		}
		return 0;
	}
	
	public override int FinishTime()
	{
		if (timerType == TimerType.QUESTING_CITY_TIMER_QUEST_REFRESH)
		{
			return model.cityTimerQuestRefreshTime.GetValueOrDefault(0); 
		}
		else if (timerType == TimerType.QUESTING_CLAN_TIMER_QUEST_REFRESH)
		{
			return model.clanTimerQuestRefreshTime.GetValueOrDefault(0);
		}
		else if (timerType == TimerType.QUESTING_REALM_QUEST_REFRESH)
		{
			return model.realmQuestRefreshTime.GetValueOrDefault(0); 
		}
		return 0;
	}
}
