/// <summary>
/// A stack of troops of one type and level, as shown in march details and battle reports.
/// </summary>
public class TroopItem : TroopRowItem
{
	public int troopId;
	public int level;
	public ulong amount;

	public TroopItem(int troopId, int level, ulong amount)
	{
		this.troopId = troopId;
		this.level = level;
		this.amount = amount;
	}
}
