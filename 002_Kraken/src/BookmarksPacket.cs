using System.Collections.Generic;

/// <summary>
/// Server reply to a bookmark request: the bookmarks it created or changed, keyed by bookmark id.
/// </summary>
public class BookmarksPacket
{
	public Dictionary<int, Bookmark> bookmarks = new Dictionary<int, Bookmark>();
}
