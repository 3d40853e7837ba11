/// <summary>
/// Kinds of local notifications the game schedules.
/// </summary>
public enum LocalNotificationType
{
	CONSTRUCTION = 0,
	EXPLORATION = 1,
	RESEARCH = 2,
	TRAINING = 3,
	HEALING = 4,
	MARCH = 5,
	QUEST = 6,
	CHEST = 7
}
