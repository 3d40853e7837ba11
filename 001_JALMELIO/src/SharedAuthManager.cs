using System.Collections.Generic;
using JALMELIO;
using JALMELIO.Utility;
using Newtonsoft.Json.Linq;

/// <summary>
/// The login request. Every auth request starts from authParametersFactory's parameters; a login
/// adds its grant type and credentials and is posted to LOGIN_PATH, beside the create_user and
/// resume_connection paths, and the parsed packet goes to the success callback.
/// </summary>
public class SharedAuthManager : BaseManager
{
	public const string LOGIN_PATH = "game/auth/login/";
	/// <summary>
	/// Seconds an auth request may take; longer than other requests, since logging in may build
	/// the whole game state.
	/// </summary>
	public const int LOGIN_TIMEOUT = 30;

	protected static BaseAuthParametersFactory authParametersFactory = new BaseAuthParametersFactory();

	/// <summary>
	/// Logs in with the login kept in BaseAuthStore.overrideLogin when there is one (e.g. set by
	/// an account link before a restart), else with the stored refresh token. Without a stored
	/// token the request is still sent; the server then answers without an access token, which
	/// the caller treats as a new player.
	/// </summary>
	public static void Login<T>(RemoteSuccessCallback<T> success, RemoteFailureCallback<JObject> failure = null)
	{
		var overrideLogin = BaseAuthStore.overrideLogin;
		if (overrideLogin != null)
		{
			overrideLogin.Login(success, failure);
			return;
		}

		var credentials = new Dictionary<string, object>();
		var authStore = Singleton<BaseAuthStore>.Instance;
		var refreshToken = authStore != null ? authStore.refreshToken : null;
		if (!string.IsNullOrEmpty(refreshToken))
		{
			credentials["refresh_token"] = refreshToken;
		}
		Login(GrantType.REFRESH_TOKEN, credentials, success, failure);
	}

	/// <summary>
	/// Sends one login with the given grant and credentials. Responses of this request are
	/// logged (the caller clears the forced log location when it answers). Not retried: the
	/// caller decides when to try again.
	/// </summary>
	public static void Login<T>(GrantType grantType, Dictionary<string, object> credentials, RemoteSuccessCallback<T> success, RemoteFailureCallback<JObject> failure = null)
	{
		var remoteClient = SingletonBehaviour<BaseApplication>.Instance.remoteClient;

		var parameters = authParametersFactory.CreateAuthParameters();
		parameters.parameters["grant_type"] = grantType.ToString();
		if (credentials != null)
		{
			foreach (var credential in credentials)
			{
				parameters.parameters[credential.Key] = credential.Value;
			}
		}

		Logging.Log("{0}: Logging in with grant {1}", typeof(SharedAuthManager).Name, grantType);
		remoteClient.forceResponseLogLocation = LOGIN_PATH;
		remoteClient.PerformRemoteCall(LOGIN_PATH, parameters.Build(), Wrap(success), failure, false, false, LOGIN_TIMEOUT);
	}
}
