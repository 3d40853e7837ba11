/// <summary>
/// One user leaderboard entry; score is an unsigned 64-bit value.
/// </summary>
public class LeaderboardUser
{
    public int userId;
    public string username;
    public ulong score;
    public int? groupId;
    public string groupTag;
    public int? rank;
    public int avatarId;
    public int avatarType;
}
