// Stand-in for BestHTTP's WebSocket: a ClientWebSocket connection whose open, message, close and error callbacks run on the frame loop's thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP.WebSocket
{
	public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
	public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
	public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, UInt16 code, string message);
	public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);
	public delegate void OnWebSocketErrorDescriptionDelegate(WebSocket webSocket, string reason);

	public class WebSocket
	{
		public OnWebSocketOpenDelegate OnOpen;
		public OnWebSocketMessageDelegate OnMessage;
		public OnWebSocketClosedDelegate OnClosed;
		public OnWebSocketErrorDelegate OnError;
		public OnWebSocketErrorDescriptionDelegate OnErrorDesc;

		private ClientWebSocket socket;
		private readonly CancellationTokenSource cancel = new CancellationTokenSource();
		private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
		private int finished;
		private volatile bool closing;

		public WebSocket(Uri uri)
		{
			// The headers set on the internal request go out with the opening handshake.
			InternalRequest = new HTTPRequest(uri, null);
			PingFrequency = 1000;
		}

		/// <summary>
		/// Only the Uri, headers and ConnectTimeout of this request are used. Its other settings,
		/// such as CustomCertificateVerifyer and Timeout, have no effect here. In BestHTTP, this
		/// request is itself the one that carries the upgrade handshake.
		/// </summary>
		public HTTPRequest InternalRequest { get; private set; }

		/// <summary>Milliseconds between keep-alive pings, used when StartPingThread is set.</summary>
		public int PingFrequency { get; set; }
		public bool StartPingThread { get; set; }

		public bool IsOpen
		{
			get
			{
				ClientWebSocket s = socket;
				return s != null && s.State == WebSocketState.Open;
			}
		}

		public void Open()
		{
			if (socket != null) return;
			socket = new ClientWebSocket();
			if (StartPingThread && PingFrequency > 0) socket.Options.KeepAliveInterval = TimeSpan.FromMilliseconds(PingFrequency);
			foreach (KeyValuePair<string, string> header in InternalRequest.GetHeaders())
			{
				try
				{
					socket.Options.SetRequestHeader(header.Key, header.Value);
				}
				catch (ArgumentException e)
				{
					Debug.LogWarning("WebSocket: header " + header.Key + " not sent: " + e.Message);
				}
			}
			ClientWebSocket s = socket;
			Task.Run(() => RunAsync(s));
		}

		public void Send(string message)
		{
			if (!IsOpen || message == null) return;
			ClientWebSocket s = socket;
			byte[] bytes = Encoding.UTF8.GetBytes(message);
			Task.Run(async () =>
			{
				await sendLock.WaitAsync().ConfigureAwait(false);
				try
				{
					await s.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, cancel.Token).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					Fail(e);
				}
				finally
				{
					sendLock.Release();
				}
			});
		}

		/// <summary>Starts the closing handshake; OnClosed follows when the server has answered.</summary>
		public void Close()
		{
			Close(1000, "Bye!");
		}

		public void Close(UInt16 code, string message)
		{
			ClientWebSocket s = socket;
			if (s == null) return;
			closing = true;
			if (s.State != WebSocketState.Open)
			{
				cancel.Cancel();
				return;
			}
			Task.Run(async () =>
			{
				await sendLock.WaitAsync().ConfigureAwait(false);
				try
				{
					await s.CloseOutputAsync((WebSocketCloseStatus)code, message, CancellationToken.None).ConfigureAwait(false);
				}
				catch (Exception)
				{
					cancel.Cancel();
				}
				finally
				{
					sendLock.Release();
				}
			});
		}

		private async Task RunAsync(ClientWebSocket s)
		{
			try
			{
				using (var connectTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancel.Token))
				{
					if (InternalRequest.ConnectTimeout > TimeSpan.Zero) connectTimeout.CancelAfter(InternalRequest.ConnectTimeout);
					await s.ConnectAsync(InternalRequest.Uri, connectTimeout.Token).ConfigureAwait(false);
				}
				EngineLoop.Post(() => { var cb = OnOpen; if (cb != null) cb(this); });

				var buffer = new byte[16 * 1024];
				var message = new MemoryStream();
				while (true)
				{
					WebSocketReceiveResult result = await s.ReceiveAsync(new ArraySegment<byte>(buffer), cancel.Token).ConfigureAwait(false);
					if (result.MessageType == WebSocketMessageType.Close)
					{
						ushort code = (ushort)(s.CloseStatus ?? WebSocketCloseStatus.NormalClosure);
						string reason = s.CloseStatusDescription ?? string.Empty;
						if (s.State == WebSocketState.CloseReceived)
						{
							try { await s.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false); }
							catch (Exception) { }
						}
						Closed(code, reason);
						return;
					}
					message.Write(buffer, 0, result.Count);
					if (!result.EndOfMessage) continue;
					// Binary messages are read and then dropped here, since this stub has no
					// OnBinary callback. BestHTTP hands them to OnBinary.
					if (result.MessageType == WebSocketMessageType.Text)
					{
						string text = Encoding.UTF8.GetString(message.ToArray());
						EngineLoop.Post(() => { var cb = OnMessage; if (cb != null) cb(this, text); });
					}
					message.SetLength(0);
				}
			}
			catch (Exception e)
			{
				Fail(e);
			}
		}

		private void Closed(ushort code, string reason)
		{
			if (Interlocked.Exchange(ref finished, 1) != 0) return;
			EngineLoop.Post(() => { var cb = OnClosed; if (cb != null) cb(this, code, reason); });
		}

		private void Fail(Exception e)
		{
			if (closing)
			{
				// Our own Close cut the connection short: reported as a close, not an error.
				Closed(1000, "Bye!");
				return;
			}
			if (Interlocked.Exchange(ref finished, 1) != 0) return;
			Exception error = HTTPRequest.Unwrap(e);
			ClientWebSocket s = socket;
			if (s != null) s.Abort();
			EngineLoop.Post(() =>
			{
				var onError = OnError;
				if (onError != null) onError(this, error);
				var onErrorDesc = OnErrorDesc;
				if (onErrorDesc != null) onErrorDesc(this, error.Message);
			});
		}
	}
}
