/// <summary>
/// Chat message extended with integer type and region fields.
/// </summary>
public class GlobalMessage : ChatMessage
{
    public int type;
    public int region;
}
