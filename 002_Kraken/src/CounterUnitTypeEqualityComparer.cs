using System.Collections.Generic;

/// <summary>
/// Compares CounterUnitType by value and hashes by its number, for dictionary keys without boxing.
/// </summary>
public class CounterUnitTypeEqualityComparer : IEqualityComparer<CounterUnitType>
{
	public bool Equals(CounterUnitType x, CounterUnitType y)
	{
		return x == y;
	}

	public int GetHashCode(CounterUnitType obj)
	{
		return (int)obj;
	}
}
