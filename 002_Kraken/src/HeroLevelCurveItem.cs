using System;

/// <summary>
/// One level of a dragon level curve: the total experience needed to reach it.
/// </summary>
[Serializable]
public class HeroLevelCurveItem
{
	public long experienceRequired;
}
