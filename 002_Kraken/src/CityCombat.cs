/// <summary>
/// A land PvE fight in the player's city (LandStore.userCityCombats, keyed by land id); it runs
/// from startDate to completionDate (server timestamps).
/// </summary>
public class CityCombat
{
	public int landId;
	public int combatInstanceId;
	public int startDate;
	public int completionDate;
}
