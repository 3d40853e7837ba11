/*
 * Fetches three leaderboards: user power, user troop kills and group power. Each uses the
 * PerformRemoteCall overload without a request dictionary, so the route alone chooses the board.
 * All three share the LeaderboardPacket result type and pass success through Wrap.
 */
using JALMELIO;
using Newtonsoft.Json.Linq;

public class LeaderboardManager : BaseManager
{
    public static void GetUserPowerLeaderboard(RemoteSuccessCallback<LeaderboardPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/leaderboard/get_user_power_leaderboard/", Wrap(success), failure, retry);
    }

    public static void GetUserTroopkillLeaderboard(RemoteSuccessCallback<LeaderboardPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/leaderboard/get_user_troopkill_leaderboard/", Wrap(success), failure, retry);
    }

    public static void GetGroupPowerLeaderboard(RemoteSuccessCallback<LeaderboardPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/leaderboard/get_group_power_leaderboard/", Wrap(success), failure, retry);
    }
}
