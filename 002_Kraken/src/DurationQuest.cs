/// <summary>
/// A city or clan duration quest: the quest it wraps and, once started, when it began and when it
/// completes (server timestamps). questType holds the QuestType as a short.
/// </summary>
public class DurationQuest
{
	public int id;
	public short questType;
	public BaseQuest quest;
	public int? startDate;
	public int? duration;
	public int? completionDate;

	public bool Started
	{
		get
		{
			return startDate.HasValue;
		}
	}
}
