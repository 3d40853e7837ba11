/*
 * Driven by the menu lifecycle: Setup picks the board, OnShow subscribes to the chat store and
 * fills the list, and OnHide or OnDestroy unsubscribes. Every store change, tab switch or
 * successful send rebuilds the one shared message list. The visible table view then reads that
 * list through the ITableViewDataSource methods. The two table views share this controller as data
 * source, and the current mode decides which of them is shown and reloaded.
 */
using System.Collections.Generic;
using Tacticsoft;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Chat menu with three boards: world chat (GLOBAL), clan chat (GROUP) and a clan's diplomacy
/// board (DIPLOMACY, the group wall of the clan given at open). It lists the board's messages from
/// the chat store, oldest first, sends what is typed to the board, shows the clan's topic over the
/// clan chat (its button opens the topic modal), and opens clan chests shown in clan chat. Args: an optional ChatMenuMode (else the last mode used), then the wall's group id
/// for DIPLOMACY.
/// </summary>
public class ChatMenuController : KrakenMenuController, ITableViewDataSource, IClanChestViewDelegate
{
    /// <summary>
    /// globalTableView shows only GLOBAL; groupTableView is reused for both GROUP and DIPLOMACY.
    /// </summary>
    [Header("Boards")]
    public TableView globalTableView;
    public TableView groupTableView;
    public Toggle globalTab;
    public Toggle groupTab;
    public Toggle diplomacyTab;
    public GameObject noClanView;

    [Header("Messages")]
    public ChatMenuItemController itemPrefab;
    public float rowHeight = 120f;
    public ObjectPool clanChestPool;
    public ObjectPool hotLinkPool;

    [Header("Input")]
    public TMP_InputField messageInput;

    [Header("Clan topic")]
    public TMP_Text topicText;
    public Button topicButton;

    public ChatMenuMode mode { get; private set; }

    /// <summary>
    /// The clan whose wall is shown in DIPLOMACY mode; null in the other modes.
    /// </summary>
    public int? commentGroupId { get; private set; }

    /// <summary>
    /// Rebuilt from scratch by ReloadMessages on every change and read by the table view callbacks,
    /// so it always reflects the current mode only.
    /// </summary>
    private readonly List<ChatMessage> messages = new List<ChatMessage>();
    /// <summary>
    /// Guards against registering the reload callback twice, since OnShow can run again without a
    /// matching stop.
    /// </summary>
    private bool observing;

    #region Menu

    /// <summary>
    /// Only chooses the board; messages are loaded later in OnShow. The mode falls back to the
    /// remembered one, or GLOBAL when there is no preference store. The group id is read only when
    /// the second argument is a boxed int. DIPLOMACY opened without it leaves commentGroupId null,
    /// and sending on that board then does nothing.
    /// </summary>
    public override void Setup(params object[] args)
    {
        base.Setup(args);
        ChatMenuMode newMode = PreferenceStore.Instance != null ? PreferenceStore.Instance.chatMenuMode : ChatMenuMode.GLOBAL;
        int? groupId = null;
        if (args.Length > 0 && args[0] is ChatMenuMode)
        {
            newMode = (ChatMenuMode)args[0];
        }
        if (args.Length > 1 && args[1] is int)
        {
            groupId = (int)args[1];
        }
        SetMode(newMode, groupId);
    }

    public override void OnShow()
    {
        base.OnShow();
        // Subscribing before the first reload means a store change arriving in between still
        // triggers a rebuild.
        StartObserving();
        ReloadMessages();
    }

    public override void OnHide()
    {
        StopObserving();
        base.OnHide();
    }

    protected override void OnDestroy()
    {
        StopObserving();
        base.OnDestroy();
    }

    #endregion

    #region Modes

    /// <summary>
    /// Board toggles call this with the board they show.
    /// </summary>
    public void OnGlobalTabClicked(bool isOn)
    {
        if (isOn)
        {
            SetMode(ChatMenuMode.GLOBAL, null);
            ReloadMessages();
        }
    }

    public void OnGroupTabClicked(bool isOn)
    {
        if (isOn)
        {
            SetMode(ChatMenuMode.GROUP, null);
            ReloadMessages();
        }
    }

    /// <summary>
    /// The player's own clan's diplomacy board.
    /// </summary>
    public void OnDiplomacyTabClicked(bool isOn)
    {
        // This tab does not switch modes itself; it hands the player's own clan id to the service.
        // It is ignored when already on the diplomacy board or when the player has no clan, so
        // groupId.Value is only read when the player is in a group.
        if (isOn && mode != ChatMenuMode.DIPLOMACY && Singleton<GroupStore>.Instance.isInGroup)
        {
            ChatService.DiplomacyBoardLink(Singleton<GroupStore>.Instance.groupId.Value);
        }
    }

    public void OnTopicButtonClicked()
    {
        ChatService.ChatTopicLink();
    }

