/*
 * Wraps a Unity TextAsset in a ScriptableObject so that its text can be deserialized into any type
 * with Json.NET.
 */
using Newtonsoft.Json;
using UnityEngine;

public class JsonTextAsset : ScriptableObject
{
    public TextAsset textAsset { get; private set; }

    public T Deserialize<T>(){
        return JsonConvert.DeserializeObject<T>(textAsset.text);
    }

    public static JsonTextAsset CreateInstance(TextAsset textAsset){
        var json = ScriptableObject.CreateInstance<JsonTextAsset>();
        json.textAsset = textAsset;

        return json;
    }
}
