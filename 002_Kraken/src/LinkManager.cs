/*
 * Links a game account to outside login providers. Each provider has an authentication class that
 * turns its credentials into request parameters. Each provider also has a LinkServiceManager bound
 * to two endpoints: one fetches selections for those credentials, the other submits a
 * user-id-to-selection map with the same credentials. The three static managers are shared, and
 * they hold only their endpoint strings between calls. The Jalmelio manager is a subclass that
 * fixes its own endpoints and can also create an account.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using JALMELIO;

public class LinkManager : BaseManager {

    /// <summary>
    /// Holds no per-call state, so one shared instance serves every caller.
    /// </summary>
    public static readonly JalmelioIdLinkServiceManager JalmelioId = new JalmelioIdLinkServiceManager();
    public static readonly LinkServiceManager<FacebookAuthentication> Facebook = new LinkServiceManager<FacebookAuthentication>("/game/link/facebook_get_selections/", "/game/link/facebook_link_users/");
    public static readonly LinkServiceManager<GooglePlayGameServiceAuthentication> GooglePlayGameService = new LinkServiceManager<GooglePlayGameServiceAuthentication>("/game/link/gpgs_get_selections/", "/game/link/gpgs_link_users/");

    /// <summary>
    /// Sends no parameters, and the typed success callback goes through
    /// Wrap&lt;LinkDisplayInfoPacket&gt;.
    /// </summary>
    public static void GetLinkDisplayInfo(RemoteSuccessCallback<LinkDisplayInfoPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/link/get_link_display_info/", null, Wrap<LinkDisplayInfoPacket>(success), failure, retry);
    }

    /// <summary>
    /// Each shown implementation returns a new dictionary on every call. This matters because
    /// LinkUsers adds a key to the returned dictionary, and a shared dictionary would carry that
    /// key into later requests.
    /// </summary>
    public interface ILinkServiceAuthentication {
        Dictionary<string, object> AsRemoteCallParams();
    }

    public class JalmelioIdAuthentication : ILinkServiceAuthentication {
        public string username { get; private set; }
        public string password { get; private set; }
        public JalmelioIdAuthentication(string username, string password) {
            this.username = username;
            this.password = password;
        }
        /// <summary>
        /// Uses the same username and password keys that CreateAccount builds directly.
        /// </summary>
        public Dictionary<string, object> AsRemoteCallParams() {
            return new Dictionary<string, object>() {
                { "username", username },
                { "password", password },
            };
        }
    }
    public class FacebookAuthentication : ILinkServiceAuthentication {
        public string accessToken { get; private set; }
        public FacebookAuthentication(string accessToken) {
            this.accessToken = accessToken;
        }
        public Dictionary<string, object> AsRemoteCallParams() {
            return new Dictionary<string, object>() {
                { "access_token", accessToken },
            };
        }
    }
    public class GooglePlayGameServiceAuthentication : ILinkServiceAuthentication {
        public string token { get; private set; }
        public GooglePlayGameServiceAuthentication(string token) {
            this.token = token;
        }
        public Dictionary<string, object> AsRemoteCallParams() {
            return new Dictionary<string, object>() {
                { "token", token },
            };
        }
    }

    /// <summary>
    /// T ties each manager to one credential type, so Facebook cannot be handed a Google Play token
    /// at compile time.
    /// </summary>
    public class LinkServiceManager<T> where T : ILinkServiceAuthentication {
        protected string getSelectionsEndpoint = string.Empty;
        protected string linkUsersEndpoint = string.Empty;
        public LinkServiceManager(string getSelectionsEndpoint, string linkUsersEndpoint) {
            this.getSelectionsEndpoint = getSelectionsEndpoint;
            this.linkUsersEndpoint = linkUsersEndpoint;
        }
        /// <summary>
        /// The request parameters are exactly the credential's own parameters, with nothing added.
        /// </summary>
        public void GetSelections(T authentication, RemoteSuccessCallback<LinkSelectionPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
            Dictionary<string, object> requestParams = authentication.AsRemoteCallParams();
            KrakenApplication.Instance.remoteClient.PerformRemoteCall(getSelectionsEndpoint, requestParams, Wrap<LinkSelectionPacket>(success), failure, retry);
        }
        /// <summary>
        /// The map is sent as a JSON string rather than a nested value. For example, {5: 2} becomes
        /// the string {"5":2}, because JSON object keys are strings. The key is set after the
        /// credential parameters, so it would overwrite a credential key of the same name.
        /// </summary>
        public void LinkUsers(T authentication, Dictionary<int, int> userIdSelectionMap, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
            Dictionary<string, object> requestParams = authentication.AsRemoteCallParams();
            requestParams["user_id_selection_map"] = JsonConvert.SerializeObject(userIdSelectionMap);
            KrakenApplication.Instance.remoteClient.PerformRemoteCall(linkUsersEndpoint, requestParams, Wrap<JObject>(success), failure, retry);
        }
    }

    public class JalmelioIdLinkServiceManager : LinkServiceManager<JalmelioIdAuthentication> {
        public JalmelioIdLinkServiceManager() : base("/game/link/jalmelio_get_selections/", "/game/link/jalmelio_link_users/") {
        }
        /// <summary>
        /// Builds the username and password parameters itself instead of taking a
        /// JalmelioIdAuthentication, and passes success to the remote client without Wrap.
        /// </summary>
        public void CreateAccount(string username, string password, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
            Dictionary<string, object> requestParams = new Dictionary<string, object>() {
                { "username", username },
                { "password", password }
            };
            KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/link/jalmelio_create_account/", requestParams, success, failure, retry);
        }
    }
}
