/// <summary>
/// A training job: troop id, amount, start and completion times.
/// </summary>
public class TroopTraining
{
    public int troopId;
    public int amount;
    public int startDate;
    public int completionDate;
}
