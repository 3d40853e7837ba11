/*
 * Fills one recycled chat row from a ChatMessage. Setup first returns the pooled hot-link marks
 * and chest view left from the row's previous use, then sets the delete button, the sender name,
 * the message, the timestamp and an optional clan chest view. Hot-link marks are placed one frame
 * later by a coroutine on the shared CoroutineRunner, because they read the laid-out character
 * positions of messageText. GetPreferredHeight works out the row height from the same message and
 * flags. OnUserClick and DeleteMessage use the chatMenu and chatMessage stored by Setup, so they
 * only work after Setup has run.
 */
using JALMELIO.Extension;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;
using TMPro;
using JALMELIO;

public class ChatMenuItemController : TableViewCell {
    /// <summary>
    /// Group tag that gets special treatment: such names keep their bracketed tag and use the gold
    /// gradient instead of the clan colouring.
    /// </summary>
    private const string ADMIN_GROUP_TAG = "JALMELIO";

    [Header("Components")]
    public LayoutElement  header;
    public TMP_Text       usernameText;
    public LayoutElement  content;
    public LayoutGroup    contentLayoutGroup;
    public TMP_Text       messageText;
    public GameObject     hotLinkMarkContainer;
    public LayoutElement  footer;
    public TMP_Text       timeSinceText;
    public LayoutElement  clanChestContainer;
    public GameObject     emptyClanChest;
    public Button         deleteButton;

    [Header("Settings")]
    public float messageMaxWidth = 389f;
    public float messageMaxHeight = 499f;
    public Color realmTimeColor;
    public Color defaultTimeColor;
    /// <summary>
    /// Style handed to every pooled chest view this row sets up.
    /// </summary>
    public ClanChestViewController.StyleEnum clanChestStyle = ClanChestViewController.StyleEnum.DEFAULT;

    /// <summary>
    /// Chest view borrowed from chatMenu.clanChestPool for the current message; StoreForReuse hands
    /// it back and nulls this field.
    /// </summary>
    private ClanChestViewController  clanChestView;
    /// <summary>
    /// Marks borrowed from chatMenu.hotLinkPool for the current message; StoreForReuse returns them
    /// all and empties the list.
    /// </summary>
    private List<HotLinkMarkController> hotLinks = new List<HotLinkMarkController>();
    private ChatMenuController       chatMenu;
    private ChatMessage              chatMessage;
    /// <summary>
    /// Layout snapshot taken in AddHotLinks; CreateHotLink reads character positions from it.
    /// </summary>
    private TMP_TextInfo             textInfo;

    //cells are recycled when used.
    public void Setup(ChatMenuController chatMenu, ChatMessage chatMessage, bool showHeader, bool showFooter, bool showDelete, bool animateChest) {
        // Pooled objects from the previous message are released before the new message overwrites
        // the references to them.
        StoreForReuse();
        this.chatMenu = chatMenu;
        this.chatMessage = chatMessage;
        SetupDeleteButton(showDelete);
        SetupMessage(chatMenu.mode, showHeader, showFooter);
        SetupChest(animateChest);
        // The coroutine runs on the shared runner rather than on this cell, so it does not depend
        // on the cell's own active state.
        SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(UpdateHotLinks());
    }

    protected void SetupMessage(ChatMenuMode chatMode, bool showHeader, bool showFooter){
        ColorAssetContainer color = AssetContainerController.Instance.colorAsset;

        if (header != null) {
            if (showHeader) {
                string groupName;
                string username;
                // If the split yields the admin tag and a user such as Bob, the row shows
                // "[JALMELIO] Bob" in gold. Any other non-empty tag is coloured by
                // FormatTagWithColor. An empty tag shows the bare name.
                KrakenUtility.SplitTagAndUsername(chatMessage.username, out groupName, out username);
                if (groupName == ADMIN_GROUP_TAG) {
                    usernameText.text = string.Format("[{0}] {1}", groupName, username);
                    usernameText.colorGradientPreset = color.goldGradient;
                } else
                if (!string.IsNullOrEmpty(groupName)) {
                    groupName = KrakenUtility.FormatTagWithColor(null, groupName, color.textClan, color.textOther);
                    usernameText.text = string.Format("{0} {1}", groupName, username);
                    usernameText.colorGradientPreset = color.blueGradient;
                } else {
                    usernameText.text = username;
                    usernameText.colorGradientPreset = color.blueGradient;
                }
            }

            // When showHeader is false the name text is not updated; the header is only hidden.
            header.gameObject.SetActive(showHeader);
        }

        footer.gameObject.SetActive(showFooter);

        messageText.text = chatMessage.chatItemMessage;
        timeSinceText.text = chatMessage.timestamp.TimestampToTimeSince();
        // Only GLOBAL mode uses realmTimeColor; every other mode uses defaultTimeColor.
        timeSinceText.color = (chatMode == ChatMenuMode.GLOBAL) ? realmTimeColor : defaultTimeColor;
    }

