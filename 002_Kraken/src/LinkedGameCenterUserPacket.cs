/// <summary>
/// Exposes gameCenterUser through ILinkedUserPacket.GetLinkedUser.
/// </summary>
public class LinkedGameCenterUserPacket : ILinkedUserPacket
{
    public GameUser gameCenterUser;

    public GameUser GetLinkedUser()
    {
        return this.gameCenterUser;
    }
}
