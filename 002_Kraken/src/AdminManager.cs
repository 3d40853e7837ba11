/*
 * Sends one remote call to the server's admin user-reset endpoint, passing the caller's success
 * and failure callbacks along.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using JALMELIO;

public class AdminManager : BaseManager {

	public static void ResetUser(RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null) {
		KrakenApplication.Instance.remoteClient.PerformRemoteCall(
			"game/admin/reset_user/", success, failure,
			false, true
		);
	}
}
