/*
 * The controller watches the store's two conversation lists while enabled. On each list change,
 * resume, newly active category or finished conversation, it picks the first playable conversation
 * in priority order. current and stageIndex hold the playing conversation and line, and
 * ShowCurrent is the one place that shows or hides the children and fills texts and images from
 * them. A picked conversation stays current until its last line is tapped past. It is then
 * recorded in finished and completed through the conversation itself, and the next pick runs.
 */
using System.Collections.Generic;
using JALMELIO.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays scripted conversations over the screen, one stage (a character's line) at a time, in the
/// store's priority order. Tutorial conversations and automatic ones play whenever the overlay is
/// not paused; a manual conversation plays only while its trigger category is active (the store
/// open). Tapping goes to the next stage; after the last one the conversation is completed with
/// the server. Pauses are counted, so each pause needs its resume.
/// </summary>
public class ConversationOverlayController : AbstractViewController
{
    public TMP_Text characterNameText;
    public TMP_Text messageText;
    public Image leftCharacterImage;
    public Image rightCharacterImage;

    /// <summary>
    /// Categories the screen currently allows; only manual conversations consult them.
    /// </summary>
    private readonly HashSet<Conversation.TriggerCategory> activeTriggerCategories = new HashSet<Conversation.TriggerCategory>();
    /// <summary>
    /// Conversations ended here, kept so one is not picked again while the store may still list it
    /// as incomplete.
    /// </summary>
    private readonly HashSet<BaseConversation> finished = new HashSet<BaseConversation>();
    private int pauseCount;
    private UserConversation current;
    private int stageIndex;
    /// <summary>
    /// Set only when the observations were added, so OnDisable removes only what OnEnable
    /// registered.
    /// </summary>
    private bool observing;

    public bool IsPaused
    {
        get { return pauseCount > 0; }
    }

    #region Lifecycle

    protected override void OnEnable()
    {
        base.OnEnable();
        if (Singleton<ConversationStore>.Instance != null)
        {
            Singleton<ConversationStore>.Instance.userConversations.Observe(OnConversationsUpdate);
            Singleton<ConversationStore>.Instance.tutorialConversations.Observe(OnConversationsUpdate);
            observing = true;
        }
        // The view is refreshed first, then a pick is tried; a conversation already current is
        // shown again, not replaced.
        ShowCurrent();
        OnConversationsUpdate();
    }

    protected override void OnDisable()
    {
        if (observing && Singleton<ConversationStore>.Instance != null)
        {
            Singleton<ConversationStore>.Instance.userConversations.RemoveObservation(OnConversationsUpdate);
            Singleton<ConversationStore>.Instance.tutorialConversations.RemoveObservation(OnConversationsUpdate);
        }
        observing = false;
        base.OnDisable();
    }

    #endregion

    #region Control

    public void PauseConversation()
    {
        pauseCount++;
        ShowCurrent();
    }

    public void ResumeConversation()
    {
        // Extra resumes are ignored, so the count never drops below zero.
        if (pauseCount > 0)
        {
            pauseCount--;
        }
        ShowCurrent();
        // Picks were skipped while paused, so one is tried again now.
        OnConversationsUpdate();
    }

    public void AddActiveTriggerCategory(Conversation.TriggerCategory category)
    {
        activeTriggerCategories.Add(category);
        OnConversationsUpdate();
    }

    public void RemoveActiveTriggerCategory(Conversation.TriggerCategory category)
    {
        // Only later picks are affected; a manual conversation already playing keeps going.
        activeTriggerCategories.Remove(category);
    }

    /// <summary>
    /// Tapping the overlay: the next line, or the end of the conversation.
    /// </summary>
    public void OnNextClicked()
    {
        if (current == null || IsPaused)
        {
            return;
        }
        // Example: with three stages, index 2 is the last line; this tap makes it 3, which ends
        // the conversation.
        stageIndex++;
        List<ConversationStage> stages = current.conversation.stages;
        if (stages == null || stageIndex >= stages.Count)
        {
            CompleteCurrent();
        }
        else
        {
            ShowCurrent();
        }
    }

    #endregion

    #region Conversations

    private void OnConversationsUpdate()
    {
        // A playing conversation is never replaced by a higher priority one; picking waits until
        // it ends or the pause lifts.
        if (current != null || IsPaused || Singleton<ConversationStore>.Instance == null)
        {
            return;
        }
        ConversationStore store = Singleton<ConversationStore>.Instance;
        store.RecalculateConversationsByPriority();
        foreach (UserConversation candidate in store.conversationsByPriority)
        {
            if (CanPlay(candidate))
            {
                current = candidate;
                stageIndex = 0;
                ShowCurrent();
                return;
            }
        }
    }

    private bool CanPlay(UserConversation candidate)
    {
        if (candidate == null || candidate.complete || candidate.conversation == null || finished.Contains(candidate.conversation))
        {
            return false;
        }
        if (candidate.conversation.stages == null || candidate.conversation.stages.Count == 0)
        {
            return false;
        }
        Conversation conversation = candidate.ConcreteConversation;
        // A null concrete conversation is played like an automatic one.
        if (conversation == null || conversation.triggerMode == Conversation.TriggerMode.AUTOMATIC)
        {
            return true;
        }
        // A manual conversation needs a trigger category, and that category must be in the active
        // set.
        return conversation.triggerCategory.HasValue && activeTriggerCategories.Contains(conversation.triggerCategory.Value);
    }

    private void CompleteCurrent()
    {
        UserConversation done = current;
        // current is cleared before ShowCurrent and OnConversationsUpdate: the first then hides
        // the view, and the second would otherwise return at once.
        current = null;
        stageIndex = 0;
        // Recorded locally before completing, so the pick at the end cannot choose it again.
        finished.Add(done.conversation);
        done.complete = true;
        ShowCurrent();
        done.conversation.Complete(gameObject);
        OnConversationsUpdate();
    }

    private void ShowCurrent()
    {
        bool visible = current != null && !IsPaused;
        // The overlay's children are its view, shown only while a conversation plays.
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(visible);
        }
        if (!visible)
        {
            return;
        }

        // The index is clamped so that one past the end shows the last line; for example, index 4
        // with 3 stages shows stage 2.
        ConversationStage stage = current.conversation.stages[Mathf.Clamp(stageIndex, 0, current.conversation.stages.Count - 1)];
        if (characterNameText != null)
        {
            characterNameText.text = stage.characterName;
        }
        if (messageText != null)
        {
            messageText.text = stage.stageMessage;
        }
        // With onRight true the right image is shown and the left hidden; with false, the reverse.
        Image speaker = stage.onRight ? rightCharacterImage : leftCharacterImage;
        Image listener = stage.onRight ? leftCharacterImage : rightCharacterImage;
        if (listener != null)
        {
            listener.gameObject.SetActive(false);
        }
        if (speaker != null)
        {
            speaker.gameObject.SetActive(true);
            if (!string.IsNullOrEmpty(stage.characterAsset))
            {
                Image target = speaker;
                // The sprite arrives later; the request is made for this controller, and a null
                // sprite leaves the image as it was.
                AssetStore.Instance.GetConversationSpriteAsync(this, stage.characterAsset, delegate(Sprite sprite)
                {
                    if (sprite != null && target != null)
                    {
                        target.sprite = sprite;
                    }
                });
            }
        }
        if (!string.IsNullOrEmpty(stage.audioAsset) && AudioController.Instance != null)
        {
            AudioController.Instance.PlayDialogueGobbledyGook(stage.audioAsset, stage.stageMessage);
        }
    }

    #endregion
}
