/// <summary>
/// Kind of a mail in the inbox.
/// </summary>
public enum MailType
{
	USER = 0,
	SYSTEM = 1,
	GROUP = 2
}
