/// <summary>
/// Server reply telling how much gold dropping an ally gives back.
/// </summary>
public class AllyDropRefundPacket
{
	public long amount;
}
