/*
 * Shows which chat channel, global or group, is selected by switching each indicator between the
 * on and off sprites, and starts or stops a separate unread animation for each channel. Awake
 * clears both unread states so both animations start hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using JALMELIO;
using JALMELIO.Utility;

public class ChatModeIndicator : MonoBehaviour {

    public Image globalChatIndicator;
    public Image groupChatIndicator;
    public Animation unreadGlobalChatAnimation;
    public Animation unreadGroupChatAnimation;

    private void Awake() {
        SetUnread(ChatMenuMode.GLOBAL, false);
        SetUnread(ChatMenuMode.GROUP, false);
    }
     
    /// <summary>
    /// Any mode other than GLOBAL or GROUP turns both indicators off.
    /// </summary>
    public void SetMode(ChatMenuMode chatMode) {
        Logging.Log("[Chat mode]Set chat mode to {0}", chatMode);
        if (chatMode == ChatMenuMode.GLOBAL) {
            globalChatIndicator.sprite = AssetContainerController.Instance.uiAsset.misc.chatOn;
            groupChatIndicator.sprite = AssetContainerController.Instance.uiAsset.misc.chatOff;
        }
        else if (chatMode == ChatMenuMode.GROUP) {
            globalChatIndicator.sprite = AssetContainerController.Instance.uiAsset.misc.chatOff;
            groupChatIndicator.sprite = AssetContainerController.Instance.uiAsset.misc.chatOn;
        }
        else {
            globalChatIndicator.sprite = AssetContainerController.Instance.uiAsset.misc.chatOff;
            groupChatIndicator.sprite = AssetContainerController.Instance.uiAsset.misc.chatOff;
        }
    }

    /// <summary>
    /// Only GLOBAL and GROUP have animations; any other mode logs an error and changes nothing.
    /// Play is skipped while the animation is already playing, so it does not restart, and stopping
    /// also deactivates its object.
    /// </summary>
    public void SetUnread(ChatMenuMode chatMode, bool hasUnread) {
        Logging.Log("[Chat mode]Set unread state for {0} to {1}", chatMode, hasUnread);
        Animation anim;
        if (chatMode == ChatMenuMode.GLOBAL) {
            anim = unreadGlobalChatAnimation;
        }
        else if (chatMode == ChatMenuMode.GROUP) {
            anim = unreadGroupChatAnimation;
        }
        else {
            Logging.LogError("[Chat mode]Unsupported unread mode: {0}", chatMode);
            return;
        }
        if (hasUnread) {
            anim.gameObject.SetActive(true);
            if (!anim.isPlaying)
                anim.Play();
        }
        else {
            if (anim.isPlaying)
                anim.Stop();
            anim.gameObject.SetActive(false);
        }
    }
}
