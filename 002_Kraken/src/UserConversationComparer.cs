using System.Collections.Generic;

/// <summary>
/// Orders user conversations by priority: unread ones before read ones, then by the
/// conversation's sortRank (lowest first), then by id.
/// </summary>
public class UserConversationComparer : IComparer<UserConversation>
{
    public int Compare(UserConversation x, UserConversation y)
    {
        if (ReferenceEquals(x, y))
        {
            return 0;
        }
        if (x == null)
        {
            return 1;
        }
        if (y == null)
        {
            return -1;
        }

        if (x.complete != y.complete)
        {
            return x.complete ? 1 : -1;
        }

        int xRank = x.conversation != null ? x.conversation.sortRank : int.MaxValue;
        int yRank = y.conversation != null ? y.conversation.sortRank : int.MaxValue;
        if (xRank != yRank)
        {
            return xRank.CompareTo(yRank);
        }

        return x.id.CompareTo(y.id);
    }
}
