/// <summary>
/// One reward entry: its unlock type, item id and amount.
/// </summary>
public class UnlockItem
{
	public UnlockType unlockType;
	public int itemId;
	public int amount;
}
