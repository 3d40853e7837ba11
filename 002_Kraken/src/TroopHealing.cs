/// <summary>
/// A healing job: optional troop id, amount, start and completion times.
/// </summary>
public class TroopHealing
{
    public int? troopId;
    public ulong amount;
    public int startDate;
    public int completionDate;
}
