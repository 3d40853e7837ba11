/*
 * Lazily caches, for each AttributeContext value, its enum name and the AttributeHelper attribute
 * on its field. On top of those caches it exposes the helper's string value and the full set of
 * values a value implies. The name and helper caches are arrays indexed by the value's integer and
 * sized from the number of enum names, so members must be numbered 0 to count-1. The implied-value
 * map is built for every member on the first GetConnectedValues call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Kraken.Data
{
	public static class AttributeContextExtension
	{
		/// <summary>
		/// Equality and hashing both come straight from the underlying integer value.
		/// </summary>
		private class EqualityComparer : IEqualityComparer<AttributeContext>
		{
			public EqualityComparer()
			{
			}

			public bool Equals(AttributeContext x, AttributeContext y)
			{
				return x == y;
			}

			public int GetHashCode(AttributeContext obj)
			{
				return (int)obj;
			}
		}

		public static IEqualityComparer<AttributeContext> GetEqualityComparer()
		{
			return new AttributeContextExtension.EqualityComparer();
		}

		private static AttributeHelper[] typeToAttributeHelperMap;

		private static Dictionary<AttributeContext, List<AttributeContext>> typeToImpliedValuesMap;

		private static string[] typeToStringMap = null;

		public static string ToStringCached(this AttributeContext attributeContext)
		{
			if (typeToStringMap == null)
			{
				var count = Enum.GetNames(typeof(AttributeContext)).Length;
				typeToStringMap = new string[count];
			}

			// A member whose integer is at or above the name count throws IndexOutOfRangeException
			// here.
			var stringValue = typeToStringMap[(int)attributeContext];
			if (stringValue == null)
			{
				stringValue = Enum.GetName(typeof(AttributeContext), attributeContext);
				typeToStringMap[(int)attributeContext] = stringValue;
			}

			return stringValue;
		}

		private static AttributeHelper GetAttributeHelper(this AttributeContext attributeContext)
		{
			if (typeToAttributeHelperMap == null)
			{
				var count = Enum.GetNames(typeof(AttributeContext)).Length;
				typeToAttributeHelperMap = new AttributeHelper[count];
			}

			var attributeHelper = typeToAttributeHelperMap[(int)attributeContext];
			if (attributeHelper == null)
			{
				var stringValue = attributeContext.ToStringCached();
				// This is null when the field has no AttributeHelper; null also means "not
				// cached", so such members hit reflection on every call.
				attributeHelper = AttributeDataExtension.GetAttributeHelperFromMember(typeof(AttributeContext), stringValue);
				typeToAttributeHelperMap[(int)attributeContext] = attributeHelper;
			}

			return attributeHelper;
		}

		public static string GetStringValue(this AttributeContext attributeContext)
		{
			AttributeHelper helper = attributeContext.GetAttributeHelper();
			// Returns null both when the attribute is missing and when it was built without a
			// string.
			return helper != null ? helper.Value : null;
		}

		public static List<AttributeContext> GetConnectedValues(this AttributeContext attributeContext)
		{
			InitImpliedValuesMap();
			// Returns the cached list itself, so a caller that edits it changes what every later
			// call sees.
			return typeToImpliedValuesMap[attributeContext];
		}

		private static void InitImpliedValuesMap()
		{
			if (typeToImpliedValuesMap == null)
			{
				// The map is assigned before the loop, so recursive GetConnectedValues calls
				// inside the loop skip initialization and read entries already built.
				typeToImpliedValuesMap = new Dictionary<AttributeContext, List<AttributeContext>>(GetEqualityComparer());
				foreach (AttributeContext enumValue in Enum.GetValues(typeof(AttributeContext)))
				{
					AttributeHelper attributeHelper = enumValue.GetAttributeHelper();

					var valueSet = new Dictionary<AttributeContext, bool>();
					// A dictionary serves as a set, so every list contains the value itself with
					// no duplicates.
					valueSet[enumValue] = true;

					if (attributeHelper != null)
					{
						// The foreach casts each boxed Enum to AttributeContext, so a null entry
						// or a member of another enum throws here.
						foreach (AttributeContext impliedValue in attributeHelper.ImpliedValues)
						{
							// The implied value must already be in the map, meaning it comes
							// earlier in Enum.GetValues order; otherwise the lookup throws
							// KeyNotFoundException. For example, if B implies A and C implies B,
							// C's list is {C, B, A}.
							foreach (AttributeContext value in impliedValue.GetConnectedValues())
							{
								valueSet[value] = true;
							}
						}
					}

					typeToImpliedValuesMap[enumValue] = new List<AttributeContext>(valueSet.Keys);
				}
			}
		}
	}
}
