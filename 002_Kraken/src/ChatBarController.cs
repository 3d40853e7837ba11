using System;
using System.Collections.Generic;
using UnityEngine;

public class ChatBarController : MonoBehaviour
{
    /// <summary>
    /// Per-mode display state; the global and group bars each animate independently.
    /// </summary>
    private class AnimationInfo
    {
        public ChatMenuMode mode;

        public GameObject displayView;

        /// <summary>
        /// Id of the newest message already placed in the view; null means nothing is shown yet, so
        /// the next update treats every message as new.
        /// </summary>
        public int? displayedLastId;

        /// <summary>
        /// Y offset of the lowest queued item, which is negative while new items wait below the
        /// view. With itemHeight 30 after a reload it is -30, and the first new item goes to -60.
        /// </summary>
        public float newMessageOffset;

        public DateTime? animationStartTime;

        public IList<int> idList
        {
            get
            {
                if (mode == ChatMenuMode.GLOBAL)
                {
                    return Singleton<ChatStore>.Instance.globalMessageIdList;
                }
                return Singleton<ChatStore>.Instance.groupChatIdList;
            }
        }

        public bool animating => animationStartTime.HasValue;

        public AnimationInfo(ChatMenuMode mode, GameObject displayView)
        {
            this.mode = mode;
            this.displayView = displayView;
            StopAnimation();
        }

        public ChatMessage GetMessage(int index)
        {
            if (mode == ChatMenuMode.GLOBAL)
            {
                return Singleton<ChatStore>.Instance.globalMessages[idList[index]];
            }
            return Singleton<ChatStore>.Instance.groupChats[idList[index]];
        }

        public void StartAnimation()
        {
            animationStartTime = DateTime.UtcNow;
        }

        public void StopAnimation()
        {
            animationStartTime = default(DateTime?);
        }
    }

    public GameObject container;

    public ChatModeIndicator chatModeIndicator;

    public ScrollViewController carousel;

    public GameObject globalDisplayView;

    public GameObject groupDisplayView;

    public ObjectPool itemPool;

    public float itemHeight;

    public int maxItems;

    private ChatMenuMode _chatMode;

    private AnimationInfo globalInfo;

    private AnimationInfo groupInfo;

    public ChatMenuMode chatMode
    {
        get
        {
            return _chatMode;
        }
        set
        {
            _chatMode = value;
            chatModeIndicator.SetMode(value);
            // Page 0 is global and page 1 is group.
            carousel.SetCurrentPage((value != ChatMenuMode.GLOBAL) ? 1 : 0, false);
        }
    }

    private ChatStore chatStore => Singleton<ChatStore>.Instance;

    private void Awake()
    {
        carousel.SetVisuals();
        chatMode = PreferenceStore.Instance.chatMenuMode;
        globalInfo = new AnimationInfo(ChatMenuMode.GLOBAL, globalDisplayView);
        groupInfo = new AnimationInfo(ChatMenuMode.GROUP, groupDisplayView);
        RectTransform rectTransform = (RectTransform)carousel.contentView.transform;
        // The content is two viewport widths wide, so both pages sit side by side.
        rectTransform.sizeDelta = new Vector2(((RectTransform)carousel.transform).rect.width * 2f, rectTransform.sizeDelta.y);
        RegisterObservers();
    }

    private void Start()
    {
        ReloadChat(globalInfo);
        ReloadChat(groupInfo);
    }

    private void Update()
    {
        Animate(globalInfo);
        Animate(groupInfo);
    }

    private void RegisterObservers()
    {
        chatStore.globalMessageIdList.Observe(CheckUpdateGlobalChat);
        chatStore.groupChatIdList.Observe(CheckUpdateGroupChat);
        chatStore.unreadGlobalChatCount.Observe(CheckGlobalChatUnreadCount);
        chatStore.unreadGroupChatCount.Observe(CheckGroupChatUnreadCount);
    }

    private void CheckUpdateGlobalChat()
    {
        UpdateChat(globalInfo);
    }

    private void CheckUpdateGroupChat()
    {
        // An empty group list clears the view and resets displayedLastId, so later messages start
        // from scratch instead of searching for a stale id.
        if (chatStore.groupChatIdList.Count == 0)
        {
            groupInfo.displayedLastId = null;
            Transform transform = groupInfo.displayView.transform;
            foreach (Transform item in transform)
            {
                item.GetComponent<ChatBarItemController>().Destroy();
            }
        }
        else
        {
            UpdateChat(groupInfo);
        }
    }

    private void CheckGlobalChatUnreadCount()
    {
        UpdateChatIndicator(globalInfo);
    }

    private void CheckGroupChatUnreadCount()
    {
        UpdateChatIndicator(groupInfo);
    }

