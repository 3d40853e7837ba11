/// <summary>
/// The "type" of a message pushed over the subscription WebSocket: DATA carries response-hook
/// keys (and optional callbacks to post), RESPONSE answers a request posted over the socket.
/// </summary>
public enum SubscriptionDataType
{
	DATA = 1,
	RESPONSE = 2
}
