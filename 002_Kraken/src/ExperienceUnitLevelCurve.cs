using System;
using System.Collections.Generic;

/// <summary>
/// Experience a piece of equipment needs for each level.
/// </summary>
[Serializable]
public class ExperienceUnitLevelCurve
{
	[Serializable]
	public class Level
	{
		public int experienceCost;
	}

	public Dictionary<int, Level> levels;
}