    private void ReloadChat(AnimationInfo info)
    {
        info.StopAnimation();
        Transform transform = info.displayView.transform;
        foreach (Transform item in transform)
        {
            itemPool.ReturnObject(item.GetComponent<ChatBarItemController>());
        }
        float num = 0f;
        // The newest message sits at y = 0 and older ones stack upward by itemHeight, with at most
        // maxItems items.
        for (int num2 = info.idList.Count - 1; num2 >= Mathf.Max(0, info.idList.Count - maxItems); num2--)
        {
            ChatMessage message = info.GetMessage(num2);
            ChatBarItemController component = itemPool.GetObject().GetComponent<ChatBarItemController>();
            component.transform.SetParent(info.displayView.transform);
            component.transform.localPosition = new Vector2(0f, num);
            component.Setup(info.mode, message);
            num += itemHeight;
        }
        if (info.idList.Count > 0)
        {
            if (info.mode == ChatMenuMode.GLOBAL)
            {
                info.displayedLastId = chatStore.globalMessagesLastId;
            }
            else
            {
                info.displayedLastId = chatStore.groupChatLastId;
            }
        }
        info.newMessageOffset = 0f - itemHeight;
        MarkAsRead(info);
    }

    private void UpdateChat(AnimationInfo info)
    {
        // The mode not on screen is rebuilt without animation, since nobody sees it.
        if (chatMode != info.mode)
        {
            ReloadChat(info);
            return;
        }
        int i = 0;
        bool flag = false;
        // Resume after the last displayed id. If that id is gone from the list, i stays 0 and flag
        // stays false, so every message is appended but no new animation starts.
        if (info.displayedLastId.HasValue)
        {
            for (int j = 0; j < info.idList.Count; j++)
            {
                if (info.idList[j] == info.displayedLastId.Value)
                {
                    i = j + 1;
                    flag = true;
                    break;
                }
            }
        }
        else if (info.idList.Count > 0)
        {
            flag = true;
        }
        for (; i < info.idList.Count; i++)
        {
            ChatMessage message = info.GetMessage(i);
            ChatBarItemController component = itemPool.GetObject().GetComponent<ChatBarItemController>();
            component.transform.SetParent(info.displayView.transform);
            component.Setup(info.mode, message);
            // Each new item is stacked one row below the previous queued one.
            component.transform.localPosition = new Vector2(0f, info.newMessageOffset - itemHeight);
            info.newMessageOffset -= itemHeight;
            info.displayedLastId = message.id;
        }
        if (flag && !info.animating)
        {
            info.StartAnimation();
        }
        MarkAsRead(info);
    }

    private void MarkAsRead(AnimationInfo info)
    {
        // Only the mode currently on screen is marked read.
        if (chatMode == info.mode)
        {
            if (info.mode == ChatMenuMode.GLOBAL)
            {
                chatStore.ClearUnreadGlobalChatCount();
            }
            else if (info.mode == ChatMenuMode.GROUP)
            {
                chatStore.ClearUnreadGroupChatCount();
            }
        }
    }

    private void Animate(AnimationInfo info)
    {
        if (!info.animating)
        {
            return;
        }
        TimeSpan value2 = DateTime.UtcNow - info.animationStartTime.Value;
        float num = (float)value2.TotalMilliseconds;
        // The slide lasts 500 ms, and b is clamped to 1.
        float b = Mathf.Min(num / 500f, 1f);
        // Each frame moves items by fraction b of the distance still remaining, then shrinks the
        // remaining offset by the same amount, which gives an ease-out. At b = 1 the remainder is
        // consumed and the offset becomes 0.
        float b2 = Mathf.Lerp(0f, 0f - info.newMessageOffset, b);
        Transform transform = info.displayView.transform;
        foreach (Transform item in transform)
        {
            Transform obj = item;
            Vector3 localPosition = item.localPosition;
            obj.localPosition = new Vector2(0f, localPosition.y + b2);
        }
        info.newMessageOffset += b2;
        if (!(b == 1f))
        {
            return;
        }
        // After the slide, items pushed above the view height are destroyed.
        Vector2 sizeDelta = ((RectTransform)info.displayView.transform).sizeDelta;
        float num2 = sizeDelta.y;
        Transform transform2 = info.displayView.transform;
        foreach (Transform item2 in transform2)
        {
            Vector3 localPosition2 = item2.localPosition;
            if (localPosition2.y > num2)
            {
                item2.GetComponent<ChatBarItemController>().Destroy();
            }
        }
        info.StopAnimation();
    }

    private void UpdateChatIndicator(AnimationInfo info)
    {
        if (info.mode == ChatMenuMode.GLOBAL)
        {
            chatModeIndicator.SetUnread(info.mode, chatStore.unreadGlobalChatCount.val > 0);
        }
        else
        {
            // The group dot shows only while something is displayed, so an emptied list cannot
            // leave a stale unread marker.
            chatModeIndicator.SetUnread(info.mode, info.displayedLastId.HasValue && chatStore.unreadGroupChatCount.val > 0);
        }
    }

    public void DisplayChatMenu()
    {
        ChatService.ChatLink();
    }

    public void EnableTutorialMode(bool enabled)
    {
        container.SetActive(!enabled);
    }

    public void OnPageUpdated(int pageIndex, float deviation)
    {
        ChatMenuMode chatMenuMode = ((pageIndex != 0) ? ChatMenuMode.GROUP : ChatMenuMode.GLOBAL);
        // Writes the field directly because the setter would push the page back into the carousel
        // that raised this callback.
        _chatMode = chatMenuMode;
        chatModeIndicator.SetMode(chatMenuMode);
        PreferenceStore.Instance.chatMenuMode = chatMenuMode;
    }
}
