/*
 * Lets the player edit their clan's chat topic. OnShow prefills the input from ChatStore and
 * focuses it, and OnTopicInputChanged keeps a remaining-characters label current.
 * OnSaveButtonClicked sends the trimmed topic through MessageManager and closes the modal on
 * success.
 */
using UnityEngine;
using TMPro;
using JALMELIO.Extension;

public class ChatTopicModalController : KrakenModalController
{
    public TMP_Text limitText;
    public NativeInputField topicInput;
    public int characterLimit;

    public override void OnShow()
    {
        base.OnShow();
        SetInteractable(true);

        var topic = Singleton<ChatStore>.Instance.groupTopic.val;
        if (topic != null && topic.topic != null)
        {
            this.topicInput.text = topic.topic;
        }
        else
        {
            this.topicInput.text = string.Empty;
        }

        topicInput.Select();
        topicInput.ActivateInputField();
    }

    public void OnTopicInputChanged()
    {
        // With a limit of 50, 49 characters shows "Character Left: 1" and 48 shows "Characters
        // Left: 2". At 53 the value is -3, which takes the second branch and is shown in the
        // warning colour with the plural wording.
        int valueRemaining = this.characterLimit - this.topicInput.text.Length;

        if (valueRemaining >= 0)
        {
            this.limitText.text = string.Format("Character{1} Left: {0}", valueRemaining, (valueRemaining == 1 ? string.Empty : "s"));
        }
        else
        {
            this.limitText.text = string.Format("Characters Left: <color=#{1}>{0}</color>", valueRemaining, SingletonBehaviour<AssetContainerController>.Instance.colorAsset.textWarning.ToHex());
        }
    }

    public override void OnHide()
    {
        SetInteractable(false);
        base.OnHide();
    }

    public void OnCloseButtonClicked()
    {
        OnBack();
    }

    public void OnSaveButtonClicked()
    {
        // Locking the input first stops edits while the request runs. The no-clan and failure
        // paths unlock it again when their alert is dismissed, while success closes the modal
        // instead.
        SetInteractable(false);

        // check if you have a clan first
        if (!Singleton<GroupStore>.Instance.groupId.HasValue)
        {
            KrakenScreenController.Instance.ShowAlertModal(
                "Whoops!",
                "You are not part of a clan.",
                SingletonBehaviour<AssetContainerController>.Instance.uiAsset.misc.errorIcon,
                () => { SetInteractable(true); },
                "OK"
            );
            return;
        }

        var text = this.topicInput.text.Trim();
        ActivityIndicatorController.StartActivityIndicator(this.gameObject, true);
        // The group id was checked just above, so Value is read only when the player belongs to a
        // clan.
        MessageManager.UpdateGroupTopic(
            Singleton<GroupStore>.Instance.groupId.Value, text,
            success: delegate (GroupTopic response)
            {
                ActivityIndicatorController.StopActivityIndicator(this.gameObject);
                OnBack();
            },
            failure: KrakenUtility.GetDefaultFailureCallback(this.gameObject, (data, errorMessage) =>
            {
                KrakenScreenController.Instance.ShowAlertModal("Whoops!", errorMessage,
                    SingletonBehaviour<AssetContainerController>.Instance.uiAsset.misc.errorIcon,
                    () => { SetInteractable(true); },
                    "OK"
                );
            })
        );
    }

    void SetInteractable(bool interactable)
    {
        this.topicInput.interactable = interactable;
    }
}
