/*
 * Builds a prerequisite tree from a JSON object, reading each child through the serializer so
 * nested sets come back through this same converter; writing is refused.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JALMELIO.Prerequisite
{
    /// <summary>
    /// Reads a prerequisite node: a set when its type is a set type or it holds "prerequisites",
    /// a single check otherwise. Accepts camelCase and snake_case keys.
    /// </summary>
    public class BasePrerequisiteConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(BasePrerequisite).IsAssignableFrom(objectType);
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            JObject jObject = JObject.Load(reader);

            // A missing or null type reads as VALUE.
            PrerequisiteType type = PrerequisiteType.VALUE;
            JToken typeToken = jObject["type"];
            if (typeToken != null && typeToken.Type != JTokenType.Null)
            {
                // A number is cast straight to the enum; a string is matched by member name
                // ignoring case, e.g. "all_of" gives ALL_OF.
                type = typeToken.Type == JTokenType.Integer
                    ? (PrerequisiteType)typeToken.Value<int>()
                    : (PrerequisiteType)Enum.Parse(typeof(PrerequisiteType), typeToken.Value<string>(), true);
            }

            JToken children = jObject["prerequisites"];
            if (BasePrerequisite.IsSetType(type) || children != null)
            {
                SetPrerequisite set = new SetPrerequisite();
                // A node with children but a non-set type, e.g. VALUE with a prerequisites array,
                // becomes ALL_OF.
                set.type = BasePrerequisite.IsSetType(type) ? type : PrerequisiteType.ALL_OF;
                // A prerequisites value that is not an array leaves the set empty.
                if (children != null && children.Type == JTokenType.Array)
                {
                    foreach (JToken child in children)
                    {
                        set.prerequisites.Add(child.ToObject<BasePrerequisite>(serializer));
                    }
                }
                return set;
            }

            BasicPrerequisite basic = new BasicPrerequisite();
            basic.type = type;
            basic.prerequisiteId = ReadInt(jObject, "prerequisiteId", "prerequisite_id");
            // The operand key has one spelling, so both lookups use the same name.
            basic.operand = ReadInt(jObject, "operand", "operand");
            return basic;
        }

        private static int ReadInt(JObject jObject, string name, string snakeName)
        {
            // The camelCase key wins when both are present; if neither is there, or the value is
            // null, the result is 0, e.g. {"prerequisite_id": 7} yields 7.
            JToken token = jObject[name] ?? jObject[snakeName];
            return token != null && token.Type != JTokenType.Null ? token.Value<int>() : 0;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException("Writing prerequisites is not supported.");
        }
    }
}
