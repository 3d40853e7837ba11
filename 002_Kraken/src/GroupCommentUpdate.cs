/// <summary>
/// Wrapper carrying a single updated clan comment.
/// </summary>
public class GroupCommentUpdate
{
    public GroupComment groupComment;
}
