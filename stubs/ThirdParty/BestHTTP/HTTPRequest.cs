// Stand-in for BestHTTP's HTTPRequest: sends the request with System.Net.Http on a worker and hands the result to its callback on the frame loop's thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto.Tls;
using UnityEngine;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch }

	public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPRequest : IEnumerator
	{
		internal static readonly HttpRequestOptionsKey<HTTPRequest> OptionKey = new HttpRequestOptionsKey<HTTPRequest>("BestHTTP.HTTPRequest");

		private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
		private volatile HTTPRequestStates state;
		private CancellationTokenSource cancel;
		private volatile bool aborted;
		internal volatile bool connectTimedOut;

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
			: this(uri, HTTPMethods.Get, true, false, callback)
		{
		}

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
			: this(uri, methodType, true, false, callback)
		{
		}

		public HTTPRequest(Uri uri, bool isKeepAlive, bool disableCache, OnRequestFinishedDelegate callback)
			: this(uri, HTTPMethods.Get, isKeepAlive, disableCache, callback)
		{
		}

		public HTTPRequest(Uri uri, HTTPMethods methodType, bool isKeepAlive, bool disableCache, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = methodType;
			IsKeepAlive = isKeepAlive;
			DisableCache = disableCache;
			Callback = callback;
			Timeout = TimeSpan.FromSeconds(60);
			ConnectTimeout = TimeSpan.FromSeconds(20);
		}

		public Uri Uri { get; private set; }
		public HTTPMethods MethodType { get; set; }
		public OnRequestFinishedDelegate Callback { get; set; }
		public bool IsKeepAlive { get; set; }
		public bool DisableCache { get; set; }
		public bool DisableRetry { get; set; }
		/// <summary>
		/// DisableRetry and UseAlternateSSL are stored, but nothing in this stub reads them. A
		/// failed request is never retried, and TLS always goes through the system stack. In
		/// BestHTTP, a failed request is retried once unless DisableRetry is set, and
		/// UseAlternateSSL switches to its bundled TLS.
		/// </summary>
		public bool UseAlternateSSL { get; set; }
		/// <summary>
		/// The verifyer is applied to every HTTPS request here, whatever UseAlternateSSL says. In
		/// BestHTTP it only takes effect with the alternate TLS.
		/// </summary>
		public ICertificateVerifyer CustomCertificateVerifyer { get; set; }

		/// <summary>The whole request, connect included, must finish within this time.</summary>
		public TimeSpan Timeout { get; set; }
		public TimeSpan ConnectTimeout { get; set; }

		/// <summary>The request body, sent as it is.</summary>
		public byte[] RawData { get; set; }

		public HTTPRequestStates State { get { return state; } private set { state = value; } }
		public HTTPResponse Response { get; private set; }
		public Exception Exception { get; private set; }

		/// <summary>Body bytes received so far, and the length the server announced (0 when unknown).</summary>
		public long Downloaded { get; private set; }
		public long DownloadLength { get; private set; }

		/// <summary>Adds a value to a header, keeping the values already there.</summary>
		public void AddHeader(string name, string value)
		{
			lock (headers) headers.Add(new KeyValuePair<string, string>(name, value));
		}

		/// <summary>Sets a header, replacing its earlier values.</summary>
		public void SetHeader(string name, string value)
		{
			lock (headers)
			{
				headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
				headers.Add(new KeyValuePair<string, string>(name, value));
			}
		}

		internal List<KeyValuePair<string, string>> GetHeaders()
		{
			lock (headers) return new List<KeyValuePair<string, string>>(headers);
		}

		public HTTPRequest Send()
		{
			aborted = false;
			connectTimedOut = false;
			Response = null;
			Exception = null;
			Downloaded = 0;
			DownloadLength = 0;
			State = HTTPRequestStates.Queued;
			cancel = new CancellationTokenSource();
			CancellationToken token = cancel.Token;
			Task.Run(() => ProcessAsync(token));
			return this;
		}

		public void Abort()
		{
			if (State >= HTTPRequestStates.Finished) return;
			aborted = true;
			CancellationTokenSource source = cancel;
			if (source != null) source.Cancel();
		}

		private async Task ProcessAsync(CancellationToken token)
		{
			State = HTTPRequestStates.Processing;
			HTTPRequestStates final;
			using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
			{
				if (Timeout > TimeSpan.Zero) timeout.CancelAfter(Timeout);
				try
				{
					Response = await SendAsync(timeout.Token).ConfigureAwait(false);
					final = HTTPRequestStates.Finished;
				}
				catch (Exception) when (aborted)
				{
					final = HTTPRequestStates.Aborted;
				}
				catch (Exception) when (connectTimedOut)
				{
					final = HTTPRequestStates.ConnectionTimedOut;
				}
				catch (OperationCanceledException)
				{
					final = HTTPRequestStates.TimedOut;
				}
				catch (Exception e)
				{
					Exception = Unwrap(e);
					final = HTTPRequestStates.Error;
				}
			}
			State = final;
			EngineLoop.Post(() =>
			{
				OnRequestFinishedDelegate callback = Callback;
				if (callback != null) callback(this, Response);
			});
		}

		private async Task<HTTPResponse> SendAsync(CancellationToken token)
		{
			var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
			message.Options.Set(OptionKey, this);
			if (RawData != null || MethodType == HTTPMethods.Post || MethodType == HTTPMethods.Put || MethodType == HTTPMethods.Patch)
			{
				message.Content = new ByteArrayContent(RawData ?? new byte[0]);
			}
			foreach (KeyValuePair<string, string> header in GetHeaders())
			{
				if (string.Equals(header.Key, "Host", StringComparison.OrdinalIgnoreCase))
				{
					if (!string.IsNullOrEmpty(header.Value)) message.Headers.Host = header.Value;
				}
				else if (string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase))
				{
					// The length comes from the body itself.
				}
				else if (header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
				{
					if (message.Content == null) continue;
					message.Content.Headers.Remove(header.Key);
					message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
				else
				{
					message.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			if (!IsKeepAlive) message.Headers.ConnectionClose = true;
			if (DisableCache) message.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };

			HttpClient client = HTTPManager.GetClient(CustomCertificateVerifyer);
			using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
			{
				DownloadLength = response.Content.Headers.ContentLength ?? 0;
				var body = new MemoryStream();
				using (Stream stream = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
				{
					var buffer = new byte[16 * 1024];
					int read;
					while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
					{
						body.Write(buffer, 0, read);
						Downloaded += read;
					}
				}
				var responseHeaders = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
				foreach (var h in response.Headers) responseHeaders[h.Key] = new List<string>(h.Value);
				foreach (var h in response.Content.Headers) responseHeaders[h.Key] = new List<string>(h.Value);
				return new HTTPResponse((int)response.StatusCode, response.ReasonPhrase ?? string.Empty, body.ToArray(), responseHeaders);
			}
		}

		/// <summary>The socket error behind a failure when there is one (as BestHTTP reports it), else the failure itself.</summary>
		internal static Exception Unwrap(Exception e)
		{
			for (Exception inner = e; inner != null; inner = inner.InnerException)
			{
				if (inner is SocketException) return inner;
			}
			return e;
		}

		// Lets a coroutine yield the request, and a caller wait for it with MoveNext.
		public object Current { get { return null; } }

		public bool MoveNext()
		{
			return State < HTTPRequestStates.Finished;
		}

		public void Reset()
		{
			throw new NotSupportedException();
		}
	}
}
