/// <summary>
/// Source of an ally's avatar image: Icon (1) uses the ally's avatarId as the item to show,
/// None shows the default avatar.
/// </summary>
public enum AvatarType
{
	None = 0,
	Icon = 1
}
