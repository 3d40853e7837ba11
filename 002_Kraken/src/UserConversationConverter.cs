/*
 * Reads a UserConversation from JSON by hand, using its id, complete and conversation keys.
 * Writing is not supported and throws NotSupportedException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class UserConversationConverter : JsonConverter
{
    public override bool CanConvert(System.Type objectType)
    {
        return typeof(UserConversation).IsAssignableFrom(objectType);
    }

    public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
    {
        JObject userConversationJsonObject = JObject.Load(reader);
        var id = userConversationJsonObject["id"].Value<int>();
        var complete = userConversationJsonObject["complete"].Value<bool>();
        // Always built as Conversation, since the declared field type BaseConversation is abstract
        // and cannot be created directly.
        var conversation = userConversationJsonObject["conversation"].ToObject<Conversation>();
        return new UserConversation
        { 
            id = id,
            complete = complete,
            conversation = conversation
        };
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new System.NotSupportedException("Writing UserConversation is not supported.");
    }
}
