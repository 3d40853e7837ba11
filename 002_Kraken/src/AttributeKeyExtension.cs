using System;
using System.Collections.Generic;
using System.Reflection;
using Kraken.Data;

/// <summary>
/// Reads the AttributeMeta of each AttributeKey member once and answers from that cache. A member
/// without meta counts as not indexed, cumulative, scale 1, with its lower-case name as key.
/// </summary>
public static class AttributeKeyExtension
{
	private class EqualityComparer : IEqualityComparer<AttributeKey>
	{
		public bool Equals(AttributeKey x, AttributeKey y)
		{
			return x == y;
		}

		public int GetHashCode(AttributeKey obj)
		{
			return (int)obj;
		}
	}

	private static Dictionary<AttributeKey, AttributeMeta> metaByKey;

	public static IEqualityComparer<AttributeKey> GetEqualityComparer()
	{
		return new EqualityComparer();
	}

	private static AttributeMeta GetMeta(AttributeKey attributeKey)
	{
		if (metaByKey == null)
		{
			var map = new Dictionary<AttributeKey, AttributeMeta>(GetEqualityComparer());
			foreach (FieldInfo field in typeof(AttributeKey).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				AttributeKey key = (AttributeKey)field.GetValue(null);
				AttributeMeta meta = (AttributeMeta)Attribute.GetCustomAttribute(field, typeof(AttributeMeta), false);
				map[key] = meta ?? new AttributeMeta(field.Name.ToLowerInvariant());
			}
			metaByKey = map;
		}

		AttributeMeta result;
		if (!metaByKey.TryGetValue(attributeKey, out result))
		{
			// A value outside the enum (a cast from data) behaves like a plain cumulative key.
			result = new AttributeMeta(attributeKey.ToString().ToLowerInvariant());
		}
		return result;
	}

	/// <summary>
	/// The key as the tech tree writes it, e.g. "res1_production_addition".
	/// </summary>
	public static string GetDatabaseKey(this AttributeKey attributeKey)
	{
		return GetMeta(attributeKey).Key;
	}

	public static bool IsIndexed(this AttributeKey attributeKey)
	{
		return GetMeta(attributeKey).IsIndexed;
	}

	public static AttributeIndexType IndexType(this AttributeKey attributeKey)
	{
		return GetMeta(attributeKey).IndexType;
	}

	public static bool IsCumulative(this AttributeKey attributeKey)
	{
		return GetMeta(attributeKey).IsCumulative;
	}

	/// <summary>
	/// Stored values are divided by this to give the value shown.
	/// </summary>
	public static float GetScale(this AttributeKey attributeKey)
	{
		return GetMeta(attributeKey).Scale;
	}
}
