using System.Text;
using TMPro;

/// <summary>
/// Report of resources sent to the player: who sent them, when, the notice's message and the
/// amounts received. Args: the RESOURCES_RECEIVED Notice.
/// </summary>
public class ResourceReportDialogController : KrakenDialogController
{
    private static readonly string[] ResourceKeys = { "res1", "res2", "res3", "res4" };
    private static readonly string[] ResourceNames = { "Gold", "Food", "Stone", "Villagers" };

    public TMP_Text titleText;
    public TMP_Text senderText;
    public TMP_Text timeText;
    public TMP_Text messageText;
    public TMP_Text resourcesText;

    public override void Setup(params object[] args)
    {
        Notice notice = args[0] as Notice;
        titleText.text = "Resources Received!";
        senderText.text = notice.fromUsername;
        timeText.text = notice.timestamp.TimestampToTimeSince();
        messageText.text = notice.message;
        resourcesText.text = DescribeResources(notice);
    }

    /// <summary>
    /// One "name: amount" line per resource the notice carries.
    /// </summary>
    private static string DescribeResources(Notice notice)
    {
        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < ResourceKeys.Length; i++)
        {
            long amount = notice.GetLong(ResourceKeys[i], 0);
            if (amount <= 0)
            {
                continue;
            }
            if (builder.Length > 0)
            {
                builder.Append('\n');
            }
            builder.AppendFormat("{0}: {1}", ResourceNames[i], KrakenUtility.FormatDecimal(amount, false, true));
        }
        return builder.ToString();
    }
}
