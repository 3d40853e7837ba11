/// <summary>
/// Answer of a lookup by sign-in provider id: the game user linked to that provider account, or
/// null when there is none.
/// </summary>
public interface ILinkedUserPacket
{
	GameUser GetLinkedUser();
}
