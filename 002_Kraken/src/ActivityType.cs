/// <summary>
/// Kind of a realm activity; an activity's objectType on the realm map holds this value (200 and
/// up, apart from site and march types).
/// </summary>
public enum ActivityType
{
	NONE = 0,
	COMBAT = 200,
	RESOURCE_GATHERING = 201,
	OFFENSIVE_REINFORCE = 202,
	DEFENSIVE_REINFORCE = 203
}
