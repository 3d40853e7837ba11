using Newtonsoft.Json;

/// <summary>
/// Reply shape asked for with "response_package": the requested data under "response".
/// </summary>
public class ResponsePacket<T>
{
	[JsonProperty("response")]
	public T response;
}
