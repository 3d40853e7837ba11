using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Quest HUD: a quest giver and a speech bubble telling the player about the quests its drivers
/// follow. Drivers (made by the driver factories on the same object, or by the HUD itself) queue
/// messages here; every questInfoProcessingInterval seconds the queue is processed and the next
/// message shown, with its driver's quest as the HUD's active one. Messages wait while a dialog or
/// menu covers the HUD.
/// </summary>
public abstract class BaseQuestHudController : MonoBehaviour
{
    [Header("Quest HUD")]
    public SpeechBubbleController speechBubbleController;
    public Image characterImage;
    /// <summary>
    /// The HUD's content, hidden by Hide and shown by Show.
    /// </summary>
    public GameObject content;
    public LayoutElement layoutElement;
    public float questInfoProcessingInterval = 1f;

    protected readonly List<QuestInfoData> questInfoQueue = new List<QuestInfoData>();
    protected readonly List<BaseQuestDriver> runningDrivers = new List<BaseQuestDriver>();
    protected BaseQuestDriver activeDriver;
    protected string currentCharacterName;
    protected bool started;
    protected float originalMinHeight;

    private bool shown = true;
    private string loadedCharacterName;

    #region Unity

    protected virtual void Start()
    {
        started = true;
        if (layoutElement != null)
        {
            originalMinHeight = layoutElement.minHeight;
        }
        foreach (BaseQuestDriverFactory factory in GetComponents<BaseQuestDriverFactory>())
        {
            factory.StartFactory(this);
        }
        // OnEnable ran before Start, when the HUD was not started yet: what it starts runs now.
        OnEnable();
    }

    protected virtual void OnEnable()
    {
        if (started)
        {
            ResetTimedUpdate(questInfoProcessingInterval);
        }
    }

    protected virtual void OnDisable()
    {
        CancelInvoke("ProcessQuestInfoQueue");
    }

    protected virtual void OnDestroy()
    {
        foreach (BaseQuestDriverFactory factory in GetComponents<BaseQuestDriverFactory>())
        {
            factory.StopFactory();
        }
        foreach (BaseQuestDriver driver in new List<BaseQuestDriver>(runningDrivers))
        {
            driver.Clean();
        }
        runningDrivers.Clear();
        if (AssetStore.Instance != null)
        {
            AssetStore.Instance.ClearQueriedAssets(this);
        }
    }

    #endregion

    #region Drivers

    public void AddDriver(BaseQuestDriver driver)
    {
        if (driver == null || runningDrivers.Contains(driver))
        {
            return;
        }
        driver.SetController(this);
        runningDrivers.Add(driver);
    }

    /// <summary>
    /// Drops a driver with its queued messages; a driver on display is dismissed first.
    /// </summary>
    public void RemoveDriver(BaseQuestDriver driver)
    {
        if (driver == null)
        {
            return;
        }
        RemoveQuestInfoFromQueue(driver, QuestInfoData.Type.ALL);
        if (activeDriver == driver)
        {
            DismissDriverInfo();
        }
        runningDrivers.Remove(driver);
        driver.Clean();
    }

    protected virtual void DisplayQuestDriverInfo(BaseQuestDriver driver)
    {
        activeDriver = driver;
        if (driver == null)
        {
            return;
        }
        driver.Display();
        string characterName = driver.GetCharacterName();
        if (!string.IsNullOrEmpty(characterName))
        {
            currentCharacterName = characterName;
        }
        LoadCharacter();
        Show();
    }

    protected virtual void DismissDriverInfo()
    {
        if (activeDriver != null)
        {
            activeDriver.Dismiss();
        }
        activeDriver = null;
    }

    private void LoadCharacter()
    {
        if (characterImage == null || string.IsNullOrEmpty(currentCharacterName) || currentCharacterName == loadedCharacterName)
        {
            return;
        }
        loadedCharacterName = currentCharacterName;
        AssetStore.Instance.GetConversationSpriteAsync(this, currentCharacterName, delegate(Sprite sprite)
        {
            if (sprite != null && characterImage != null)
            {
                characterImage.sprite = sprite;
            }
        });
    }

    #endregion

    #region Message queue

    /// <summary>
    /// Queues a message; the same message (driver, kind and id) is queued once.
    /// </summary>
    public void EnqueueQuestInfo(QuestInfoData questInfo)
    {
        if (questInfo == null)
        {
            return;
        }
        bool queued = questInfoQueue.Exists(q => q.driver == questInfo.driver && q.infoType == questInfo.infoType && q.infoId == questInfo.infoId);
        QuestInfoData displayed = speechBubbleController != null ? speechBubbleController.DisplayedQuestInfoData : null;
        bool onScreen = displayed != null && displayed.driver == questInfo.driver && displayed.infoType == questInfo.infoType && displayed.infoId == questInfo.infoId;
        if (!queued && !onScreen)
        {
            questInfoQueue.Add(questInfo);
        }
    }

    /// <summary>
    /// Drops the driver's messages of a kind (any kind for ALL), only those of one id when given;
    /// such a message on screen is taken away too.
    /// </summary>
    public void RemoveQuestInfoFromQueue(BaseQuestDriver driver, QuestInfoData.Type infoType, int? infoId = null)
    {
        questInfoQueue.RemoveAll(q => Matches(q, driver, infoType, infoId));
        QuestInfoData displayed = speechBubbleController != null ? speechBubbleController.DisplayedQuestInfoData : null;
        if (displayed != null && Matches(displayed, driver, infoType, infoId))
        {
            DismissQuestInfo();
        }
    }

