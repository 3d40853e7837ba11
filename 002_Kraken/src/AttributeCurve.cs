using System;
using System.Collections.Generic;

/// <summary>
/// An attribute value for each level (of a dragon or a piece of equipment).
/// </summary>
[Serializable]
public class AttributeCurve
{
	public int id;
	public Dictionary<int, float> levels;
}
