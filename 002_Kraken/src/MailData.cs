/// <summary>
/// Carries a mail's sender, text, read and replied flags and an optional parent message. The
/// formatted subject and message run emoji replacement through the string container on first read
/// and cache the result, so later edits to subject or message are not reflected.
/// </summary>
public class MailData
{
    public int senderUserId;
    public string senderUsername;
    public string subject;
    public string message;
    public bool read;
    public bool replied;
    public int timestamp;
    public MailData parentMessage;
    
    private string _formattedSubject;
    private string _formattedMessage;

    public string FormattedSubject
    {
        get
        {
            if (_formattedSubject == null)
            {
                _formattedSubject = SingletonBehaviour<StringContainerController>.Instance.emojiStringContainer.ReplaceEmoji(subject);
            }
            return _formattedSubject;
        }
    }

    public string FormattedMessage
    {
        get
        {
            if (_formattedMessage == null)
            {
                _formattedMessage = SingletonBehaviour<StringContainerController>.Instance.emojiStringContainer.ReplaceEmoji(message);
            }
            return _formattedMessage;
        }
    }
}
