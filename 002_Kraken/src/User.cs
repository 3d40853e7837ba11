/// <summary>
/// GameUser with optional power, troop kills and clan fields.
/// </summary>
public class User : GameUser
{
    public ulong? power;
    public ulong? troopKills;
    public string groupTag;
    public int? groupId;
}
