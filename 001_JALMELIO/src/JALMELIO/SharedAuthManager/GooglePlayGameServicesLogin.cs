/*
 * Logs in by passing the Google Play Games auth code given at construction to the shared login
 * under the key auth_code, with its own grant type. Both callbacks are passed through as given.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace JALMELIO.SharedAuthManager
{
    /// <summary>
    /// Login with a Google Play Games server auth code.
    /// </summary>
    public class GooglePlayGameServicesLogin : ILoginAuth
    {
        readonly string authCode;

        public GooglePlayGameServicesLogin(string authCode)
        {
            this.authCode = authCode;
        }

        public void Login<T>(RemoteSuccessCallback<T> success, RemoteFailureCallback<JObject> failure)
        {
            var credentials = new Dictionary<string, object>
            {
                { "auth_code", authCode },
            };
            global::SharedAuthManager.Login(GrantType.GOOGLE_PLAY_GAME_SERVICE, credentials, success, failure);
        }
    }
}
