/// <summary>
/// Another player's user, clan info, ally and ally stats in one record.
/// </summary>
public class OtherUser
{
    public User user;
    public GroupInfo groupInfo;
    public Ally ally;
    public AllyStatsInfo allyStatsInfo;
}
