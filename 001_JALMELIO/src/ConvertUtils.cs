using System;
using System.Globalization;

/// <summary>
/// Conversion helpers for loosely typed values (e.g. values read from JSON).
/// </summary>
public static class ConvertUtils
{
	/// <summary>
	/// True for integral numbers, for floating values without a fraction, and for strings that
	/// parse as a whole number.
	/// </summary>
	public static bool IsInteger(object value)
	{
		if (value == null)
		{
			return false;
		}
		switch (Type.GetTypeCode(value.GetType()))
		{
			case TypeCode.Byte:
			case TypeCode.SByte:
			case TypeCode.Int16:
			case TypeCode.UInt16:
			case TypeCode.Int32:
			case TypeCode.UInt32:
			case TypeCode.Int64:
			case TypeCode.UInt64:
				return true;
			case TypeCode.Single:
			case TypeCode.Double:
				double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				return !double.IsNaN(d) && !double.IsInfinity(d) && Math.Floor(d) == d;
			case TypeCode.Decimal:
				decimal m = (decimal) value;
				return decimal.Truncate(m) == m;
			case TypeCode.String:
				long parsed;
				return long.TryParse((string) value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed);
			default:
				return false;
		}
	}
}
