/// <summary>
/// A mail entry: id, mail type, its MailData payload and a timestamp.
/// </summary>
public class Mail
{
    public int id;
    public MailType type;
    public MailData data;
    public int timestamp;
}
