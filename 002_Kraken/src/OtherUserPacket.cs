/// <summary>
/// Response wrapping one OtherUser.
/// </summary>
public class OtherUserPacket
{
    public OtherUser otherUser;
}
