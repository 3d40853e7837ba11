/// <summary>
/// Values of a user's avatarType, as plain ints: DEFAULT shows the default avatar, FACEBOOK (1)
/// shows the avatar the user's own avatarId names.
/// </summary>
public static class UserAvatarType
{
	public const int DEFAULT = 0;
	public const int FACEBOOK = 1;
}
