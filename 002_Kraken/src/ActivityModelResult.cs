/// <summary>
/// How a realm activity (a gathering, a capture) ended, as the server reports it.
/// </summary>
public enum ActivityModelResult
{
	NORMAL = 0,
	DEFENCE_FAILURE = 1,
	BOUNCED_ATTACK_FAILURE = 2,
	BOUNCED_NODE_DEPLETED = 3,
	BOUNCED_CLAN_MEMBER = 4,
	BOUNCED_SHIELDED = 5,
	BOUNCED_INVALID = 6
}
