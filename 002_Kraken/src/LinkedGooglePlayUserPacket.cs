/// <summary>
/// Exposes gpgsUser through ILinkedUserPacket.GetLinkedUser.
/// </summary>
public class LinkedGooglePlayUserPacket : ILinkedUserPacket
{
    public GameUser gpgsUser;

    public GameUser GetLinkedUser()
    {
        return this.gpgsUser;
    }
}
