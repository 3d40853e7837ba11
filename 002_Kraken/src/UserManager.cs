/*
 * Requests user data from the server: the player's own game state, the account linked to a
 * Facebook, Game Center or Google Play Games identity, another player's packet, and an avatar
 * choice. Each call passes false as the extra trailing argument to PerformRemoteCall. Each also
 * routes its success callback through the inherited Wrap helper, typed to the expected packet, or
 * to JObject for avatar selection.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using JALMELIO;

public class UserManager : BaseManager
{
    public static void GetUserPacket(List<string> parameters, RemoteSuccessCallback<GameState> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> args = new Dictionary<string, object>();
        // Each requested name becomes a key set to true, so ["a", "b"] sends a: true and b: true.
        // An empty list sends no keys. A repeated name makes Dictionary.Add throw
        // ArgumentException, and a null list throws before any request is made.
        foreach(string paramName in parameters)
        {
            args.Add(paramName, true);
        }
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/user/get_user_packet/", args, Wrap<GameState>(success), failure, retry, false);
    }

    /// <summary>
    /// The failure callback has no default here, unlike most methods, so callers of the three
    /// identity lookups must pass it, even if only as null.
    /// </summary>
    public static void GetUserByFacebookIdentifier(string facebookId, RemoteSuccessCallback<LinkedFacebookUserPacket> success, RemoteFailureCallback<JObject> failure, bool retry = true)
    {
        Dictionary<string, object> args = new Dictionary<string, object> { { "facebook_identifier", facebookId } };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/user/get_user_by_facebook_identifier/", args, Wrap<LinkedFacebookUserPacket>(success), failure, retry, false);
    }

    public static void GetUserByGameCenterIdentifier(string gameCenterId, RemoteSuccessCallback<LinkedGameCenterUserPacket> success, RemoteFailureCallback<JObject> failure, bool retry = true)
    {
        Dictionary<string, object> args = new Dictionary<string, object> { { "game_center_identifier", gameCenterId } };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/user/get_user_by_game_center_identifier/", args, Wrap<LinkedGameCenterUserPacket>(success), failure, retry, false);
    }

    public static void GetUserByGooglePlayGameServiceIdentifier(string gpgsPlayerId, RemoteSuccessCallback<LinkedGooglePlayUserPacket> success, RemoteFailureCallback<JObject> failure, bool retry = true)
    {
        Dictionary<string, object> args = new Dictionary<string, object> { { "gpgs_player_id", gpgsPlayerId } };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/user/get_user_by_gpgs_identifier/", args, Wrap<LinkedGooglePlayUserPacket>(success), failure, retry, false);
    }

    /// <summary>
    /// Both callbacks default to null, so the packet can be requested without handling its result.
    /// </summary>
    public static void GetOtherUserPacket(int otherUserId, RemoteSuccessCallback<OtherUserPacket> success = null, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> args = new Dictionary<string, object> { { "other_user_id", otherUserId } };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/user/get_other_user_packet/", args, Wrap<OtherUserPacket>(success), failure, retry, false);
    }

    public static void SelectAvatar(int avatarType, int avatarId, RemoteSuccessCallback<JObject> success = null, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> args = new Dictionary<string, object> { { "avatar_type", avatarType }, { "avatar_id", avatarId } };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/user/select_avatar/", args, Wrap<JObject>(success), failure, retry, false);
    }
}
