/// <summary>
/// What a notice reward gives: an item, or jewels.
/// </summary>
public enum UnlockType
{
	JEWEL,
	ITEM,
}
