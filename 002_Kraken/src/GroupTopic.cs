/// <summary>
/// Pairs a topic id with its text.
/// </summary>
public class GroupTopic
{
    public int id;
    public string topic;
}
