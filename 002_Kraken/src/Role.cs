/// <summary>
/// Clan rank of a member; the value is also the role key of the clan role strings. A lower value
/// is a higher rank (OWNER first), so "role &lt;= other" means "at or above other". PENDING is a
/// player who asked to join and is not a member yet.
/// </summary>
public enum Role
{
	OWNER = 1,
	OFFICER = 2,
	MEMBER = 3,
	PENDING = 4
}
