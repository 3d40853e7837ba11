/// <summary>
/// A pin the player put on a realm tile, with a name and a kind that picks its icon
/// (bookmarkType is the Type value as an int, an index into the pin icons).
/// </summary>
public class Bookmark
{
	public enum Type
	{
		DEFAULT = 0,
		CLAN_MATE = 1,
		OPPONENT = 2,
		PVE = 3
	}

	public int bookmarkId;
	public int x;
	public int y;
	public string name;
	public int bookmarkType;
}
