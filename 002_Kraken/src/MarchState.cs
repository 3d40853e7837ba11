/// <summary>
/// Values of a march's state (RealmObject.state), as plain ints so they compare with the state
/// directly.
/// </summary>
public static class MarchState
{
	public const int NONE = 0;
	public const int IS_SPEEDED_UP = 1;
	public const int RALLY = 2;
	public const int MEDIC = 3;
}
