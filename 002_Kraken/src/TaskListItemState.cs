/// <summary>
/// Where a task card of the task list stands, which picks its look and buttons.
/// </summary>
public enum TaskListItemState
{
    UNSTARTED,
    LOCKED,
    LOCKED_JOIN_CLAN,
    ONGOING,
    ONGOING_LEADERBOARD,
    COLLECTABLE,
    FINISHED,
}
