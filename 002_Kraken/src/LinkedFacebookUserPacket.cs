/// <summary>
/// Exposes facebookUser through ILinkedUserPacket.GetLinkedUser.
/// </summary>
public class LinkedFacebookUserPacket : ILinkedUserPacket
{
    public GameUser facebookUser;

    public GameUser GetLinkedUser()
    {
        return this.facebookUser;
    }
}
