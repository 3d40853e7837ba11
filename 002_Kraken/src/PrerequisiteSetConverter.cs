/*
 * Reads a PrerequisiteSet from JSON and marks it incompatible if any top-level property is outside
 * SUPPORTED_PROPERTIES; writing is refused.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

public class PrerequisiteSetConverter : JsonConverter
{
  public override bool CanConvert(Type objectType)
  {
    return typeof(PrerequisiteSet).IsAssignableFrom(objectType);
  }

  public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
  {
    if (reader.TokenType == JsonToken.Null)
    {
      // Consumes the null token so the reader moves past it before null is returned.
      JToken.Load(reader);
      return null;
    }

    JObject jObject = JObject.Load(reader);
    PrerequisiteSet prereqSet = new PrerequisiteSet();
    // Names are matched case-sensitively. One unknown key is enough to set compatible to false,
    // yet the known fields are still filled by Populate.
    foreach (KeyValuePair<string, JToken> kvp in jObject)
    {
      if (!PrerequisiteSet.SUPPORTED_PROPERTIES.Contains(kvp.Key))
      {
        prereqSet.compatible = false;
      }
    }
    serializer.Populate(jObject.CreateReader(), prereqSet);
    return prereqSet;
    }

  public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
  {
    throw new NotSupportedException("Writing PrerequisiteSet is not supported.");
  }
}
