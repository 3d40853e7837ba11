/*
 * Poll response mapping integer keys to UserRequirement entries.
 */
using System.Collections.Generic;

public class PollResearchPacket
{
    public Dictionary<int, UserRequirement> userRequirements;
}
