using System;

/// <summary>
/// Where a piece of equipment goes or sits: the owner kind and the slot.
/// </summary>
[Serializable]
public class ExperienceUnitLocation
{
	public ExperienceUnitType type;
	public ExperienceUnitSlot slot;
}
