using System.Collections.Generic;

/// <summary>
/// Server reply listing allies (the player's own, or a search result).
/// </summary>
public class AllyListPacket
{
	public List<Ally> allies = new List<Ally>();
}
