using System;

/// <summary>
/// A relic being crafted: the player's equipment equipmentId going to equipmentLevel. Dates are
/// server timestamps in seconds.
/// </summary>
[Serializable]
public class Crafting
{
	public int equipmentId;
	public int equipmentLevel;
	public int startDate;
	public int completionDate;
}
