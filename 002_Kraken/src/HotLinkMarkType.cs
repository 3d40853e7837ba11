/// <summary>
/// What a link in a chat message points at.
/// </summary>
public enum HotLinkMarkType
{
    COORDINATE,
    COMBAT,
    SCOUT_RESULT,
}