    private static bool Matches(QuestInfoData info, BaseQuestDriver driver, QuestInfoData.Type infoType, int? infoId)
    {
        return info.driver == driver
            && (infoType == QuestInfoData.Type.ALL || info.infoType == infoType)
            && (!infoId.HasValue || info.infoId == infoId.Value);
    }

    /// <summary>
    /// Processes the queue now instead of at the next interval.
    /// </summary>
    public void RefreshQuestInfo()
    {
        if (gameObject.activeInHierarchy)
        {
            ProcessQuestInfoQueue();
        }
    }

    protected bool HasQueuedQuestInfo()
    {
        return questInfoQueue.Count > 0;
    }

    protected QuestInfoData DequeueQuestInfo()
    {
        if (questInfoQueue.Count == 0)
        {
            return null;
        }
        QuestInfoData first = questInfoQueue[0];
        questInfoQueue.RemoveAt(0);
        return first;
    }

    /// <summary>
    /// Puts an interrupted message back at the front, to be shown again first.
    /// </summary>
    protected void RequeueQuestInfo(QuestInfoData questInfo)
    {
        if (questInfo != null && !questInfoQueue.Contains(questInfo))
        {
            questInfoQueue.Insert(0, questInfo);
        }
    }

    /// <summary>
    /// One pass over the queue: the next message is shown when the bubble is free, else the
    /// first running driver is displayed. Then the next pass is scheduled.
    /// </summary>
    protected virtual void ProcessQuestInfoQueue()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (!CanDisplaySpeechBubble())
        {
            if (speechBubbleController != null && speechBubbleController.DisplayedQuestInfoData != null)
            {
                RequeueQuestInfo(speechBubbleController.DisplayedQuestInfoData);
                DismissSpeechBubble(false);
            }
        }
        else if (HasQueuedQuestInfo() && speechBubbleController != null && speechBubbleController.DisplayedQuestInfoData == null)
        {
            QuestInfoData questInfo = DequeueQuestInfo();
            if (activeDriver != questInfo.driver)
            {
                DismissDriverInfo();
                DisplayQuestDriverInfo(questInfo.driver);
            }
            speechBubbleController.SetContent(questInfo);
        }
        else if (!HasQueuedQuestInfo() && activeDriver == null && runningDrivers.Count > 0)
        {
            DisplayQuestDriverInfo(runningDrivers[0]);
        }
        ResetTimedUpdate(questInfoProcessingInterval);
    }

    /// <summary>
    /// Schedules the next pass over the queue in the given seconds.
    /// </summary>
    protected void ResetTimedUpdate(float interval)
    {
        CancelInvoke("ProcessQuestInfoQueue");
        Invoke("ProcessQuestInfoQueue", Mathf.Max(0f, interval));
    }

    #endregion

    #region Speech bubble

    /// <summary>
    /// The bubble may speak while the HUD is shown and no dialog, modal or menu covers it.
    /// </summary>
    protected bool CanDisplaySpeechBubble()
    {
        if (!shown || !gameObject.activeInHierarchy)
        {
            return false;
        }
        KrakenScreenController screen = KrakenScreenController.Instance;
        return screen == null || (screen.DialogCount == 0 && screen.TopModal == null && screen.TopMenu == null);
    }

    /// <summary>
    /// Takes the message off the bubble; a message waiting to be collected stays unless forced
    /// off (keepCollectable false).
    /// </summary>
    protected void DismissSpeechBubble(bool keepCollectable = true)
    {
        if (speechBubbleController == null)
        {
            return;
        }
        QuestInfoData displayed = speechBubbleController.DisplayedQuestInfoData;
        if (displayed != null && keepCollectable && displayed.shouldShowCollectButton)
        {
            return;
        }
        speechBubbleController.SetContent(null);
    }

    /// <summary>
    /// Takes whatever message is on the bubble away.
    /// </summary>
    protected void DismissQuestInfo()
    {
        if (speechBubbleController != null)
        {
            speechBubbleController.SetContent(null);
        }
    }

    /// <summary>
    /// The bubble's collect button: the driver of the message collects its rewards.
    /// </summary>
    public void OnCollectClicked()
    {
        QuestInfoData displayed = speechBubbleController != null ? speechBubbleController.DisplayedQuestInfoData : null;
        if (displayed != null && displayed.driver != null)
        {
            displayed.driver.OnCollect(gameObject, speechBubbleController.rewardBurstingDriver);
        }
    }

    #endregion

    #region Display

    /// <summary>
    /// Shows the HUD; true when it was hidden.
    /// </summary>
    public virtual bool Show()
    {
        if (shown)
        {
            return false;
        }
        shown = true;
        if (content != null)
        {
            content.SetActive(true);
        }
        if (layoutElement != null)
        {
            layoutElement.minHeight = originalMinHeight;
        }
        return true;
    }

    /// <summary>
    /// Hides the HUD; true when it was shown.
    /// </summary>
    public virtual bool Hide()
    {
        if (!shown)
        {
            return false;
        }
        shown = false;
        if (content != null)
        {
            content.SetActive(false);
        }
        if (layoutElement != null)
        {
            layoutElement.minHeight = 0f;
        }
        return true;
    }

    /// <summary>
    /// Empties the queue and the bubble, and dismisses the active driver.
    /// </summary>
    public virtual void Clean()
    {
        questInfoQueue.Clear();
        DismissQuestInfo();
        DismissDriverInfo();
    }

    /// <summary>
    /// Tapping the HUD; subclasses act on the quest shown.
    /// </summary>
    public virtual void OnDisplayClicked()
    {
    }

    #endregion
}
