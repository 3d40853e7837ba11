using System.Collections.Generic;
using System.Linq;
using JALMELIO.Observation;

/// <summary>
/// Holds the world chat, the clan chat, the clan's diplomacy board comments and the clan topic, from
/// "global_messages", "group_chats", "group_comments" and "group_topic" responses and game-state
/// snapshots. Each chat keeps its messages by id plus an ordered id list for the chat views, the
/// last id seen (sent with chat polls) and a count of messages that arrived since the chat was
/// last read.
/// </summary>
public class ChatStore : KrakenBaseStore<ChatStore> {

    /// <summary>
    /// Messages kept per chat; older ones are dropped.
    /// </summary>
    private const int MAX_MESSAGES = 100;

    public readonly ObservableDictionary<int, GlobalMessage> globalMessages;
    public readonly ObservableList<int> globalMessageIdList;
    public readonly ObservableObject<int> unreadGlobalChatCount;
    private int _globalMessagesLastId;
    public int globalMessagesLastId { get { return _globalMessagesLastId; } }

    public readonly ObservableDictionary<int, GroupChat> groupChats;
    public readonly ObservableList<int> groupChatIdList;
    public readonly ObservableObject<int> unreadGroupChatCount;
    private int _groupChatLastId;
    public int groupChatLastId { get { return _groupChatLastId; } }

    public readonly ObservableDictionary<int, GroupComment> groupComments;
    public int groupCommentLastModifyTime { get; private set; }

    public readonly ObservableObject<GroupTopic> groupTopic;

    public ChatStore() {
        storeTrx.Add(globalMessages = new ObservableDictionary<int, GlobalMessage>());
        storeTrx.Add(globalMessageIdList = new ObservableList<int>());
        storeTrx.Add(unreadGlobalChatCount = new ObservableObject<int>());
        storeTrx.Add(groupChats = new ObservableDictionary<int, GroupChat>());
        storeTrx.Add(groupChatIdList = new ObservableList<int>());
        storeTrx.Add(unreadGroupChatCount = new ObservableObject<int>());
        storeTrx.Add(groupComments = new ObservableDictionary<int, GroupComment>());
        storeTrx.Add(groupTopic = new ObservableObject<GroupTopic>());

        RemoteClient remote = KrakenApplication.Instance.remoteClient;
        remote.AddResponseHook<List<GlobalMessage>>("global_messages", this, OnGlobalMessagesUpdate);
        remote.AddResponseHook<List<GroupChat>>("group_chats", this, OnGroupChatsUpdate);
        remote.AddResponseHook<List<GroupComment>>("group_comments", this, OnGroupCommentsUpdate);
        remote.AddResponseHook<GroupTopic>("group_topic", this, OnGroupTopicUpdate);
    }

    /// <summary>
    /// The chats the game starts with are history, not unread news.
    /// </summary>
    public void OnGameStateUpdate(GameState gameState) {
        AddGlobalMessages(gameState.globalMessages, false);
        AddGroupChats(gameState.groupChats, false);
        OnGroupCommentsUpdate(gameState.groupComments);
        OnGroupTopicUpdate(gameState.groupTopic);
    }

    // ------------ World chat ------------

    public void OnGlobalMessagesUpdate(List<GlobalMessage> messages) {
        AddGlobalMessages(messages, true);
    }

    private void AddGlobalMessages(List<GlobalMessage> messages, bool countUnread) {
        AddMessages(messages, globalMessages, globalMessageIdList, ref _globalMessagesLastId, countUnread ? unreadGlobalChatCount : null);
    }

    /// <summary>
    /// The player's own message is shown at once and does not count as unread.
    /// </summary>
    public void OnSendGlobalMessage(GlobalMessage message) {
        AddGlobalMessages(new List<GlobalMessage> { message }, false);
    }

    public void ClearUnreadGlobalChatCount() {
        unreadGlobalChatCount.val = 0;
    }

    // ------------ Clan chat ------------

    public void OnGroupChatsUpdate(List<GroupChat> chats) {
        AddGroupChats(chats, true);
    }

    private void AddGroupChats(List<GroupChat> chats, bool countUnread) {
        AddMessages(chats, groupChats, groupChatIdList, ref _groupChatLastId, countUnread ? unreadGroupChatCount : null);
    }

    public void OnSendGroupChat(GroupChat chat) {
        AddGroupChats(new List<GroupChat> { chat }, false);
    }

    public void ClearUnreadGroupChatCount() {
        unreadGroupChatCount.val = 0;
    }

    // ------------ Diplomacy board and topic ------------

    /// <summary>
    /// Comments replace the stored one with the same id; a removed comment stays, marked as such
    /// by the server.
    /// </summary>
    public void OnGroupCommentsUpdate(List<GroupComment> comments) {
        if (comments == null) {
            return;
        }
        var hasTrx = groupComments.BeginTransaction();
        foreach (var comment in comments) {
            OnPostGroupComment(comment);
        }
        if (hasTrx) {
            groupComments.CommitTransaction();
        }
    }

    public void OnPostGroupComment(GroupComment comment) {
        if (comment == null) {
            return;
        }
        groupComments[comment.id] = comment;
        if (comment.lastModifyTime > groupCommentLastModifyTime) {
            groupCommentLastModifyTime = comment.lastModifyTime;
        }
    }

    public void OnGroupTopicUpdate(GroupTopic topic) {
        if (topic != null) {
            groupTopic.val = topic;
        }
    }

    /// <summary>
    /// Forgets the clan's chat, board and topic (the player left or changed clan).
    /// </summary>
    public void ClearGroupChat() {
        groupChats.Clear();
        groupChatIdList.Clear();
        _groupChatLastId = 0;
        unreadGroupChatCount.val = 0;
        groupComments.Clear();
        groupCommentLastModifyTime = 0;
        groupTopic.val = null;
    }

    // ------------ Shared ------------

    private static bool IsOwn(ChatMessage message) {
        var user = UserStore.Instance != null ? UserStore.Instance.gameUser : null;
        return user != null && message.userId.HasValue && message.userId.Value == user.userId;
    }

    /// <summary>
    /// Adds messages not yet held, keeps the id list in ascending order and at most MAX_MESSAGES
    /// long, and moves lastId up to the newest id; new messages of others add to unread (when
    /// given).
    /// </summary>
    private static void AddMessages<T>(List<T> messages, ObservableDictionary<int, T> store, ObservableList<int> idList,
        ref int lastId, ObservableObject<int> unread) where T : ChatMessage {
        if (messages == null || messages.Count == 0) {
            return;
        }
        int added = 0;
        var hasStoreTrx = store.BeginTransaction();
        var hasListTrx = idList.BeginTransaction();
        foreach (var message in messages) {
            if (message == null) {
                continue;
            }
            if (!store.ContainsKey(message.id) && !IsOwn(message)) {
                added++;
            }
            store[message.id] = message;
            if (message.id > lastId) {
                lastId = message.id;
            }
        }
        var ids = store.Keys.OrderBy(id => id).ToList();
        while (ids.Count > MAX_MESSAGES) {
            store.Remove(ids[0]);
            ids.RemoveAt(0);
        }
        if (!ids.SequenceEqual(idList.Cast<int>())) {
            idList.Clear();
            idList.AddRange(ids);
        }
        if (hasListTrx) {
            idList.CommitTransaction();
        }
        if (hasStoreTrx) {
            store.CommitTransaction();
        }
        if (unread != null && added > 0) {
            unread.val = unread.val + added;
        }
    }
}
