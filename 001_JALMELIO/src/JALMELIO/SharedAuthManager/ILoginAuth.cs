using Newtonsoft.Json.Linq;

namespace JALMELIO.SharedAuthManager
{
    /// <summary>
    /// A way of logging in (password, a sign-in provider...). Kept in BaseAuthStore.overrideLogin
    /// it replaces the stored refresh token for the next login.
    /// </summary>
    public interface ILoginAuth
    {
        void Login<T>(RemoteSuccessCallback<T> success, RemoteFailureCallback<JObject> failure);
    }
}
