/*
 * Attribute for enum fields that holds an optional string value and a set of implied enum values,
 * read back by the attribute extension classes.
 */
using System;
using System.Collections.Generic;

namespace Kraken.Data
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class AttributeHelper : Attribute
	{
		readonly string _value;
		
		readonly HashSet<Enum> _impliedValues = new HashSet<Enum>();

		public AttributeHelper(string value)
		{
			this._value = value;
		}

		/// <summary>
		/// Each argument is cast with "as Enum", so a non-enum argument is stored as null.
		/// Duplicate arguments collapse into one entry in the HashSet.
		/// </summary>
		public AttributeHelper(params object[] impliedValues)
		{
			for (int i = 0; i < impliedValues.Length; i++)
			{
				this._impliedValues.Add(impliedValues[i] as Enum);
			}
		}

		public AttributeHelper(string value, params object[] impliedValues)
		{
			this._value = value;
			
			for (int i = 0; i < impliedValues.Length; i++)
			{
				this._impliedValues.Add(impliedValues[i] as Enum);
			}
		}

		/// <summary>
		/// Null when the attribute was built with only implied values.
		/// </summary>
		public string Value
		{
			get { return this._value; }
		}

		public HashSet<Enum> ImpliedValues
		{
			get { return this._impliedValues; }
		}
	}
}
