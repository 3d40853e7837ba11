/// <summary>
/// Account services a game user can be linked to (link display info keys).
/// </summary>
public enum Channel
{
	FACEBOOK = 0,
	GPGS = 1,
	GAME_CENTER = 2,
	JALMELIO = 3
}
