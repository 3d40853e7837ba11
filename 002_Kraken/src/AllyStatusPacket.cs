/// <summary>
/// Server reply to an ally status request: the player as an ally (cost, bonuses, owner).
/// </summary>
public class AllyStatusPacket
{
	public Ally ally;
}
