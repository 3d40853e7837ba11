/*
 * Sends form-encoded HTTP POST requests and keeps a WebSocket subscription, both through BestHTTP.
 * PostHttp builds a request in GetRemoteRequest; its completion callback hands the result to a
 * Loom worker thread, where Execute sorts it by request state, runs response hooks and sends the
 * success or failure callback back to the main thread. For the subscription, Connect parks a new
 * socket in connectingWebSocket until its open event moves it to webSocket. Messages sent while no
 * socket is open are queued and flushed on connect.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Asn1.X509;
using Newtonsoft.Json.Linq;
using Frankfort.Threading;
using JALMELIO.Utility;
using System.Threading;
using BestHTTP.WebSocket;
using BestHTTP;

public class BestHttpRemoteClient : RemoteClient
{
	/// <summary>
	/// The socket that has finished opening; null while connecting or after Disconnect.
	/// </summary>
	private WebSocket webSocket;
	/// <summary>
	/// Holds a socket between Connect and its open event, so Disconnect can still close it.
	/// </summary>
	private WebSocket connectingWebSocket;
	/// <summary>
	/// Pairs of path and message waiting for a connection, flushed in order by
	/// OnSubscriptionConnected.
	/// </summary>
	private readonly Queue<JALMELIO.Tuple<string, string>> messageQueue = new Queue<JALMELIO.Tuple<string, string>>();

	public BestHttpRemoteClient(RemoteClientConfiguration hostConfig, bool secure = true, bool async = true, int timeout = 5, bool allowUseExistingConnection = false)
		: base(hostConfig, secure, async, timeout, allowUseExistingConnection)
	{
	}

	/// <summary>
	/// Shared by every request built in GetRemoteRequest.
	/// </summary>
	public static readonly ICertificateVerifyer DEFAULT_CERT_VERIFYER = new CertificateVerifyer();

	public class CertificateVerifyer : ICertificateVerifyer
	{
		public CertificateVerifyer()
		{}

		/// <summary>
		/// The server's certificate must lead to a root the device trusts and name the host asked for.
		/// </summary>
		public bool IsValid(Uri serverUri, X509CertificateStructure[] certs)
		{
			// Empty input fails closed: with no certificate there is nothing to build a chain
			// from.
			if (serverUri == null || certs == null || certs.Length == 0)
			{
				return false;
			}
			using (var chain = new X509Chain())
			{
				// Revocation is not checked, so only the chain and the host name decide the
				// result.
				chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				// Index 0 is the server's own certificate; the rest are offered as intermediates
				// for the chain build.
				for (int i = 1; i < certs.Length; i++)
				{
					chain.ChainPolicy.ExtraStore.Add(new X509Certificate2(certs[i].GetEncoded()));
				}
				var serverCertificate = new X509Certificate2(certs[0].GetEncoded());
				return chain.Build(serverCertificate) && serverCertificate.MatchesHostname(serverUri.Host);
			}
		}
	}

	private class HttpRequestParams : RemoteRequestParams
	{
		public HTTPRequest request;
		public HTTPResponse response;
	}

	private static readonly string MSG_DISCONNECT_ON_ERROR = "WebSocket closed on error.";

	override public bool IsSubscribing
	{
		// True only after the open event has promoted a socket and it is still open.
		get { return webSocket != null && webSocket.IsOpen; }
	}

	override public void PostHttp(string path, Dictionary<string, object> data, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure, bool retry = false, int overwriteTimeout = 0)
	{
		HTTPRequest request = GetRemoteRequest(path, data, success, failure, retry, overwriteTimeout);
		request.Send();

		if(!Async)
		{
			// In non-async mode MoveNext is called until it returns false, so PostHttp blocks
			// until the request is done.
			while(request.MoveNext()) {}
		}
	}

	private HTTPRequest GetRemoteRequest(string path,  Dictionary<string, object> data, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure, bool retry, int overwriteTimeout)
	{
		path = AssembleCompleteUrl(path);
		HTTPRequest request = new HTTPRequest(new Uri(path), HTTPMethods.Post, delegate(HTTPRequest finishedRequest, HTTPResponse response)
		{
			ExecuteRemoteTask(finishedRequest, response, success, failure, retry);
		});

		request.IsKeepAlive = true;
		request.DisableRetry = !retry;
		// A zero or negative override falls back to HttpTimeout; an override of 10 gives a 10
		// second timeout.
		request.Timeout = TimeSpan.FromSeconds(overwriteTimeout > 0 ? overwriteTimeout : HttpTimeout);
		string bundleId = SingletonBehaviour<BaseApplication>.Instance.BundleId;
		string version = SingletonBehaviour<BaseApplication>.Instance.ClientVersion;
		request.SetHeader("User-Agent", string.Format("jalmelio bundle_id={0} version={1}", bundleId, version));
		request.SetHeader("Content-Type", "application/x-www-form-urlencoded;charset=utf-8");
		request.SetHeader("Accept", "application/json");
		request.SetHeader("Host", HostConfig.appServerHostHeader);

		string accessToken = Singleton<BaseAuthStore>.Instance.accessToken;
		// Without a token the request goes out with no authorization headers.
		if (accessToken != null)
		{
			string authHeader = "Bearer id=" + accessToken;
			request.SetHeader("Authorization", authHeader);
			request.AddHeader("SquidAuthToken", authHeader);
		}
		request.RawData = ConvertData(data);

		// RawData must already be set here, since its byte length fills Content-Length.
		request.SetHeader("Content-Length", request.RawData.Length.ToString());
		request.CustomCertificateVerifyer = DEFAULT_CERT_VERIFYER;
		request.UseAlternateSSL = true;

		request.SetHeader("Accept-Language", PreciseLocale.GetLanguageID());

		return request;
	}

	/// <summary>
	/// Each entry becomes one or more form fields; null values become empty fields.
	/// </summary>
	private byte[] ConvertData( Dictionary< string, object > data)
	{
		WWWForm form = new WWWForm();

		if(data != null)
		{
			foreach (KeyValuePair<string, object> pair in data)
			{
				if(pair.Value == null)
				{
					form.AddField(pair.Key, string.Empty);
				}
				else if(pair.Value is int)
				{
					form.AddField(pair.Key, (int)pair.Value);
				}
				else if(pair.Value is string)
				{
					form.AddField(pair.Key, pair.Value.ToString());
				}
				else if (pair.Value is System.Collections.IEnumerable)
				{
					// A list adds the same key once per element, so {"ids": [1, 2]} becomes ids=1
					// and ids=2.
					foreach (var val in pair.Value as System.Collections.IEnumerable)
					{
						form.AddField(pair.Key, val.ToString());
					}
				}
				else
				{
					form.AddField(pair.Key, pair.Value.ToString());
				}
			}
		}

		return form.data;
	}
	
	
	#region QueueThreadMethods

	/// <summary>
	/// Called by BestHTTP when the request ends; the result is handled on a separate thread started
	/// by Loom.
	/// </summary>
	private void ExecuteRemoteTask(HTTPRequest request, HTTPResponse response, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure, bool retry)
	{
		HttpRequestParams p = new HttpRequestParams
		{
			request = request, response = response, success = success, failure = failure, retry = retry
		};
		Loom.StartSingleThread(ExecuteThreadStart, p);
	}

	private void ExecuteThreadStart(System.Object p)
	{
		Execute((HttpRequestParams)p);
	}

	/// <summary>
	/// Runs on the worker thread; callbacks and metrics are dispatched to the main thread. A
	/// non-null errorMessage picks the failure callback, otherwise the success callback is called
	/// with the parsed body, which may be null.
	/// </summary>
	private void Execute(HttpRequestParams p)
	{
		string errorMessage = null;
		JObject successData = null;
		JObject failureData = null;

		string exceptionMessage = string.Format("HTTP Request Uri: {0}", p.request.Uri);
		switch (p.request.State)
		{
		// The request finished without any problem.
		case HTTPRequestStates.Finished:
			string rs = p.response.DataAsText;

			if (p.response.IsSuccess)
			{
				successData = ParseRemoteResponse(rs);

				// Execute remote response hooks
				if (successData != null)
				{
					TriggerResponseHooks(successData);
				}
			}
			else
			{
				errorMessage = p.response.Message;
				// The error body is parsed too, so the failure callback can receive server data.
				failureData = ParseRemoteResponse(rs);

				if (failureData != null)
				{
					JToken data;
					failureData.TryGetValue("data", out data);

					// Execute remote response hooks
					if (data != null && data.Type == JTokenType.Object)
					{
						// Hooks run for a nested "data" object first, then for the whole body.
						JObject dataObj = (JObject)data;
						TriggerResponseHooks(dataObj);
					}
					TriggerResponseHooks(failureData);

					JToken exception;
					failureData.TryGetValue("exception", out exception);

					// A string "exception" field in the body replaces the HTTP status message as
					// the error text.
					if (exception != null && exception.Type == JTokenType.String)
					{
						errorMessage = exception.Value<string>();
					}
				}

				// Only 502 and 403 are reported as connection errors on the app server host.
				if (p.response.StatusCode == (int)System.Net.HttpStatusCode.BadGateway || 
					p.response.StatusCode == (int)System.Net.HttpStatusCode.Forbidden)
				{
					HostConfig.OnAppServerConnectionError(p.request.Uri.Host);
				}
			}
			break;     
			
		// There was an error executing the request.
		case HTTPRequestStates.Error:
			// Retries are allowed while fewer than 3 attempts have been made; the log shows the
			// next attempt, e.g. "attempt 1/3" when retryAttempts is 0.
			bool willRetry = p.retry && p.retryAttempts < 3;
			string retryStr = willRetry ? string.Format(" (will retry - attempt {0}/{1})", p.retryAttempts + 1, 3) : string.Empty;
			if(p.request.Exception != null)
			{

				Logging.LogWarning("{0}: HTTP Error{1}: {2}\n{3}\n{4}", logPrefix, retryStr, p.request.Exception.Message, p.request.Exception.StackTrace, exceptionMessage);

				// Only socket-level failures are reported against the host.
				if(p.request.Exception is SocketException)
				{
					HostConfig.OnAppServerConnectionError(p.request.Uri.Host);
				}

				errorMessage = p.request.Exception.Message;
			}
			else
			{
				errorMessage = "Unknown error";
				if(willRetry)
				{
					Logging.LogWarning("{0}: HTTP Error{1}: {2}\n{3}", logPrefix, retryStr, errorMessage, exceptionMessage);
				}
				else
				{
					Logging.LogError("{0}: HTTP Error{1}: {2}\n{3}", logPrefix, retryStr, errorMessage, exceptionMessage);
				}

				// The logged text stays "Unknown error", but the callback gets this message meant
				// for the user.
				errorMessage = "A connection error occurred.  Please try again.";
			}
				
			if (willRetry)
			{
				p.SetupRetry();

				// The wait blocks this worker thread; the resend happens on the main thread, and
				// its result comes back through the same completion callback.
				double wait = p.retryDelay.Value.TotalSeconds;
				Loom.WaitForSeconds((float)wait);
				Loom.DispatchToMainThread(() => p.request.Send());

				// Returning here skips every callback, so the caller hears only about the final
				// attempt.
				return;
			}
			break;
			
		// The request aborted, initiated by the user.
		case HTTPRequestStates.Aborted:
			errorMessage = "Request aborted";
			Logging.LogError("{0}: HTTP Error: {1}\n{2}", logPrefix, errorMessage, exceptionMessage);
			break;
			
		// Connecting to the server is timed out.
		case HTTPRequestStates.ConnectionTimedOut:
			errorMessage = "Connection timed out";
			Logging.LogError("{0}: HTTP Error: {1}\n{2}", logPrefix, errorMessage, exceptionMessage);
			break;
			
		// The request didn't finished in the given time.
		case HTTPRequestStates.TimedOut:
			errorMessage = "Processing the request timed out";
			Logging.LogError("{0}: HTTP Error: {1}\n{2}", logPrefix, errorMessage, exceptionMessage);
			break;
			
		default:
			errorMessage = string.Format("Invalid request state {0}", p.request.State);
			Logging.LogError("{0}: HTTP Error: {1}\n{2}", logPrefix, errorMessage, exceptionMessage);
			break;
		}

		// Execute error callback
		if (errorMessage != null)
		{
			// Execute failure metrics callback
			if (p.request.State != HTTPRequestStates.Finished)
			{
				// Requests that failed before a response arrived are reported with status code 0.
				int statusCode = 0;
				if (p.response != null)
				{
					statusCode = p.response.StatusCode;
				}
				var url = p.request.Uri.ToString();
				// The handler is read on the main thread, so one set after the failure is still
				// called.
				Loom.DispatchToMainThread(() =>
				{
					if (RequestErrorMetricCallback != null)
						RequestErrorMetricCallback(url, statusCode);
				});
			}

			// Call failure callback
			if (p.failure != null)
			{
				Loom.DispatchToMainThread(()=> p.failure(failureData, errorMessage));
			}
		}
		else if (p.success != null)
		{
			Loom.DispatchToMainThread(()=> p.success(successData));
		}
	}
	
	#endregion



	override public void OnSubscriptionConnected()
	{
		base.OnSubscriptionConnected();

		JALMELIO.Tuple<string, string> message = null;
		while (messageQueue.Count > 0)
		{
			message = messageQueue.Dequeue();
			// Dequeuing before sending keeps order; SendMessage now finds the open socket set by
			// the open event.
			this.SendMessage(message.First, message.Second);
		}
	}

	override protected void Connect()
	{
		// The socket uses a MAC scheme rather than the Bearer scheme used for HTTP requests.
		string authHeader = string.Format("MAC id={0}", Singleton<BaseAuthStore>.Instance.accessToken);

		WebSocket webSocket = new WebSocket(new Uri(AssembleSubscriptionUrl()));
		webSocket.InternalRequest.SetHeader("Authorization", authHeader);
		webSocket.InternalRequest.SetHeader("SquidAuthToken", authHeader);		
		webSocket.InternalRequest.SetHeader("channel_id", SingletonBehaviour<BaseApplication>.Instance.ChannelId.ToString());
		webSocket.InternalRequest.SetHeader("client_version", SingletonBehaviour<BaseApplication>.Instance.Version);
		webSocket.InternalRequest.SetHeader("client_id", SingletonBehaviour<BaseApplication>.Instance.ClientId);
		webSocket.InternalRequest.SetHeader("game_id", "19");
		webSocket.InternalRequest.SetHeader("Host", HostConfig.subscriptionServerHostHeader);
		webSocket.InternalRequest.SetHeader("Accept-Language", PreciseLocale.GetLanguageID());
		// Multiplied by 1000 because BestHTTP takes the ping interval in milliseconds.
		webSocket.PingFrequency = WEBSOCKET_HEARTBEAT_INTERVAL * 1000;
		webSocket.StartPingThread = true;
		
		this.SetupWebSocketCallbacks(webSocket);
		// Stored before Open so a Disconnect during the handshake can find and close this socket.
		connectingWebSocket = webSocket;
		
		webSocket.Open();
	}

	override public void Disconnect(bool reconnect)
	{
		// A reconnecting disconnect leaves the Disconnecting flag untouched.
		if (!reconnect)
		{
			Disconnecting = true;
		}

		if (connectingWebSocket != null)
		{
			// Callbacks are removed before Close so closing does not fire OnClosed or OnError back
			// into this client; errors from Close are ignored.
			ClearWebSocketCallbacks(connectingWebSocket);
			try
			{
				connectingWebSocket.Close();
			}
			catch (Exception) {}
			connectingWebSocket = null;
		}

		if (webSocket != null)
		{
			ClearWebSocketCallbacks(webSocket);
			try
			{
				webSocket.Close();
			}
			catch (Exception) {}
			webSocket = null;
		}
	}

	override protected void SendMessage(string path, string message)
	{
		if (webSocket != null)
		{
			// The path is only used for logging when the message has to be queued.
			webSocket.Send(message);
		}
		else	// this might happen if messages are sent quickly while reconnecting after disconnect not due to failed subscribe attempt (but valid re-subscribing message, eg. climb)
		{
			string exceptionMessage = string.Format("Request Uri: {0}", path);
			Logging.LogWarning("{0}: WebSocket Error: WebSocket is not initialized; message will be queued.\n{1}", logPrefix, exceptionMessage);
			messageQueue.Enqueue(new JALMELIO.Tuple<string, string>(path, message));
		}
	}

	private void SetupWebSocketCallbacks(WebSocket webSocket)
	{
		if (webSocket == null)
		{
			return;
		}
		webSocket.OnMessage = this.InternalWebSocketOnMessage;
		webSocket.OnOpen = this.InternalWebSocketOnOpen;
		webSocket.OnClosed = this.InternalWebSocketOnClosed;
		webSocket.OnError = this.InternalWebSocketOnError;
		webSocket.OnErrorDesc = this.InternalWebSocketOnErrorDesc;
	}

	private void ClearWebSocketCallbacks(WebSocket webSocket)
	{
		if (webSocket == null)
		{
			return;
		}
		webSocket.OnMessage = null;
		webSocket.OnOpen = null;
		webSocket.OnClosed = null;
		webSocket.OnError = null;
		webSocket.OnErrorDesc = null;
	}

	private void InternalWebSocketOnMessage(WebSocket ws, string message)
	{
		OnSubscriptionMessaged(message);
	}

	/// <summary>
	/// Promotes the opened socket and clears the pending slot before flushing queued messages.
	/// </summary>
	private void InternalWebSocketOnOpen(WebSocket ws)
	{
		webSocket = ws;
		connectingWebSocket = null;
		OnSubscriptionConnected();
	}

	private void InternalWebSocketOnClosed(WebSocket ws, UInt16 code, string message)
	{
		// Passes code and reason as one string, e.g. code 1000 with "Bye" gives "[1000] Bye".
		OnSubscriptionDisconnected(string.Format("[{0}] {1}", code, message));
	}

	private void InternalWebSocketOnError(WebSocket ws, Exception e)
	{
		if(e is SocketException)
		{
			// With no open socket yet, the configured subscription URL is reported; otherwise the
			// failing socket's host, with the flag set to true.
			if (webSocket == null)
			{
				HostConfig.OnSubscriptionServerConnectionError(HostConfig.SubscriptionServerUrl);
			}
			else
			{
				HostConfig.OnSubscriptionServerConnectionError(ws.InternalRequest.Uri.Host, true);
			}
		}

		// Errors on an open socket leave it running; otherwise both sockets are torn down and
		// listeners are told the subscription dropped.
		if (webSocket == null || !webSocket.IsOpen)
		{
			Disconnect(true);
			OnSubscriptionDisconnected(MSG_DISCONNECT_ON_ERROR);
		}
	}

	private void InternalWebSocketOnErrorDesc(WebSocket ws, string error)
	{
		OnSubscriptionError(error);
	}

}
