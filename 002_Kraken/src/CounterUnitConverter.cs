/*
 * Reading loads the whole object first so that its type field can choose the class to build. It
 * then fills that instance from the same data. Writing is left to the serializer's default because
 * CanWrite is false.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads an item as the class its kind needs: relics, dragon food, resource tokens and avatars
/// have their own class, the other usable items are InventoryCounterUnit.
/// </summary>
public class CounterUnitConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return typeof(CounterUnit).IsAssignableFrom(objectType);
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

		// Loading into a JObject lets the type be read before the target class is chosen.
		JObject jObject = JObject.Load(reader);
		// A missing or null type stays 0, which no case matches, so a plain CounterUnit is built.
		CounterUnitType type = 0;
		JToken typeToken = jObject["type"];
		if (typeToken != null && typeToken.Type != JTokenType.Null)
		{
			type = typeToken.ToObject<CounterUnitType>();
		}

		CounterUnit unit = Create(type);
		using (JsonReader objectReader = jObject.CreateReader())
		{
			// Populate fills the instance already made instead of deserializing anew, which would
			// route back through this converter.
			serializer.Populate(objectReader, unit);
		}
		return unit;
	}

	public static CounterUnit Create(CounterUnitType type)
	{
		switch (type)
		{
			case CounterUnitType.Relic:
				return new RelicCounterUnit();
			case CounterUnitType.DragonFood:
				return new DragonFoodCounterUnit();
			case CounterUnitType.ResourceToken:
				return new ResourceTokenCounterUnit();
			case CounterUnitType.Avatar:
				return new AvatarCounterUnit();
			case CounterUnitType.SpeedupToken:
			case CounterUnitType.PointsToken:
			case CounterUnitType.PveEnergy:
			case CounterUnitType.Shield:
			case CounterUnitType.Teleport:
				return new InventoryCounterUnit();
		}
		return new CounterUnit();
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		throw new NotSupportedException("Writing items is not supported.");
	}
}
