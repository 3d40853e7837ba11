/*
 * Builds the login-related server calls: creating a game user, resuming a connection and pinging.
 * Initialize installs a factory whose auth parameters also carry the loaded tech tree's version.
 * The create and resume calls take their base payload from that factory, so Initialize has to run
 * before them. Both of those calls use the login timeout, while Ping turns retry off.
 */
using JALMELIO;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public class AuthManager : SharedAuthManager
{
	public static void Initialize()
	{
		authParametersFactory = new KrakenAuthParametersFactory();
	}

	protected class KrakenAuthParametersFactory : BaseAuthParametersFactory
	{
		public override AuthParameters CreateAuthParameters()
		{
			var result = base.CreateAuthParameters();

			var techTree = Singleton<TechTreeStore>.Instance.techTree;
			// When no tech tree is loaded yet, the version is sent as -1.
			result.parameters["version"] = techTree != null ? techTree.version : -1;
				
			return result;
		}
	}

	public static void CreateGameUser<T>(string refreshToken, string username, RemoteSuccessCallback<T> success, RemoteFailureCallback<LoginFailurePacket> failure = null, bool retry = true) where T : new()
	{
		var parameters = authParametersFactory.CreateAuthParameters();
		// These keys go into the factory's parameters before Build, so they become part of the
		// built payload.
		parameters.parameters["refresh_token"] = refreshToken;
		parameters.parameters["username"] = username;

		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/auth/create_user/", parameters.Build(), Wrap(success), Wrap(failure), retry, false, LOGIN_TIMEOUT);
	}

	public static void ResumeConnection<T>(int noticesLastId, int? questLastUpdateDate, IEnumerable<int> existingCompetitionInstanceIds, int? competitionLastUpdatedDate, RemoteSuccessCallback<T> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = authParametersFactory.CreateAuthParameters();

		// Here Build runs first, and the extra keys are added to the dictionary it returns.
		var payloadParameters = parameters.Build();
		payloadParameters["notices_last_id"] = noticesLastId;

		if (questLastUpdateDate.HasValue)
		{
			payloadParameters["quests_last_update_date"] = questLastUpdateDate.Value;
		}

		// Competition ids are sent only when the sequence has at least one element; Count()
		// enumerates it once for this check. Below, a competition date of 0 is treated like no
		// date, whereas a quest date of 0 is still sent.
		if (existingCompetitionInstanceIds != null && existingCompetitionInstanceIds.Count() > 0)
		{
			payloadParameters["existing_competition_instance_ids"] = existingCompetitionInstanceIds;
		}

		if (competitionLastUpdatedDate.HasValue && competitionLastUpdatedDate.Value != 0)
		{
			payloadParameters["competition_last_update_date"] = competitionLastUpdatedDate.Value;
		}

		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/auth/resume_connection/", payloadParameters, Wrap(success), failure, retry, false, LOGIN_TIMEOUT);
	}

	public static void Ping(double? serverTimestamp = null, double? clientTimestamp = null, RemoteSuccessCallback<JObject> success = null, RemoteFailureCallback<JObject> failure = null)
	{
		Dictionary<string, object> parameters = null;
		// With no timestamps, parameters stays null and the call carries no parameters. Each
		// timestamp is multiplied by 1000 and truncated to an unsigned integer, e.g. 12.3456
		// becomes 12345.
		if (serverTimestamp != null || clientTimestamp != null)
		{
			parameters = new Dictionary<string, object>();
		}
		if (serverTimestamp != null)
		{
			parameters["client_server_timestamp"] = (ulong)(serverTimestamp.Value * 1000);
		}
		if (clientTimestamp != null)
		{
			parameters["client_device_timestamp"] = (ulong)(clientTimestamp.Value * 1000);
		}
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/auth/ping/", parameters, success, failure, /*retry*/ false, /*check for redirect*/ true);
	}
}
