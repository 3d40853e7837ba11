/*
 * Renders one mail row in the inbox table: sender, subject, message preview, time since sent, read
 * and replied markers, and either a view control or a delete control depending on the parent's
 * trash toggle. Tapping view opens the full mail dialog, and tapping delete asks the mail store to
 * remove the mail.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO.Extension;
using JALMELIO.Utility;
using Tacticsoft;

public class InboxDialogItemController : TableViewCell
{
    #region IEventDelegate

    private delegate void InboxDialogItemOnClickCallback(Mail mail);

    #endregion IEventDelegate

    #region Exposed to Inspector

    #pragma warning disable 0649 // warning CS0649: Field `*' is never assigned to, and will always have its default value `*'

    public Sprite unreadBackground;
    public Sprite readBackground;
    public Image background;

    public Button viewButton;
    public GameObject deleteContainer;

    public Image unreadIcon;
    public Image repliedIcon;
    public TMP_Text sender;
    public TMP_Text subject;
    public TMP_Text message;
    public TMP_Text timestamp;
    public GameObject viewIconContainer;

    #pragma warning restore 0649

    #endregion Exposed to Inspector

    #region Fields

    /// <summary>
    /// Setup stores the parent and mail for the click handlers; a reused cell gets new values on
    /// each Setup.
    /// </summary>
    InboxDialogController parent;

    Mail mail;
    public void Setup(InboxDialogController parent, Mail mail)
    {
        ColorAssetContainer colorAsset = AssetContainerController.Instance.colorAsset;

        this.parent = parent;
        this.mail = mail;

        sender.text = KrakenUtility.FormatTagAndUsernameWithColor(mail.data.senderUsername, colorAsset.textClan, colorAsset.textOther);
        subject.text = mail.data.subject;
        message.text = mail.data.message;
        timestamp.text = KrakenUtility.TimestampToTimeSince(mail.timestamp);

        bool replied = mail.data.replied;
        repliedIcon.gameObject.SetActive(replied);

        bool read = mail.data.read;
        // A replied mail shows only the replied icon, so the unread icon appears only when the
        // mail is neither read nor replied.
        unreadIcon.gameObject.SetActive(!read && !replied);

        background.sprite = read ? readBackground : unreadBackground;

        // In delete mode the view button is disabled and the delete control replaces the view
        // icon.
        bool deleting = parent.trashToggle.isOn;
        viewButton.interactable = !deleting;
        viewIconContainer.SetActive(!deleting);
        deleteContainer.SetActive(deleting);
    }

    #endregion Fields

    #region Callbacks

    public void OnViewButtonClicked()
    {
        KrakenScreenController.Instance.ShowDialog<InboxMailDialogController>(mail);
    }

    public void OnDeleteButtonClicked()
    {
        // No success callback is passed; failures go to the default handler.
        Singleton<MailStore>.Instance.RemoveMail(mail, null, KrakenUtility.GetDefaultFailureCallback(null, null, null, false));
    }

    #endregion Callbacks
}
