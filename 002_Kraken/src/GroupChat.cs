/// <summary>
/// Clan chat message with an optional clan chest id.
/// </summary>
public class GroupChat : ChatMessage
{
    public int? userClanChestId;
}
