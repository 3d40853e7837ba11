/*
 * Fills a dialog for one chat sender with avatar, clan tag, username and power, and wires the
 * mail, report, block and profile buttons. Setup decides whether the subject is another player or
 * the local player, and disables report and block for the local player. The `block` field mirrors
 * MailStore.blockedUserIdList. A server request changes the block state, and that list is updated
 * on success. The mail button state comes separately from MessageManager.IsBlockedUser.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using TMPro;
using JALMELIO.Utility;

//Unlike other modals, this is for a player's chat options (report, block, send mail, details)
//not just for the block/report etc. Written chat specific to this dialog, not general shared modal
public class ChatPlayerOptionsDialogController : KrakenDialogController
{
    public Image avatar;
    public TMP_Text clanTagText;
    public TMP_Text usernameText;
    public TMP_Text userPowerText;
    public TMP_Text blockText;
    public Button mailButton;
    public Button reportButton;
    public Button blockButton;
    
    public GameObject buttonOverlay;

    private int userId;
    private OtherUser otherUser;
    private ChatMessage chatMessage;
    /// <summary>
    /// True when userId is not in the blocked list. The button then reads "Block", and the next
    /// press requests a block. False shows "Unblock" and requests an unblock.
    /// </summary>
    private bool block;

    private UserStore userStore
    {
        get { return UserStore.Instance; }
    }

    private MailStore mailStore
    {
        get { return MailStore.Instance; }
    }

    public override void Setup(params object[] args)
    {
        // Only one or two arguments are accepted. Any other count logs an error and returns,
        // leaving the fields from any earlier Setup in place.
        if (args.Length > 2 || args.Length == 0)
        {
            Logging.LogError("{0}: 1 or 2 parameter(s) expected [(OtherUserPacket) userPacket](optional), [(string) message] got {1}", Logging.GetLogPrefix(this), args.Length);
            return;
        }

        // A two-argument call with a null packet or a packet without a user falls back to the
        // local player and reads the message from the last argument.
        if (args.Length == 2 && args[0] != null && ((OtherUserPacket)args[0]).otherUser != null)
        {
            OtherUserPacket packet = (OtherUserPacket)args[0];
            otherUser = packet.otherUser;
            userId = otherUser.user.userId;
            chatMessage = (ChatMessage)args[1];
        }
        else
        {
            otherUser = null;
            userId = userStore.gameUser.userId;
            // With a single argument, args[0] is read as the chat message.
            chatMessage = (ChatMessage)args[args.Length - 1];
        }

        User user;

        // The check compares userId with the local user, so the fallback branch always lands here.
        // So does a packet whose user is the local player.
        if (IsMyProfile())
        {
            user = userStore.gameUser;
            // The "n0" format adds group separators with no decimals, for example 1234567 as
            // "1,234,567" under an English culture.
            userPowerText.text = string.Format("{0:n0}", ProfileService.GetPower());
            // Report and block are disabled for the local player. The click handlers repeat the
            // IsMyProfile check as well.
            reportButton.interactable = false;
            blockButton.interactable = false;
        }
        else
        {
            user = otherUser.user;
            userPowerText.text = string.Format("{0:n0}", otherUser.user.power.Value);
        }

        usernameText.text = user.username;

        // The user's avatarId is used only for the FACEBOOK avatar type. Any other type requests
        // id 0, with "Default_Avatar" passed as the fallback name.
        int avatarId = (user.avatarType == UserAvatarType.FACEBOOK ? user.avatarId : 0);
        AssetStore.Instance.GetItemAssetAsync(this, avatarId, delegate(Sprite sprite) {
            avatar.sprite = sprite; 	
        }, "Default_Avatar");

        ColorAssetContainer colorAsset = AssetContainerController.Instance.colorAsset;

        // A user with no group takes the other-clan color, because of the HasValue check.
        if (user.groupId.HasValue && user.groupId == GroupStore.Instance.groupId)
        {
            clanTagText.color = colorAsset.textClan;
        }
        else
        {
            clanTagText.color = colorAsset.textOther;;
        }

        // A tag such as "ABC" is shown as "[ABC]". A null or empty tag clears the text.
        if (!string.IsNullOrEmpty(user.groupTag))
        {
            clanTagText.text = "[" + user.groupTag + "]";
        }
        else
        {
            clanTagText.text = string.Empty;
        }

        GetUserBlockingState();
        UpdateMailButtonState();
    }

    public void OnReportButtonClicked()
    {
        if (!IsMyProfile())
        {
            // This opens a compose modal addressed "Support Desk" with the reported user and the
            // formatted message.
            KrakenScreenController.Instance.ShowModal<InboxComposeModalController>(new object[] { "Support Desk", otherUser.user, GetFormattedReportMessage() });
        }
    }

    private string GetFormattedReportMessage()
    {
        string message = string.Empty;

        // The message is empty when there is no chat message. Otherwise it holds the message text
        // and its converted timestamp labelled UTC.
        if (chatMessage != null)
        {
            message = "Reported Msg: " + chatMessage.message +
                "\n\nTimeStamp: " + KrakenUtility.TimestampToDateTime(chatMessage.timestamp) + " UTC";
        }

        return message;
    }

    public void OnBlockButtonClicked()
    {
        if (!IsMyProfile())
        {
            RemoteSuccessCallback<JObject> blockSuccessCallback = delegate (JObject data) {
                KrakenScreenController.Instance.ShowAlertModal("Player Blocked", "You will no longer see chat messages or private messages from this player.");
                UpdateUserBlockingState();
            };

            RemoteSuccessCallback<JObject> unblockSuccessCallback = delegate (JObject data) {
                UpdateUserBlockingState();
            };

            // The current `block` value is sent: true requests a block, false an unblock. The
            // local list changes only in the success callbacks, and a block success also shows an
            // alert.
            MessageManager.SetBlockedUser(userId, block, (block ? blockSuccessCallback : unblockSuccessCallback), KrakenUtility.GetDefaultFailureCallback());
        }
    }
    
    public void OnMailButtonClicked()
    {
        if (IsMyProfile())
        {
            KrakenScreenController.Instance.ShowDialog<InboxDialogController>();
        }
        else
        {
            KrakenScreenController.Instance.ShowModal<InboxComposeModalController>(new object[] { otherUser.user.username });
        }
    }
    
    public void OnDetailButtonClicked()
    {
        KrakenScreenController.Instance.HideDialogs();
        ProfileService.ProfileLink(userId);
    }

    private bool IsMyProfile()
    {
        return userId == userStore.gameUser.userId;
    }

    private void UpdateUserBlockingState()
    {
        // The `block` value from before the request decides whether the id is added or removed.
        // Recomputing afterwards flips it: unblocked → block true → id added → block false → label
        // "Unblock".
        if (block)
        {
            mailStore.blockedUserIdList.Add(userId);
        }
        else
        {
            mailStore.blockedUserIdList.Remove(userId);
        }

        GetUserBlockingState();
    }

    private void UpdateBlockText()
    {
        blockText.text = (block ? "Block" : "Unblock");
    }

    private void UpdateMailButtonState()
    {
        if (!IsMyProfile())
        {
            RemoteSuccessCallback<JObject> blockedSuccessCallback = delegate (JObject data) {
                // In Unity, `this` tests false once the dialog is destroyed, so a late response
                // does not touch a destroyed button. A "blocked" result disables mail and shows
                // the overlay.
                if (this && mailButton != null)
                {
                    mailButton.interactable = !(bool)data["blocked"];
                    buttonOverlay.gameObject.SetActive(!mailButton.interactable);
                }
            };

            MessageManager.IsBlockedUser(userId, userStore.gameUser.userId, blockedSuccessCallback, KrakenUtility.GetDefaultFailureCallback());
        }
    }

    /// <summary>
    /// `block` is derived only from the local list, so it reflects the last successful change seen
    /// by this client.
    /// </summary>
    private void GetUserBlockingState()
    {
        block = !mailStore.blockedUserIdList.Contains(userId);
        UpdateBlockText();
    }
}
