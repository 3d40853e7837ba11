/// <summary>
/// Realm object type numbers of user activities, as plain ints for RealmObject.GetObjectKey (same
/// values as ActivityType).
/// </summary>
public static class RealmObjectType
{
	public const int USER_ACTIVITY_ATTACK = (int)ActivityType.COMBAT;
	public const int USER_ACTIVITY_GATHER = (int)ActivityType.RESOURCE_GATHERING;
}
