/*
 * Maps each Channel to a display string for the user's link.
 */
using System.Collections.Generic;

public class LinkDisplayInfoPacket
{
    public Dictionary<Channel, string> userLinkInfo;
}
