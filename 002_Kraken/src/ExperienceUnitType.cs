/// <summary>
/// Kind of equipment owner; the numbers are the server's (EquipmentManager sends them as is).
/// </summary>
public enum ExperienceUnitType
{
	NONE = 0,
}
