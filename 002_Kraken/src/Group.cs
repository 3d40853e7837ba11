/// <summary>
/// Clan record; memberLimit and groupAvatarId are nullable, so absent values stay null rather than
/// zero.
/// </summary>
public class Group
{
    public int id;
    public string name;
    public string tag;
    public int ownerId;
    public string description;
    public bool autoAcceptJoin;
    public bool allowJoin;
    public int memberCount;
    public int? memberLimit;
    public int? groupAvatarId;
}