    /// <summary>
    /// Keeps mode, tab toggles and table visibility consistent; callers reload messages afterwards.
    /// The group id is dropped for any other mode, so commentGroupId is non-null only on a
    /// diplomacy board.
    /// </summary>
    private void SetMode(ChatMenuMode newMode, int? groupId)
    {
        mode = newMode;
        commentGroupId = newMode == ChatMenuMode.DIPLOMACY ? groupId : null;
        // The diplomacy board is opened for one clan only and is not remembered as the last board.
        if (newMode != ChatMenuMode.DIPLOMACY && PreferenceStore.Instance != null)
        {
            PreferenceStore.Instance.chatMenuMode = newMode;
        }

        if (globalTab != null)
        {
            globalTab.isOn = newMode == ChatMenuMode.GLOBAL;
        }
        if (groupTab != null)
        {
            groupTab.isOn = newMode == ChatMenuMode.GROUP;
        }
        if (diplomacyTab != null)
        {
            diplomacyTab.isOn = newMode == ChatMenuMode.DIPLOMACY;
        }
        if (globalTableView != null)
        {
            globalTableView.gameObject.SetActive(newMode == ChatMenuMode.GLOBAL);
            // Both views point at this controller; the mode, not the view, decides what rows they
            // get.
            globalTableView.dataSource = this;
        }
        if (groupTableView != null)
        {
            groupTableView.gameObject.SetActive(newMode != ChatMenuMode.GLOBAL);
            groupTableView.dataSource = this;
        }
    }

    private TableView ActiveTableView
    {
        get { return mode == ChatMenuMode.GLOBAL ? globalTableView : groupTableView; }
    }

    #endregion

    #region Messages

    private void StartObserving()
    {
        if (observing)
        {
            return;
        }
        // All four collections trigger a reload regardless of the board shown, since the topic and
        // the no-clan view depend on the clan state as well.
        ChatStore store = Singleton<ChatStore>.Instance;
        store.globalMessages.Observe(ReloadMessages);
        store.groupChats.Observe(ReloadMessages);
        store.groupComments.Observe(ReloadMessages);
        store.groupTopic.Observe(ReloadMessages);
        observing = true;
    }

    private void StopObserving()
    {
        if (!observing)
        {
            return;
        }
        ChatStore store = Singleton<ChatStore>.Instance;
        // The flag is reset even when the store is already gone, so a later show subscribes again.
        if (store != null)
        {
            store.globalMessages.RemoveObservation(ReloadMessages);
            store.groupChats.RemoveObservation(ReloadMessages);
            store.groupComments.RemoveObservation(ReloadMessages);
            store.groupTopic.RemoveObservation(ReloadMessages);
        }
        observing = false;
    }

    /// <summary>
    /// Reads the board's messages from the store and marks them read.
    /// </summary>
    private void ReloadMessages()
    {
        // Because store changes call this while the menu is shown, unread counts are cleared as
        // new messages arrive on the visible board.
        ChatStore store = Singleton<ChatStore>.Instance;
        messages.Clear();
        bool inClan = Singleton<GroupStore>.Instance != null && Singleton<GroupStore>.Instance.isInGroup;

        switch (mode)
        {
            case ChatMenuMode.GLOBAL:
                // The store keeps this id list in ascending id order, so messages come out oldest
                // first; ids no longer in the dictionary are skipped.
                foreach (int id in store.globalMessageIdList)
                {
                    GlobalMessage message;
                    if (store.globalMessages.TryGetValue(id, out message))
                    {
                        messages.Add(message);
                    }
                }
                store.ClearUnreadGlobalChatCount();
                break;
            case ChatMenuMode.GROUP:
                // Without a clan the list stays empty, the unread count is left untouched, and the
                // no-clan view appears instead.
                if (inClan)
                {
                    foreach (int id in store.groupChatIdList)
                    {
                        GroupChat chat;
                        if (store.groupChats.TryGetValue(id, out chat))
                        {
                            messages.Add(chat);
                        }
                    }
                    store.ClearUnreadGroupChatCount();
                }
                break;
            case ChatMenuMode.DIPLOMACY:
                foreach (GroupComment comment in store.groupComments.Values)
                {
                    messages.Add(comment);
                }
                // Comments come from a dictionary with no set order, so they are sorted by
                // timestamp with id as a tie-break. For example, two comments both stamped 500
                // with ids 9 and 4 list as 4, then 9. This board clears no unread count.
                messages.Sort((a, b) => a.timestamp != b.timestamp ? a.timestamp.CompareTo(b.timestamp) : a.id.CompareTo(b.id));
                break;
        }

        if (noClanView != null)
        {
            noClanView.SetActive(mode == ChatMenuMode.GROUP && !inClan);
        }
        if (topicText != null)
        {
            GroupTopic topic = store.groupTopic.val;
            topicText.gameObject.SetActive(mode == ChatMenuMode.GROUP && inClan);
            // The fallback text also covers the case of a topic that is present but empty.
            topicText.text = topic != null && !string.IsNullOrEmpty(topic.topic) ? topic.topic : "No clan topic yet";
        }
        if (topicButton != null)
        {
            // Unlike the topic text, the button shows on the clan board even without a clan.
            topicButton.gameObject.SetActive(mode == ChatMenuMode.GROUP);
        }
        TableView tableView = ActiveTableView;
        // Only the view on screen is reloaded; the hidden one rebuilds when its tab is chosen,
        // because SetMode is always followed by a reload.
        if (tableView != null && tableView.gameObject.activeInHierarchy)
        {
            tableView.ReloadData();
        }
    }

