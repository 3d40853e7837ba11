using System;
using System.Collections.Generic;

/// <summary>
/// The experience a dragon needs for each level (levels keyed from 1, totals rising).
/// </summary>
[Serializable]
public class HeroLevelCurve
{
	public int id;
	public Dictionary<int, HeroLevelCurveItem> levels;

	/// <summary>
	/// The highest level the experience reaches and the one after it. At the top the upper level
	/// is null; below the first level the range is empty.
	/// </summary>
	public HeroLevelRange GetLevelRangeForExperience(long experience)
	{
		if (levels == null)
		{
			return HeroLevelRange.Empty();
		}

		int lowerId = 0;
		HeroLevelCurveItem lower = null;
		foreach (KeyValuePair<int, HeroLevelCurveItem> pair in levels)
		{
			if (pair.Value != null && pair.Value.experienceRequired <= experience && pair.Key > lowerId)
			{
				lowerId = pair.Key;
				lower = pair.Value;
			}
		}
		if (lower == null)
		{
			return HeroLevelRange.Empty();
		}

		HeroLevelCurveItem upper;
		levels.TryGetValue(lowerId + 1, out upper);
		return new HeroLevelRange(lowerId + 1, upper, lowerId, lower);
	}
}
