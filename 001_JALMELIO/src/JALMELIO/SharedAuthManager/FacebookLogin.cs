/*
 * Logs in by passing the Facebook access token given at construction to the shared login under the
 * key facebook_access_token, with the Facebook grant type. Both callbacks are passed through as
 * given.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace JALMELIO.SharedAuthManager
{
    /// <summary>
    /// Login with a Facebook access token.
    /// </summary>
    public class FacebookLogin : ILoginAuth
    {
        readonly string accessToken;

        public FacebookLogin(string accessToken)
        {
            this.accessToken = accessToken;
        }

        public void Login<T>(RemoteSuccessCallback<T> success, RemoteFailureCallback<JObject> failure)
        {
            var credentials = new Dictionary<string, object>
            {
                { "facebook_access_token", accessToken },
            };
            global::SharedAuthManager.Login(GrantType.FACEBOOK, credentials, success, failure);
        }
    }
}
