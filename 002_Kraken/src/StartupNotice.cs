/*
 * A startup notice with text, a link, a numeric type that marks it as blocking, and an optional
 * unlock result.
 */
using System.Collections.Generic;

public class StartupNotice
{
    public UnlockResult unlockResult;
    public string text;
    public int type;
    public string url;

    public bool isBlocking { get { return type == (int)NoticeType.BLOCKING; } }

    public class UnlockResult
    {
        public List<List<int>> grantedItems;
        public int grantedPoints;
    }
}
