// Stand-in for BestHTTP's HTTPManager: owns the System.Net.Http clients the requests go through; callbacks reach the frame loop through EngineLoop.Post.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Tls;

namespace BestHTTP
{
	public static class HTTPManager
	{
		private static readonly CookieContainer cookies = new CookieContainer();
		private static readonly ConcurrentDictionary<object, HttpClient> clients = new ConcurrentDictionary<object, HttpClient>();
		private static readonly object systemCheck = new object();

		/// <summary>Sets the HTTP stack up; safe to call more than once.</summary>
		public static void Setup()
		{
			GetClient(null);
		}

		/// <summary>
		/// BestHTTP delivers finished requests here; in the stand-in they already come through
		/// EngineLoop.Post on the frame loop's thread, so there is nothing left to pump.
		/// </summary>
		public static void OnUpdate()
		{
		}

		/// <summary>One client per certificate check: the system's, or a request's own verifyer.</summary>
		internal static HttpClient GetClient(ICertificateVerifyer verifyer)
		{
			return clients.GetOrAdd((object)verifyer ?? systemCheck, key => CreateClient(verifyer));
		}

		private static HttpClient CreateClient(ICertificateVerifyer verifyer)
		{
			var handler = new SocketsHttpHandler
			{
				UseProxy = false,
				UseCookies = true,
				CookieContainer = cookies,
				ConnectCallback = ConnectAsync
			};
			if (verifyer != null)
			{
				handler.SslOptions.RemoteCertificateValidationCallback = (sender, certificate, chain, errors) =>
					Verify(verifyer, sender, certificate, chain);
			}
			return new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
		}

		private static bool Verify(ICertificateVerifyer verifyer, object sender, X509Certificate certificate, X509Chain chain)
		{
			if (certificate == null) return false;
			var certs = new System.Collections.Generic.List<X509CertificateStructure>();
			if (chain != null && chain.ChainElements.Count > 0)
			{
				foreach (X509ChainElement element in chain.ChainElements) certs.Add(ToStructure(element.Certificate.RawData));
			}
			else
			{
				certs.Add(ToStructure(certificate.GetRawCertData()));
			}
			string host = sender is SslStream ssl ? ssl.TargetHostName : null;
			Uri uri = host == null ? null : new Uri("https://" + host + "/");
			return verifyer.IsValid(uri, certs.ToArray());
		}

		private static X509CertificateStructure ToStructure(byte[] der)
		{
			return X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(der));
		}

		/// <summary>Opens the TCP connection within the request's ConnectTimeout, so a slow connect is told apart from a slow answer.</summary>
		private static async ValueTask<System.IO.Stream> ConnectAsync(SocketsHttpConnectionContext context, CancellationToken token)
		{
			HTTPRequest request;
			context.InitialRequestMessage.Options.TryGetValue(HTTPRequest.OptionKey, out request);
			var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
			using (var connectCts = CancellationTokenSource.CreateLinkedTokenSource(token))
			{
				if (request != null && request.ConnectTimeout > TimeSpan.Zero) connectCts.CancelAfter(request.ConnectTimeout);
				try
				{
					await socket.ConnectAsync(context.DnsEndPoint, connectCts.Token).ConfigureAwait(false);
					return new NetworkStream(socket, true);
				}
				catch (OperationCanceledException) when (!token.IsCancellationRequested)
				{
					socket.Dispose();
					if (request != null) request.connectTimedOut = true;
					throw new TimeoutException("Connecting to " + context.DnsEndPoint + " timed out.");
				}
				catch
				{
					socket.Dispose();
					throw;
				}
			}
		}
	}
}
