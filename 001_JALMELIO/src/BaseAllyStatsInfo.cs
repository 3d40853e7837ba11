/// <summary>
/// Totals of the allies a player has hired: how many and what they cost together. Equal values
/// compare equal, so an unchanged update does not notify observers.
/// </summary>
public class BaseAllyStatsInfo
{
	public int count;
	public long totalCost;

	public override bool Equals(object obj)
	{
		var other = obj as BaseAllyStatsInfo;
		return other != null && other.GetType() == GetType() && count == other.count && totalCost == other.totalCost;
	}

	public override int GetHashCode()
	{
		return count.GetHashCode() ^ totalCost.GetHashCode();
	}
}
