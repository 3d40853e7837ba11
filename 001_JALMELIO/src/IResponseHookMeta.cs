using Newtonsoft.Json.Linq;

/// <summary>
/// One registered response hook: converts the key's token, then runs the data and post-data
/// callbacks on the main thread.
/// </summary>
public interface IResponseHookMeta
{
	object GetData(JToken token);
	void DoDataCallback(object parsedObj);
	void DoPostDataCallback(object parsedObj);
}
