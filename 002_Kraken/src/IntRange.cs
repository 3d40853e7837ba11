using System;

/// <summary>
/// An inclusive range of whole numbers set in the biome settings, e.g. how many props spawn.
/// </summary>
[Serializable]
public class IntRange
{
	public int min;
	public int max;

	public IntRange(int min, int max)
	{
		this.min = min;
		this.max = max;
	}
}
