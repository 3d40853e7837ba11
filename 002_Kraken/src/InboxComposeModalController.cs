/*
 * Composes and sends an inbox message, as a new mail, a reply to a Mail, or a user report. Setup
 * decodes its arguments into recipient, parent mail, reported user and body, and SetupMail then
 * fills the inputs. OnAnyInputChanged keeps the send sprite and the canHide flag in step with the
 * text. The close path asks before discarding a non-blank message. Sending disables the inputs,
 * shows a loading popup, and calls MessageManager.SendMail. Both result callbacks remove that
 * popup, and only a failure re-enables the inputs.
 */
using UnityEngine.UI;
using JALMELIO.UI;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using JALMELIO;


public class InboxComposeModalController : KrakenModalController {

	public const string FEEDBACK_RECIPIENT = "Game Support";

	const float MAX_MESSAGE_HEIGHT = 9999f;

	public NativeInputField recipientInput;
	public NativeInputField subjectInput;
	public NativeInputField messageInput;

	public Button sendButton;
	public Sprite sendSprite;
	public Sprite disabledSendSprite;

	string recipient;
	User reportUser;
	string bodyMsg;
	Mail parentMail;

	/// <summary>
	/// This flag is true only while the trimmed message is empty, or after OnBack or OnShow set it.
	/// WillHide returns it.
	/// </summary>
	bool canHide;

	/// <summary>
	/// One Mail argument starts a reply to its sender, and one string fixes the recipient. Three
	/// arguments give the recipient, the reported User and a prefilled body. Any other count leaves
	/// every field null, which gives a blank compose with an editable recipient. The type checks
	/// use exact types, so subclasses are not matched.
	/// </summary>
	public override void Setup(params object[] args) {
		parentMail = null;
		recipient = null;
		reportUser = null;
		bodyMsg = null;

		if (args.Length == 1) {
			if (args[0].GetType() == typeof(Mail)) {
				parentMail = (Mail)args[0];
				recipient = parentMail.data.senderUsername;
			}
			else if (args[0].GetType() == typeof(string)) {
				recipient = (string)args[0];
			}
		}
		else if (args.Length == 3) {
			recipient = (string)args[0];
			reportUser = (User)args[1];
			bodyMsg = (string)args[2];
		}

		SetupMail();
	}

	void SetupMail() {
		ColorAssetContainer cac = SingletonBehaviour<AssetContainerController>.Instance.colorAsset;

		string formattedUsername = string.Empty;
		if (recipient != null) {
			formattedUsername = KrakenUtility.FormatTagAndUsernameWithColor(recipient, cac.textClan, cac.textOther);
			recipientInput.interactable = false;
			recipientInput.text = recipient;
		}
		else {
			recipientInput.interactable = true;
			recipientInput.text = string.Empty;
		}

		if (parentMail != null) {
			subjectInput.text = "Re: " + parentMail.data.subject;
		}
		else if (recipient == FEEDBACK_RECIPIENT) {
			if (reportUser == null) {
				subjectInput.text = "Feedback";	//auto generate
			} else {
				subjectInput.text = "Report User: " + reportUser.username;	//auto generate
			}
		}
		else {
			subjectInput.text = string.Empty;
		}

		if (bodyMsg != null) {
			messageInput.text = bodyMsg;
		} else {
			messageInput.text = string.Empty;
		}

		// The current text is run through the input-change handler so that the send sprite and
		// canHide match the prefilled values.
		OnAnyInputChanged(null);

	}

	public override void OnShow () {
		base.OnShow ();
		canHide = true;
		SetInteractable(true);

		// A reply already has its recipient and subject, so focus goes straight to the message
		// body.
		if (parentMail != null) {
			messageInput.Select();
			messageInput.ActivateInputField();
		}
	}

	public override void OnHide () {
		SetInteractable(false);
		base.OnHide ();
	}

	public override bool WillHide() {
		return canHide;
	}

