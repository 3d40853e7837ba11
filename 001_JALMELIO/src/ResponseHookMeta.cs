/*
 * Converts a JSON token to T, through the one JsonConverter given, if any, and passes the result
 * to an optional data callback and post-data callback through Loom's main-thread dispatch. The
 * object that GetData returns is what the two Do methods expect back.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Frankfort.Threading;

public class ResponseHookMeta<T> : IResponseHookMeta
{
	public ResponseHookCallback<T> dataCallback;
	public ResponseHookCallback<T> postDataCallback;
	private JsonConverter converter;

	public ResponseHookMeta(ResponseHookCallback<T> dataCallback, JsonConverter converter = null,
		ResponseHookCallback<T> postDataCallback = null)
	{
		this.dataCallback = dataCallback;
		this.postDataCallback = postDataCallback;
		this.converter = converter;
	}

	public object GetData(JToken token)
	{
		T tokenObj;
		if (converter == null)
		{
			tokenObj = token.ToObject<T>();
		}
		else
		{
			JsonSerializer serializer = new JsonSerializer()
			{
				Converters = { converter }
			};
			tokenObj = token.ToObject<T>(serializer);
		}

		return tokenObj;
	}

	public void DoDataCallback(object parsedObj)
	{
		if (dataCallback != null)
		{
			// The cast to T runs inside the queued lambda, so a wrongly typed object fails when
			// the callback runs, not when this method is called.
			Loom.DispatchToMainThread(() => { dataCallback((T) parsedObj); });
		}
	}

	public void DoPostDataCallback(object parsedObj)
	{
		if (postDataCallback != null)
		{
			Loom.DispatchToMainThread(() => { postDataCallback((T) parsedObj); });
		}
	}
}
