/// <summary>
/// The city goals in full: the task list of the city quests, the current goal first, each with its progress and
/// rewards and a collect button once it is done.
/// </summary>
public class CityGoalDialogController : TaskDetailsDialogController
{
    public override void Setup(params object[] args)
    {
        base.Setup(QuestType.CITY_QUEST, BaseQuest.GetQuestTypeName(QuestType.CITY_QUEST));
    }
}