    private void SetupDeleteButton(bool showDelete) {
        if (deleteButton != null) {
            deleteButton.gameObject.SetActive(showDelete);
        }
    }

    private void SetupChest(bool animateChest) {
        if (clanChestContainer != null) {
            // Chest messages show the empty placeholder first, and it is swapped out only when an
            // active chest is found. Other messages hide the whole container.
            if (chatMessage.objectType == ChatMessage.Type.CLAN_CHEST) {
                clanChestContainer.gameObject.SetActive(true);
                emptyClanChest.SetActive(true);
                if (chatMessage is GroupChat) {
                    GroupChat pm = (GroupChat)chatMessage;
                    if (pm.userClanChestId != null) {
                        // A missing or inactive chest leaves the empty placeholder visible.
                        UserClanChest userClanChest = Singleton<ClanRewardStore>.Instance.chests.GetValueOrNull(pm.userClanChestId.Value);
                        if (userClanChest != null && userClanChest.active) {
                            ClanChest clanChest = userClanChest.ClanChest;
                            // A chest counts as unopened only if it has DropsFromWorldPve.
                            // Animation then also needs the caller's flag, so animateChest ends up
                            // true only when both are true.
                            bool unopened = clanChest != null && clanChest.DropsFromWorldPve;
                            animateChest = unopened && animateChest;
                            clanChestView = chatMenu.clanChestPool.GetObject().GetComponent<ClanChestViewController>();
                            clanChestView.Setup(chatMenu, userClanChest, unopened, animateChest, chatMenu.groupTableView.gameObject, clanChestStyle);
                            // Passing false keeps the pooled view from carrying over its old world
                            // position, so it takes the container's local layout.
                            clanChestView.transform.SetParent(clanChestContainer.transform, false);
                            emptyClanChest.SetActive(false);
                        }
                    }
                }
            } else {
                clanChestContainer.gameObject.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Height is the larger of content.minHeight and the measured text plus vertical padding, then
    /// the header and footer minimum heights are added when they are shown. For example, text 60
    /// high with padding 20 and a minHeight of 50 gives 80, and a shown 30-high header makes 110.
    /// </summary>
    public float GetPreferredHeight(ChatMessage chatMessage, bool showHeader, bool showFooter) {
        string text = chatMessage.chatItemMessage;
        Vector2 messagePrefferedSize = messageText.GetPreferredValues(text, messageMaxWidth, messageMaxHeight);
        float height = Mathf.Max(content.minHeight, messagePrefferedSize.y + contentLayoutGroup.padding.vertical);
        height += (header != null && showHeader)? header.minHeight : 0;
        height += (footer != null && showFooter)? footer.minHeight : 0;
        // Added for every chest message, whether the live view or the empty placeholder ends up
        // visible.
        if (clanChestContainer != null && chatMessage.objectType == ChatMessage.Type.CLAN_CHEST) { height += clanChestContainer.minHeight; }
        return height;
    }

    //reset when recycled
    public override void StoreForReuse() {
        // Every mark is deactivated and returned to its pool before the list is emptied.
        foreach (var hotLink in hotLinks) {
            ReturnHotLink(hotLink);
        }
        hotLinks.Clear();
        if (clanChestView != null) {
            // The chest view goes back through its PoolableObject component rather than being
            // destroyed outright.
            clanChestView.GetComponent<PoolableObject>().Destroy();
            clanChestView = null;
        }
    }

    //chat hotlinks
    #region HotLinks

    private void CreateHotLink(HotLinkMarkType type, object data, int startIdx) {
        // The mark is taken from the pool before the bounds check, so an out-of-range start index
        // hands it straight back.
        HotLinkMarkController hotLink = chatMenu.hotLinkPool.GetObject().GetComponent<HotLinkMarkController>();
        hotLink.Setup(chatMenu, chatMessage.userId, type, data);

        TMP_CharacterInfo[] charInfos = textInfo.characterInfo;
        // Guards against an empty layout and against a start index past the last laid-out
        // character.
        if (charInfos.Length < 1 || charInfos.Length <= startIdx) {
            ReturnHotLink(hotLink);
            return;
        }
            
        TMP_CharacterInfo linkCharInfo = charInfos[startIdx];
        TMP_CharacterInfo firstCharInfo = charInfos[0];

        // X is measured from the first character's left edge and shifted 2 units left; Y is the
        // link character's top edge. For example, a first character at x 10 and a link character
        // at x 110 give x 98.
        Vector2 pos = new Vector2(linkCharInfo.topLeft.x - firstCharInfo.topLeft.x - 2, linkCharInfo.topLeft.y);
        hotLink.Position(hotLinkMarkContainer.transform, new Vector2(0, 0.5f), pos);

        hotLink.gameObject.SetActive(true);
        hotLinks.Add(hotLink);
    }

    private void AddHotLinks() {
        // This must run after TextMeshPro has laid out the new text; UpdateHotLinks waits one
        // frame before calling it.
        textInfo = messageText.textInfo;

        if (chatMessage.IsScoutResult || chatMessage.IsCombat) {
            // Matches a View link wrapped in nobr and tags, with whitespace on both sides. Group 1
            // is the whole nobr span, and its index marks where the link starts. Only the first
            // match creates a mark.
            string pattern = @"\s+(<nobr>-*<[^>]+>View<[^>]+>-*</nobr>)\s+";
            MatchCollection matches = Regex.Matches(messageText.text, pattern, RegexOptions.Singleline);
            int startIdx = matches[0].Groups[1].Index;

            HotLinkMarkType type = chatMessage.IsScoutResult ? HotLinkMarkType.SCOUT_RESULT : HotLinkMarkType.COMBAT;
            CreateHotLink(type, chatMessage.objectData, startIdx);
        } else {
            // Each coordinate link yields one mark, with groups 2 and 3 holding the X and Y
            // digits. For example, " <nobr><b>X: 12 Y: 34</b></nobr> " starts at <nobr> and
            // carries data {12, 34}.
            string pattern = @"\s+(<nobr>-*<[^>]+>X:\s(\d+)\sY:\s(\d+)<[^>]+>-*</nobr>)\s+";
            MatchCollection matches = Regex.Matches(messageText.text, pattern, RegexOptions.Singleline);
            foreach (Match match in matches) {
                int startIdx = match.Groups[1].Index;
                int x = -1;
                int y = -1;
                // If parsing fails, for example on digits too large for an int, TryParse
                // overwrites the -1 with 0.
                int.TryParse(match.Groups[2].Value, out x);
                int.TryParse(match.Groups[3].Value, out y);

                CreateHotLink(HotLinkMarkType.COORDINATE, new int[] { x, y }, startIdx);
            }
        }
    }

    /// <summary>
    /// Started once per Setup; marks from an earlier Setup are already returned by StoreForReuse
    /// before this runs again.
    /// </summary>
    public IEnumerator UpdateHotLinks() {
        yield return null; //hack. fonts won't line up otherwsie
        AddHotLinks();
    }

    private void ReturnHotLink(HotLinkMarkController hotLink) {
        // The mark is deactivated before Destroy hands it back through its PoolableObject base.
        hotLink.gameObject.SetActive(false);
        hotLink.Destroy();
    }

    #endregion

    //player name buttons
    #region User Options

    //hooked up to button under the user text
    public void OnUserClick() {
        // A known sender whose message was not removed opens the player options. Otherwise a
        // member-change message links to the profile of the member named in its objectData.
        if (chatMessage.userId != null && !chatMessage.IsRemoved) {
            ChatService.ChatPlayerOptionsLink(chatMessage.userId.Value, chatMessage);
        } else if (chatMessage.IsGroupMemberChange) {
            GroupMemberChange gmc = chatMessage.objectData as GroupMemberChange;
            ProfileService.ProfileLink(gmc.userId);
        }
    }

    public void DeleteMessage() {
        // Only rows shown for a comment group can be deleted. On success the chat is polled again,
        // so the list changes on that refresh rather than by removing this row directly.
        if (chatMenu.commentGroupId != null) {
            GroupWallManager.DeleteGroupComment(
                chatMenu.commentGroupId.Value,
                chatMessage.id,
                data => { ChatService.PollChat(); },
                KrakenUtility.GetDefaultFailureCallback()
            );
        }
    }

    #endregion
}