	/// <summary>
	/// canHide is forced to true so that an explicit back or discard closes the modal even when
	/// text was typed.
	/// </summary>
	public override void OnBack() {
		canHide = true;
		base.OnBack();
	}

	/// <summary>
	/// The argument is ignored, and both fields are re-read and trimmed. For example, a message of
	/// "   " trims to empty, which shows the disabled sprite and lets the modal close without
	/// asking.
	/// </summary>
	public void OnAnyInputChanged(string str) {
		string recipient = recipientInput.text.Trim();
		string message = messageInput.text.Trim();
		bool canSend = !string.IsNullOrEmpty(recipient) && !string.IsNullOrEmpty(message);
		((Image)sendButton.targetGraphic).sprite = canSend ? sendSprite : disabledSendSprite;
		canHide = string.IsNullOrEmpty(message);
	}

	public void OnCloseButtonClicked() {
		if (canHide) {
			OnBack();
		} else {
			SetInteractable(false);
			// The inputs stay locked while the discard popup is open. Cancelling it unlocks them
			// and keeps the draft.
			KrakenScreenController.Instance.ShowPopup<ConfirmPopupController>(null, "Discard Message?", "Cancel", "Discard", (System.Action<bool>)((bool confirmed) => {
				if (confirmed) {
					OnBack();
				} else {
					SetInteractable(true);
				}
			}));
		}
	}

	public void OnSendButtonClicked() {
		SetInteractable(false);

		//do not trim modify in the box messageInput.text
		string recipient = recipientInput.text.Trim();
		string subject = subjectInput.text.Trim();
		string message = messageInput.text.Trim();
		// -1 is sent as the mail id when this is not a reply.
		int mailId = parentMail != null ? parentMail.id : -1;
	
		if (string.IsNullOrEmpty(recipient) || string.IsNullOrEmpty(message)) {
			KrakenScreenController.Instance.ShowPopup<ConfirmPopupController>(
				"Cannot Send!",
				"Recipient and message must not be blank",
				null,
				"OK",
				(System.Action<bool>)((bool confirmed) => { SetInteractable(true); })
			);
			return;
		}

		// The blank-subject check runs before the report suffix is added, so a report always
		// carries the reported user's id in its subject.
		if (subject.Length == 0) {
			subject = "(No Subject)";
		}

		KrakenScreenController.Instance.ShowPopup<LoadingPopupController>("Sending Message…");

		if (reportUser != null) {
			subject += " (" + reportUser.userId + ")";
		}

		MessageManager.SendMail(recipient, subject , message, mailId, (JObject data) => {
			KrakenScreenController.Instance.HidePopup<LoadingPopupController>();
			KrakenScreenController.Instance.toastOverlay.EnqueueToast(ToastType.MailSent);
			OnBack();

			// After a reply is sent, the mail dialog it came from is closed as well.
			if (parentMail != null) {
				KrakenScreenController.Instance.HideDialog<InboxMailDialogController>();
			}
		}, KrakenUtility.GetDefaultFailureCallback(null, (JObject data, string errorMessage) => {
			KrakenScreenController.Instance.HidePopup<LoadingPopupController>();
			KrakenUtility.LogFailure(data, errorMessage);
			KrakenScreenController.Instance.ShowPopup<ConfirmPopupController>(
				"Error",
				errorMessage,
				null,
				"OK",
				(System.Action<bool>)((bool confirmed) => { SetInteractable(true); })
			);
		}, null, true), false);
	}

	/// <summary>
	/// With a reported user the inputs stay read-only whatever is requested. The recipient field is
	/// editable only when no recipient was preset.
	/// </summary>
	void SetInteractable(bool interactable) {
		if (reportUser != null) {
			interactable = false;
		}

		recipientInput.interactable = interactable && recipient == null;
		subjectInput.interactable = interactable;
		messageInput.interactable = interactable;
	}
}
