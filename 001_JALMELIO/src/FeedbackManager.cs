using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JALMELIO.Utility;

/// <summary>
/// Sends debug reports from the client to the server's feedback endpoint (logged locally as well).
/// </summary>
public class FeedbackManager
{
	public const string FEEDBACK_PATH = "game/message/send_feedback/";

	readonly RemoteClient remoteClient;

	public FeedbackManager(RemoteClient remoteClient)
	{
		this.remoteClient = remoteClient;
	}

	/// <summary>
	/// Sends the text as a debug report. Without a failure callback a failed send is only logged.
	/// </summary>
	public void SendDebugInfo(string info, RemoteSuccessCallback<JObject> success = null, RemoteFailureCallback<JObject> failure = null, bool retry = false)
	{
		Logging.LogWarning("FeedbackManager: debug info: {0}", info);
		if (remoteClient == null)
		{
			return;
		}
		if (failure == null)
		{
			failure = delegate (JObject data, string message)
			{
				Logging.LogWarning("FeedbackManager: could not send debug info: {0}", message);
			};
		}
		var payload = new Dictionary<string, object> { { "feedback", info }, { "debug", true } };
		remoteClient.PerformRemoteCall(FEEDBACK_PATH, payload, success, failure, retry);
	}

	/// <summary>
	/// Sends a labelled object serialized as JSON.
	/// </summary>
	public void SendDebugData(string label, object data)
	{
		string json;
		try
		{
			json = JsonConvert.SerializeObject(data);
		}
		catch (JsonException e)
		{
			json = string.Format("<unserializable {0}: {1}>", data == null ? "null" : data.GetType().Name, e.Message);
		}
		SendDebugInfo(string.Format("{0}: {1}", label, json));
	}
}
