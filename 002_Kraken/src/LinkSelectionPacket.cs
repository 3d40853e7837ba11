/*
 * Maps integer keys to lists of GameUser entries.
 */
using System.Collections.Generic;

public class LinkSelectionPacket
{
    public Dictionary<int, List<GameUser>> linkSelections;
}
