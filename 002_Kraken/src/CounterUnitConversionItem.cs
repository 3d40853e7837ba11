using System;

/// <summary>
/// One ingredient of a recipe: count of item counterUnitId.
/// </summary>
[Serializable]
public class CounterUnitConversionItem
{
	public int counterUnitId;
	public int count;
}
