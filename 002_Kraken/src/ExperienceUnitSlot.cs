/// <summary>
/// An equipment slot; the numbers are the server's (EquipmentManager sends them as is).
/// </summary>
public enum ExperienceUnitSlot
{
	NONE = 0,
}
