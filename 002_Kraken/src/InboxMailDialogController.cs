/*
 * Shows one mail in full and offers reply, delete and a jump to the sender's profile. Setup builds
 * the body from the message, a small timestamp line and, for a reply, the quoted earlier message.
 * OnShow marks the mail read each time the dialog appears. Deleting shows a loading popup that is
 * hidden on either outcome; success also closes this dialog, and failure shows an error popup.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Stopwatch = System.Diagnostics.Stopwatch;
using JALMELIO.Extension;
using JALMELIO.Utility;
using JALMELIO.Observation;
using JALMELIO;

public class InboxMailDialogController : KrakenDialogController
{
    #region Exposed to Inspector

    #pragma warning disable 0649 // warning CS0649: Field `*' is never assigned to, and will always have its default value `*'

    public TMPro.TMP_Text sender;
    public TMPro.TMP_Text subject;
    public TMPro.TMP_Text message;

    #pragma warning restore 0649

    #endregion Exposed to Inspector

    #region Fields

    Mail mail;

    public override void Setup(params object[] args)
    {
        ColorAssetContainer colorAsset = AssetContainerController.Instance.colorAsset;

        // A wrong count returns before mail is set, leaving the previous mail or null.
        if (args.Length != 1)
        {
            Logging.LogError("{0}: 1 parameter expected [Mail mail], got {1}", this.GetLogPrefix(), args.Length);
            return;
        }

        // A direct cast, so an argument that is not a Mail throws here.
        mail = (Mail)args[0];

        sender.text = KrakenUtility.FormatTagAndUsernameWithColor(mail.data.senderUsername, colorAsset.textClan, colorAsset.textOther);
        subject.text = mail.data.FormattedSubject;

        string messageTimeString = KrakenUtility.TimestampToLocalTime(mail.timestamp);
        // Layout is the message, blank lines, then the local send time in small text in the meta
        // color.
        string messageString = string.Format("{0}\n\n\n<size=20><color=#{1}>{2}</color></size>", mail.data.FormattedMessage, colorAsset.textMeta.ToHex(), messageTimeString);
        if (mail.data.parentMessage != null)
        {
            string parentMessageTimeString = KrakenUtility.TimestampToLocalTime(mail.data.parentMessage.timestamp);

            // For a reply, the user's earlier message and its send time are appended below the
            // timestamp in the minor color.
            messageString = string.Format("{0}\n\n\n<size=20>On {1}, you wrote:</size>\n\n<color=#{2}>{3}</color>", messageString, parentMessageTimeString, colorAsset.textMinor.ToHex(), mail.data.parentMessage.FormattedMessage);
        }

        message.text = messageString;
    }

    public override void OnShow()
    {
        Singleton<MailStore>.Instance.MarkMailRead(mail, null, KrakenUtility.GetDefaultFailureCallback(null, null, null, true));
    }

    #endregion Fields

    #region Callbacks

    public void OnReplyButtonClicked()
    {
        KrakenScreenController.Instance.ShowModal<InboxComposeModalController>(mail);
    }

    public void OnDeleteButtonClicked()
    {
        KrakenScreenController.Instance.ShowPopup<LoadingPopupController>("Deleting Message…");

        Singleton<MailStore>.Instance.RemoveMail(mail, delegate (JObject data)
        {
            KrakenScreenController.Instance.HidePopup<LoadingPopupController>();

            // Closes this dialog only after the store reports success.
            KrakenScreenController.Instance.HideDialog<InboxMailDialogController>();
        }, KrakenUtility.GetDefaultFailureCallback(null, (data, errorMessage) =>
        {
            KrakenScreenController.Instance.HidePopup<LoadingPopupController>();
            KrakenUtility.LogFailure(data, errorMessage);

            // The user sees a generic error popup, and the details go only to the log.
            KrakenScreenController.Instance.ShowPopup<ConfirmPopupController>("Error", "Could not delete message.", null, "OK", null);
        }, null, true));
    }

    public void OnSenderClicked()
    {
        // navigate to the sender's profile
        if (mail != null)
        {
            ProfileService.ProfileLink(mail.data.senderUserId);
        }
    }

    #endregion Callbacks
}
