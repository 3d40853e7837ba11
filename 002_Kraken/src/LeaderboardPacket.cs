/*
 * Leaderboard response: top lists for user power, user troop kills and clan power, plus a single
 * separate entry for the user on each of these three boards.
 */
using System.Collections.Generic;

public class LeaderboardPacket
{
    public List<LeaderboardUser> userPowerLeaderboardLeaders;
    public List<LeaderboardUser> userTroopkillLeaderboardLeaders;

    public List<LeaderboardGroup> groupPowerLeaderboardLeaders;

    public LeaderboardUser userPowerLeaderboardUserInfo;
    public LeaderboardUser userTroopkillLeaderboardUserInfo;

    public LeaderboardGroup groupPowerLeaderboardUserInfo;
}