    /// <summary>
    /// Sends the typed text to the board shown.
    /// </summary>
    public void OnSendButtonClicked()
    {
        string text = messageInput != null ? messageInput.text : null;
        // Whitespace-only input is rejected, but the text is sent untrimmed.
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(text.Trim()))
        {
            return;
        }

        // Captured once so every callback and early exit stops the same indicator that was started
        // here.
        GameObject requester = gameObject;
        ActivityIndicatorController.StartActivityIndicator(requester);
        switch (mode)
        {
            case ChatMenuMode.GLOBAL:
                ChatService.SendGlobalMessage(text, delegate(GlobalMessage message) { OnMessageSent(requester); }, KrakenUtility.GetDefaultFailureCallback(requester));
                break;
            case ChatMenuMode.GROUP:
                if (Singleton<GroupStore>.Instance.isInGroup)
                {
                    ChatService.SendGroupChat(text, delegate(GroupChat chat) { OnMessageSent(requester); }, KrakenUtility.GetDefaultFailureCallback(requester));
                }
                else
                {
                    // Every branch that sends no request stops the indicator itself. Otherwise it
                    // would stay on screen, since only the success or failure callbacks stop it.
                    ActivityIndicatorController.StopActivityIndicator(requester);
                    KrakenScreenController.Instance.ShowAlertModal("Join A Clan!", "Join a clan to chat with its members!");
                }
                break;
            case ChatMenuMode.DIPLOMACY:
                // The resource check runs before the wall id check, so a board with no id still
                // shows the resource alert when resources are short.
                if (!Singleton<ResourceStore>.Instance.HasEnoughResourcesForPostingGroupComment())
                {
                    ActivityIndicatorController.StopActivityIndicator(requester);
                    KrakenScreenController.Instance.ShowAlertModal("Not Enough Resources", "Posting on a diplomacy board costs resources.");
                }
                else if (commentGroupId.HasValue)
                {
                    ChatService.PostGroupComment(commentGroupId.Value, text, delegate(GroupComment comment) { OnMessageSent(requester); }, KrakenUtility.GetDefaultFailureCallback(requester));
                }
                else
                {
                    ActivityIndicatorController.StopActivityIndicator(requester);
                }
                break;
        }
    }

    /// <summary>
    /// Runs only on success, so text that failed to send stays in the input for another try.
    /// </summary>
    private void OnMessageSent(GameObject requester)
    {
        ActivityIndicatorController.StopActivityIndicator(requester);
        if (messageInput != null)
        {
            messageInput.text = string.Empty;
        }
        ReloadMessages();
    }

    #endregion

    #region ITableViewDataSource

    public int GetNumberOfRowsForTableView(TableView tableView)
    {
        return messages.Count;
    }

    public float GetHeightForRowInTableView(TableView tableView, int row)
    {
        return rowHeight;
    }

    public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        // Cells are recycled by the prefab's reuse identifier, and a new one is made only when
        // none is free.
        ChatMenuItemController cell = tableView.GetReusableCell(itemPrefab.reuseIdentifier) as ChatMenuItemController;
        if (cell == null)
        {
            cell = Instantiate(itemPrefab);
            cell.name = itemPrefab.name;
        }
        ChatMessage message = messages[row];
        // A run of messages from one sender shows the sender's header once.
        bool showHeader = row == 0 || messages[row - 1].userId != message.userId;
        bool showFooter = row == messages.Count - 1 || messages[row + 1].userId != message.userId;
        // A player deletes their own comments; a removed one has nothing left to delete.
        bool showDelete = mode == ChatMenuMode.DIPLOMACY && UserStore.Instance != null && message.userId == UserStore.Instance.gameUser.userId && !message.IsRemoved;
        // The last argument marks the final row.
        cell.Setup(this, message, showHeader, showFooter, showDelete, row == messages.Count - 1);
        return cell;
    }

    #endregion

    #region IClanChestViewDelegate

    /// <summary>
    /// Called by clan chest views inside chat rows; this menu's object is passed along with the
    /// chest.
    /// </summary>
    public void CollectChest(UserClanChest userClanChest)
    {
        ClanRewardService.CollectClanChest(gameObject, userClanChest);
    }

    #endregion
}
