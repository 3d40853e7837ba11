/*
 * Registers and unregisters a device push token with the server for two delivery services, APNS
 * and GCM, with one endpoint per action. All four public methods build identical parameters
 * through GetPushNotificationParams and differ only in path. Each passes false as an extra
 * trailing argument to PerformRemoteCall, which the purchase calls omit.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using JALMELIO;

public class PushNotificationManager : BaseManager
{
    /*
     * APNS
     */
    public static void EnableAPNS(string token, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> param = GetPushNotificationParams(token);
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/push_notification/apns/enable/", param, success, failure, retry, false);
    }

    public static void DisableAPNS(string token, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> param = GetPushNotificationParams(token);
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/push_notification/apns/disable/", param, success, failure, retry, false);
    }

    /*
     * GCM
     */
    public static void EnableGCM(string token, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> param = GetPushNotificationParams(token);
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/push_notification/gcm/enable/", param, success, failure, retry, false);
    }

    public static void DisableGCM(string token, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> param = GetPushNotificationParams(token);
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/push_notification/gcm/disable/", param, success, failure, retry, false);
    }

    /// <summary>
    /// The token is always paired with the application's ClientId under bundle_id, so enable and
    /// disable requests for the same token carry the same body.
    /// </summary>
    private static Dictionary<string, object> GetPushNotificationParams(string token)
    {
        return new Dictionary<string, object> { { "bundle_id", KrakenApplication.Instance.ClientId}, { "token", token } };
    }
}
