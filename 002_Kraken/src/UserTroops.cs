/*
 * Two int-keyed maps of troop counts, healthy and injured, plus a version.
 */
using System.Collections.Generic;

public class UserTroops
{
    public Dictionary<int, ulong> amount;
    public Dictionary<int, ulong> injuredAmount;
    public ulong version;
}
