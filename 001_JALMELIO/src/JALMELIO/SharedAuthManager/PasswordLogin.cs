/*
 * Logs in with a user name and password held from construction. Both go into one credentials map
 * under the keys username and password, which is passed with the password grant type and both
 * callbacks to the shared login.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace JALMELIO.SharedAuthManager
{
    /// <summary>
    /// Login with a JALMELIO ID user name and password.
    /// </summary>
    public class PasswordLogin : ILoginAuth
    {
        readonly string username;
        readonly string password;

        public PasswordLogin(string username, string password)
        {
            this.username = username;
            this.password = password;
        }

        public void Login<T>(RemoteSuccessCallback<T> success, RemoteFailureCallback<JObject> failure)
        {
            var credentials = new Dictionary<string, object>
            {
                { "username", username },
                { "password", password },
            };
            global::SharedAuthManager.Login(GrantType.PASSWORD, credentials, success, failure);
        }
    }
}
