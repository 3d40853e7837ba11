/// <summary>
/// Times the refresh of either city or clan duration quests from one shared DurationQuestInfo, and
/// the timer type picks which update record is read. GetDuration returns that record's duration, or
/// -1 when the model or the record is missing or the type matches neither. FinishTime returns the
/// record's next refresh time, and the free state is that same moment.
/// </summary>
public class DurationQuestRefreshTimerTracker : AbstractTimerTracker {

	private DurationQuestInfo	model;

	public DurationQuestRefreshTimerTracker(int id, TimerType timerType, DurationQuestInfo model)
		: base(id, timerType, false, false, false, false)
	{
		UpdateModel(model);
	}
	
	public override bool UpdateModel(object model)
	{
		this.model = (DurationQuestInfo)model;
		
		return base.UpdateModel(model);
	}

	#region implemented abstract members of TimerTracker

	public override int GetDuration ()
	{
		if(model == null)
		{
			return -1;
		}
		
		if(timerType == TimerType.QUESTING_CITY_DURATION_QUEST_REFRESH)
		{
			return model.cityQuestUpdate != null ? model.cityQuestUpdate.duration : -1;
		}
		
		if(timerType == TimerType.QUESTING_CLAN_DURATION_QUEST_REFRESH)
		{
			return model.clanQuestUpdate != null ? model.clanQuestUpdate.duration : -1;
		}
		
		return -1;
	}

	public override bool IsStarted ()
	{
		return model != null;
	}

	public override bool CanBeHelped ()
	{
		return false;
	}

	public override int FreeStateTime ()
	{
		return FinishTime();
	}

	public override int FinishTime ()
	{
		int				finishedTime = 0;
		
		if(timerType == TimerType.QUESTING_CITY_DURATION_QUEST_REFRESH)
		{
			// A null nextRefresh falls back to finishedTime, which is 0.
			return model.cityQuestUpdate != null ? model.cityQuestUpdate.nextRefresh.GetValueOrDefault(finishedTime) : finishedTime;
		}
		
		if(timerType == TimerType.QUESTING_CLAN_DURATION_QUEST_REFRESH)
		{
			return model.clanQuestUpdate != null ? model.clanQuestUpdate.nextRefresh.GetValueOrDefault(finishedTime) : finishedTime;
		}
		
		// A timer type that is neither city nor clan also finishes at 0.
		return finishedTime;
	}

	#endregion
}
