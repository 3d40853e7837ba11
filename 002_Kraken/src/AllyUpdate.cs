/// <summary>
/// Server reply to hiring or dropping an ally: the ally as it is afterwards.
/// </summary>
public class AllyUpdate
{
	public Ally updatedAlly;
}
