/// <summary>
/// One clan leaderboard entry; groupId and rank may be null.
/// </summary>
public class LeaderboardGroup
{
    public int? groupId;
    public int? groupAvatarId;
    public string groupName;
    public string groupTag;
    public long score;
    public int? rank;
}
