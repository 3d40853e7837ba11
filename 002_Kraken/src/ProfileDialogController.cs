/*
 * Drives a profile dialog that shows either the signed-in player's own profile or another
 * player's, chosen by the arguments passed to Setup. Setup resets observers through OnHide,
 * resolves the target user, and sets which containers and buttons are visible. OnShow then
 * subscribes to the store updates for that kind of profile, fills the header, ally panel and stats
 * list, and for the own profile issues two remote requests whose callbacks fill in more data
 * later. OnHide undoes exactly the subscriptions OnShow made, so both rely on userId and
 * IsOwnProfile holding the same values between the two calls.
 */
using JALMELIO.Utility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfileDialogController : KrakenDialogController
{
    public ScrollRect scrollRect;

    [Header("Profile")]
    public Image avatar;

    public Button avatarButton;

    public TMP_Text clanTag;

    public TMP_Text clanName;

    public Image clanIcon;

    public TMP_Text username;

    public TMP_Text power;

    [Header("Profile Buttons")]
    public GameObject clanButtonContainer;

    public GameObject leaderboardButtonContainer;

    public GameObject forumButtonContainer;

    public GameObject inboxButtonContainer;

    public Button inboxButton;

    public GameObject inboxButtonOverlay;

    public TMP_Text inboxButtonName;

    public BadgeController clanButtonBadge;

    public BadgeController inboxButtonBadge;

    [Header("Clan Role")]
    public GameObject clanInfoContainer;

    public Button rankButton;

    public Image rankIcon;

    public TMP_Text rankName;

    [Header("Ally Info")]
    public GameObject allyInfoContainer;

    public Button hiredAlliesButton;

    public TMP_Text numOfHiredAllies;

    public TMP_Text allyValue;

    public StatLayoutController allyBiome1Bonus;

    public StatLayoutController allyBiome2Bonus;

    public StatLayoutController allyBiome3Bonus;

    public GameObject monsterGoldMaxed;

    public TMP_Text monsterGoldBonus;

    public TMP_Text allyOwnerClanTag;

    public TMP_Text allyOwnerUserName;

    public TMP_Text blockButtonText;

    public Button allyOwnerButton;

    public GameObject allyButtonContainer;

    public Button hireButton;

    public Button dropButton;

    [Header("Stats")]
    public StatsDisplay statsDisplay;
    [Header("Actions")]
    public GameObject actionContainer;

    public Button kickMemberButton;

    public Button blockButton;

    /// <summary>
    /// Id of the profile being shown: the other player's id, or the signed-in player's id when no
    /// packet was passed.
    /// </summary>
    private int userId;

    /// <summary>
    /// Owner id saved by SetupAllyInfo when the ally is owned, so OnAllyOwnerButtonClicked can open
    /// that owner's profile.
    /// </summary>
    private int allyOwnerUserId;

    /// <summary>
    /// Null when the dialog shows the own profile; most other-profile paths read this without a
    /// null check.
    /// </summary>
    private OtherUser otherUser;

    /// <summary>
    /// True means the user is not currently in the blocked list, so the next press of the block
    /// button sends a block request; false means it sends an unblock.
    /// </summary>
    private bool block;

    /// <summary>
    /// Stays null until the troop-kill leaderboard request issued in OnShow answers; until then
    /// SetupTrackingStats reports 0 kills.
    /// </summary>
    private LeaderboardPacket leaderboardPacket;
    private UserStore userStore
    {
        get { return UserStore.Instance; }
    }

    private MailStore mailStore
    {
        get { return MailStore.Instance; }
    }

    /// <summary>
    /// Compares ids rather than checking otherUser, so a packet carrying the player's own id still
    /// counts as the own profile.
    /// </summary>
    private bool IsOwnProfile
    {
        get { return userId == userStore.gameUser.userId; }
    }

    /// <summary>
    /// For the own profile the user and group data come from the global stores; for another player
    /// they come from the received packet.
    /// </summary>
    private User ProfileUser
    {
        get { return IsOwnProfile ? UserStore.Instance.gameUser : otherUser.user; }
    }

    private GroupInfo ProfileGroupInfo
    {
        get { return IsOwnProfile ? GroupStore.Instance.groupInfo.val : otherUser.groupInfo; }
    }

    /// <summary>
    /// Falls back to 0 when another player's packet has no user or no power value.
    /// </summary>
    private ulong ProfilePower
    {
        get
        {
            if (IsOwnProfile)
            {
                return ProfileService.GetPower();
            }
            else if (otherUser.user != null && otherUser.user.power.HasValue)
            {
                return otherUser.user.power.Value;
            }
            else
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// False when either player has no group; a null GroupStore group id never equals a real group
    /// id.
    /// </summary>
    private bool IsOtherUserInSameGroup
    {
        get
        {
            return !IsOwnProfile && otherUser.groupInfo != null && GroupStore.Instance.groupId == otherUser.groupInfo.groupId;
        }
    }

    /// <summary>
    /// Requires the viewer to be an admin of the shared group and the target not to be its owner,
    /// so an owner can never be kicked from here.
    /// </summary>
    private bool CanKickMember
    {
        get
        {
            return IsOtherUserInSameGroup &&
                   GroupStore.Instance.isAdminInGroup && 
                   otherUser.groupInfo.role != Role.OWNER;
        }
    }

    /// <summary>
    /// Accepts either no arguments (own profile) or a single OtherUserPacket; a call with more than
    /// two arguments is logged and the dialog is left as it was.
    /// </summary>
    public override void Setup(params object[] args)
    {
        // Runs before otherUser and userId are replaced, so it removes the observers that were
        // registered for the previously shown profile.
        OnHide();

        if (args.Length > 2)
        {
            Logging.LogError("{0}: 0 or 1 parameter(s) expected [(OtherUserPacket) userPacket], got {1}", Logging.GetLogPrefix(this), args.Length);
            return;
        }

        otherUser = GetOtherUser(args);
        userId = GetUserId(otherUser);

        // Only the own avatar can be changed, so the button is clickable only there.
        avatarButton.interactable = IsOwnProfile;

        // The clan button appears for another player only when that player belongs to a group;
        // leaderboard and forum buttons are own-profile only, and forum also needs the config
        // flag.
        clanButtonContainer.SetActive(IsOwnProfile || otherUser.groupInfo != null);
        leaderboardButtonContainer.SetActive(IsOwnProfile);
        forumButtonContainer.SetActive(IsOwnProfile && ConfigStore.Instance.forumEnabled);
        inboxButtonContainer.SetActive(true);

        clanButtonBadge.Locked = !IsOwnProfile;
        inboxButtonBadge.Locked = !IsOwnProfile;

        allyInfoContainer.SetActive(!IsOwnProfile);
        allyButtonContainer.SetActive(!IsOwnProfile);
        actionContainer.SetActive(!IsOwnProfile);
        statsDisplay.gameObject.SetActive(true);
        // Kick and hire/drop buttons depend on otherUser, so they are only refreshed for another
        // player's profile.
        if (!IsOwnProfile)
        {
            inboxButtonName.text = "Message";
            UpdateKickMemberButton();
            UpdateHireDropButtons();
        }
        else
        {
            inboxButtonName.text = "Mail";
        }

        // Sets block and the block button text from the local blocked list before the inbox state
        // query goes to the server.
        GetUserBlockingState();
        UpdateInboxButtonState();
        UpdateClanInfo();
    }

    /// <summary>
    /// Own profile: subscribes to troop, attribute, ally and user stores, draws everything once,
    /// then fetches ally status and the troop-kill leaderboard remotely. Other profile: watches
    /// that member's group entry and the ally unfolding step, then draws from packet data only.
    /// </summary>
    public override void OnShow()
    {
        // Clears entries left by the previous profile so stats from two users are never merged in
        // one list.
        statsDisplay.Clean();
        if (IsOwnProfile)
        {
            TroopStore.Instance.cityTroops.Observe(OnTroopUpdate);
            TroopStore.Instance.marchTroops.Observe(OnTroopUpdate);
            AttributeStore.Instance.attributes.Observe(OnAttributeUpdate);
            AllyStore.Instance.allyStatsInfo.Observe(OnAlliesUpdate);
            UserStore.Instance.observableGameUser.Observe(OnUserUpdate);

            // The handlers are called directly once after subscribing, because Observe is not
            // relied on to deliver the current value.
            SetupProfile();

            OnTroopUpdate();
            OnAlliesUpdate();

            SetupStats();

            // Normalized position (0, 1) scrolls the view back to its top.
            scrollRect.normalizedPosition = new Vector2(0, 1);

            ActivityIndicatorController.StartActivityIndicator(gameObject);
            AllyManager.GetStatus(delegate (AllyStatusPacket response)
            {
                // Unity's bool check on the component is false once it is destroyed, so a late
                // response does not touch UI that no longer exists.
                if( this)
                {
                    ActivityIndicatorController.StopActivityIndicator(gameObject);

                    // The ally panel is shown even when the response is null; in that case only
                    // the hired-ally count is filled.
                    allyInfoContainer.SetActive(true);
                    if (response != null)
                    {
                        SetupAllyInfo(response.ally);
                    }
                }
            }, KrakenUtility.GetDefaultFailureCallback(gameObject));

            ActivityIndicatorController.StartActivityIndicator(gameObject);
            // Each request starts its own activity indicator and its callback stops it; the
            // failure callback is tied to the same game object.
            LeaderboardManager.GetUserTroopkillLeaderboard(delegate (LeaderboardPacket leaderboardPacket)
            {
                if (this)
                {
                    ActivityIndicatorController.StopActivityIndicator(gameObject);
                    this.leaderboardPacket = leaderboardPacket;
                    // Runs again with the now-known score; the first OnShow pass for the own
                    // profile has no troop-kill entry because it never called this method.
                    SetupTrackingStats();
                }
            }, KrakenUtility.GetDefaultFailureCallback(gameObject));
        }
        else
        {
            // Keyed observers: role changes or removal of this member in the shared group trigger
            // OnGroupMemberUpdate.
            GroupStore.Instance.members.ObserveKey(userId, OnGroupMemberUpdate);
            UnfoldingStore.Instance.userUnfoldings.ObserveKey(UnfoldingStep.ALLY, OnAllyUnfoldingUpdate);
            // Applies the current unfolding state at once; the 0, 0 arguments are ignored by the
            // handler.
            OnAllyUnfoldingUpdate(0, 0);

            SetupProfile();

            SetupAllyInfo(otherUser.ally);
            SetupTrackingStats();
        }

        base.OnShow();
    }

    /// <summary>
    /// Removes the same set of observers OnShow added for the current IsOwnProfile branch, then
    /// releases assets requested by this dialog.
    /// </summary>
    public override void OnHide()
    {
        if (IsOwnProfile)
        {
            TroopStore.Instance.cityTroops.RemoveObservation(OnTroopUpdate);
            TroopStore.Instance.marchTroops.RemoveObservation(OnTroopUpdate);
            AttributeStore.Instance.attributes.RemoveObservation(OnAttributeUpdate);
            AllyStore.Instance.allyStatsInfo.RemoveObservation(OnAlliesUpdate);
            UserStore.Instance.observableGameUser.RemoveObservation(OnUserUpdate);
        }
        else
        {
            GroupStore.Instance.members.RemoveObservationOnKey(userId, OnGroupMemberUpdate);
            UnfoldingStore.Instance.userUnfoldings.RemoveObservationOnKey(UnfoldingStep.ALLY, OnAllyUnfoldingUpdate);
        }

        AssetStore.Instance.ClearQueriedAssets(this);

        base.OnHide();
    }

    /// <summary>
    /// A shown instance can be reused only for the same user id; with no arguments that id is the
    /// signed-in player's.
    /// </summary>
    public override bool CanReuse(params object[] args)
    {
        OtherUser otherUser = GetOtherUser(args);
        int userId = GetUserId(otherUser);

        if (userId == this.userId)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private void SetupPower()
    {
        // Formats with the n0 pattern, so 1234567 becomes "1,234,567" under an English culture.
        power.text = string.Format("{0:n0}", ProfilePower);
    }

    private void SetupAvatar(GameUser user)
    {
        // Only avatarType 1 uses the user's avatarId; any other type requests item 0, and the last
        // argument names the fallback asset.
        int sprite_id = user.avatarType == 1 ? user.avatarId : 0;
        assetStore.GetItemAssetAsync(this, sprite_id, delegate (Sprite sprite)
        {
            avatar.sprite = sprite;
        }, "Default_Avatar");
    }

    /// <summary>
    /// A null group avatar id loads the default group sprite instead of a specific one.
    /// </summary>
    private void SetupGroupAvatar(int? groupAvatarId)
    {
        if (groupAvatarId.HasValue)
        {
            AssetStore.Instance.GetGroupSpriteAsync(this, groupAvatarId.Value, delegate (Sprite sprite)
            {
                clanIcon.sprite = sprite;
            });
        }
        else
        {
            AssetStore.Instance.GetDefaultGroupSprite(this, delegate (Sprite sprite)
            {
                clanIcon.sprite = sprite;
            });
        }
    }

    /// <summary>
    /// Fills name, avatar, clan label and power; it is called again when another player leaves the
    /// shared group so the clan label is hidden.
    /// </summary>
    private void SetupProfile()
    {
        username.text = ProfileUser.username;

        SetupAvatar(ProfileUser);

        string clanTagText = null;
        string clanNameText = null;
        if (ProfileGroupInfo != null)
        {
            clanTagText = ProfileGroupInfo.groupTag;
            clanNameText = ProfileGroupInfo.groupName;

            // The clan icon is requested only when the group info reports an active group id;
            // otherwise the icon keeps its previous sprite.
            if (ProfileGroupInfo.ActiveGroupId.HasValue)
            {
                SetupGroupAvatar(ProfileGroupInfo.groupAvatarId);
            }
        }

        // The clan label is shown only when both tag and name are non-empty; a group with a tag
        // but an empty name hides both texts.
        if (String.IsNullOrEmpty(clanTagText) || String.IsNullOrEmpty(clanNameText))
        {
            clanTag.gameObject.SetActive(false);
            clanName.gameObject.SetActive(false);
        }
        else
        {
            var colorAssetContainer = AssetContainerController.Instance.colorAsset;

            // A tag of "ABC" is shown as "[ABC]".
            clanTag.text = "[" + clanTagText + "]";
            clanName.text = clanNameText;
            // Clan colour marks the viewer's own group; any other group gets the other colour.
            if (IsOwnProfile || IsOtherUserInSameGroup)
            {
                clanTag.color = colorAssetContainer.textClan;
                clanName.color = colorAssetContainer.textClan;
            }
            else
            {
                clanTag.color = colorAssetContainer.textOther;
                clanName.color = colorAssetContainer.textOther;
            }

            clanTag.gameObject.SetActive(true);
            clanName.gameObject.SetActive(true);
        }

        SetupPower();
    }

    /// <summary>
    /// The hired-ally count is always written, even when the ally record is null; the rest of the
    /// panel is filled only when an ally record exists.
    /// </summary>
    private void SetupAllyInfo(Ally ally)
    {
        var colorAssetContainer = AssetContainerController.Instance.colorAsset;
        // Count defaults to 0 when another player's packet has no ally stats.
        int count = 0;
        if (IsOwnProfile)
        {
            count = AllyStore.Instance.Stats.count;
        }
        else if (otherUser != null && otherUser.allyStatsInfo != null)
        {
            count = otherUser.allyStatsInfo.count;
        }

        numOfHiredAllies.text = KrakenUtility.FormatDecimal(count);
        // This button is hidden in every case, and its click handler is empty.
        hiredAlliesButton.gameObject.SetActive(false);

        // Returning here leaves the value, bonuses and owner fields with whatever an earlier call
        // wrote.
        if (ally == null)
        {
            return;
        }

        allyValue.text = KrakenUtility.FormatDecimal(ally.cost);

        // The three displayed slots map to the biome 3, 4 and 5 multipliers: castle, temple and
        // chapel in that order.
        allyBiome1Bonus.SetBiome(RaidTarget.CASTLE);
        allyBiome2Bonus.SetBiome(RaidTarget.TEMPLE);
        allyBiome3Bonus.SetBiome(RaidTarget.CHAPEL);
        allyBiome1Bonus.SetBonus(ally.biome3AttackMultiplier);
        allyBiome2Bonus.SetBonus(ally.biome4AttackMultiplier);
        allyBiome3Bonus.SetBonus(ally.biome5AttackMultiplier);

        // Owned allies show a button to the owner's profile plus the owner's tag coloured by clan
        // relation; unowned ones show a placeholder text and no button.
        if (ally.Owned)
        {
            allyOwnerButton.gameObject.SetActive(true);
            allyOwnerUserName.text = ally.owner.username;
            allyOwnerClanTag.text = KrakenUtility.FormatTagWithColor(ally.owner.groupId, ally.owner.groupTag, colorAssetContainer.textClan, colorAssetContainer.textOther);
            allyOwnerUserId = ally.owner.userId;
        }
        else
        {
            allyOwnerButton.gameObject.SetActive(false);
            allyOwnerUserName.text = "Not currently owned.";
            allyOwnerClanTag.text = string.Empty;
        }
    }

    /// <summary>
    /// Adds one troop-kill row whose category depends on which profile is shown; it does nothing
    /// when another profile has no user data.
    /// </summary>
    private void SetupTrackingStats()
    {
        string category = string.Empty;
        ulong totalTroopKills = 0;
        
        if (IsOwnProfile)
        {
            category = "Miscellaneous Stats";

            // Without a leaderboard response or with no entry for this user, the own kill count
            // stays 0.
            if (leaderboardPacket != null && leaderboardPacket.userTroopkillLeaderboardUserInfo != null)
            {
                totalTroopKills = leaderboardPacket.userTroopkillLeaderboardUserInfo.score;
            }
        }
        else if (otherUser != null && otherUser.user != null)
        {
            category = "Stats";
            // A missing troopKills value on the packet is shown as 0.
            totalTroopKills = otherUser.user.troopKills ?? 0;
        }
        else
        {
            return;
        }

        statsDisplay.AddData("user_troop_kills", RawStatDatumBuilder.Start()
                                                                  .SetDisplayName("Troop Kills")
                                                                  .SetValues(string.Format("{0}", totalTroopKills))
                                                                  .SetCategory(category)
                                                                  .SetCategorySortOrder(9999)
                                                                  .SetReuseId("attribute")
                                                                  .SetSortOrder(0)
                                                                  .Build());
        statsDisplay.OnDataSetChanged();
    }

    /// <summary>
    /// Adds only attributes that have a non-empty render category, so attributes without display
    /// metadata are left out of the list.
    /// </summary>
    private void SetupStats()
    {
        var attributeStrings = AssetStore.Instance.GetAttributeStrings(this);
        var totalAttributes = AttributeStore.Instance.GetTotalAttributes();
        // The filter is rebuilt from scratch on every call, so attributes removed from the totals
        // drop out too.
        attributeFilter.Clear();
        foreach (var kvp in totalAttributes)
        {
            if (!String.IsNullOrEmpty(attributeStrings.GetAttributeRenderOptions(kvp.Key).category))
            {
                attributeFilter.Add(kvp.Key);
            }
        }

        // Totals are fetched a second time here rather than reusing totalAttributes from above.
        StatsDisplayUtility.DisplayAttributes(statsDisplay, AttributeStore.Instance.GetTotalAttributes(), null, attributeFilter);
        statsDisplay.OnDataSetChanged();
    }

    /// <summary>
    /// Static, so every instance of this dialog shares and overwrites the same list.
    /// </summary>
    private static List<string> attributeFilter = new List<string>();

    /// <summary>
    /// Fired when the ally unfolding step changes for another player's profile, so hire and drop
    /// buttons appear once the step is unlocked.
    /// </summary>
    private void OnAllyUnfoldingUpdate(int oldValue, int newValue)
    {
        UpdateHireDropButtons();
    }

    /// <summary>
    /// Troop changes can change power, so the header power is refreshed along with the troop row.
    /// </summary>
    private void OnTroopUpdate()
    {
        SetupPower();

        statsDisplay.AddData("troop_count", RawStatDatumBuilder.Start()
                                                .SetDisplayName("Troops Available")
                                                .SetValues(KrakenUtility.FormatDecimalSigned(TroopStore.Instance.GetTroopCount(), KrakenUtility.NameOfNumber.k_KILO))
                                                .SetCategory("Troops")
                                                .SetReuseId("attribute")
                                                .SetSortOrder(400)
                                                .Build());
        statsDisplay.OnDataSetChanged();
    }

    /// <summary>
    /// Attribute changes can affect power, the stat list and ally slot capacity, so all three are
    /// redrawn.
    /// </summary>
    private void OnAttributeUpdate()
    {
        SetupPower();
        SetupStats();
        OnAlliesUpdate();
    }

    /// <summary>
    /// Shows filled versus available ally slots, for example 3 hired with 5 slots gives "3 / 5".
    /// </summary>
    private void OnAlliesUpdate()
    {
        statsDisplay.AddData("ally_slots_filled", RawStatDatumBuilder.Start()
                                                                     .SetDisplayName("Allies")
                                                                     .SetValues(string.Format("{0} / {1}", AllyStore.Instance.Stats.count, AttributeStore.Instance.Query(AttributeType.ALLY_SLOTS)))
                                                                     .SetCategory("Growth")
                                                                     .SetReuseId("attribute")
                                                                     .SetSortOrder(11)
                                                                     .Build());
        statsDisplay.OnDataSetChanged();
    }

    /// <summary>
    /// Reloads only the avatar when the own user record changes, using the same avatarType rule as
    /// SetupAvatar.
    /// </summary>
    private void OnUserUpdate()
    {
        int sprite_id = ProfileUser.avatarType == 1 ? ProfileUser.avatarId : 0;
        AssetStore.Instance.GetItemAssetAsync(this, sprite_id, delegate(Sprite sprite){
            avatar.sprite = sprite;
        }, "Default_Avatar");
    }

    /// <summary>
    /// A non-null new value only updates the stored role; a null value means the member left the
    /// group, so the group info is cleared and the header redrawn.
    /// </summary>
    private void OnGroupMemberUpdate(GroupMember oldValue, GroupMember newValue)
    {
        if (newValue != null)
        {
            otherUser.groupInfo.role = newValue.role;
        }
        else
        {
            otherUser.groupInfo = null;
            SetupProfile();
        }

        // Both refreshes read the changed group info, which may hide the kick button and the clan
        // info panel.
        UpdateKickMemberButton();
        UpdateClanInfo();
    }

    /// <summary>
    /// Own profile routes by state: the clan hub when in a group, the unlock modal when group
    /// unfolding level 1 is not reached, otherwise the join dialog. For another player it fetches
    /// that group before showing its info.
    /// </summary>
    public void OnClanButtonClicked()
    {
        if (IsOwnProfile)
        {
            if (GroupStore.Instance.isInGroup)
            {
                KrakenScreenController.Instance.ShowDialog<ClanHubDialogController>();
            }
            else if (!UnfoldingService.IsUnfolded(UnfoldingStep.GROUP, 1))
            {
                UnfoldingService.ShowMissingUnfoldingModal(UnfoldingStep.GROUP, 1);
            }
            else
            {
                KrakenScreenController.Instance.ShowDialog<ClanJoinDialogController>();
            }
        }
        else if (otherUser.groupInfo != null)
        {
            GroupManager.GetGroup(otherUser.groupInfo.groupId, delegate (Group group)
            {
                KrakenScreenController.Instance.ShowDialog<ClanInfoDialogController>(group);
            }, KrakenUtility.GetDefaultFailureCallback());
        }
    }

    public void OnLeaderboardButtonClicked()
    {
        // The true argument is passed through to the leaderboard dialog unchanged.
        KrakenScreenController.Instance.ShowDialog<LeaderboardDialogController>(true);
    }

    public void OnShieldButtonClicked()
    {
        InventoryService.ShieldLink();
    }

    /// <summary>
    /// Opens the own inbox, or for another player a compose modal addressed to that player's
    /// username.
    /// </summary>
    public void OnInboxButtonClicked()
    {
        if (IsOwnProfile)
        {
            KrakenScreenController.Instance.ShowDialog<InboxDialogController>();
        }
        else
        {
            KrakenScreenController.Instance.ShowModal<InboxComposeModalController>(otherUser.user.username);
        }
    }

    public void OnForumButtonClicked()
    {
        ForumService.ForumLink();
    }

    /// <summary>
    /// Asks for confirmation with the ally's name and formatted cost, buys the ally, then stores
    /// the returned ally record and swaps hire and drop buttons by OwnedByMe.
    /// </summary>
    public void OnHireButtonClicked()
    {
        var ally = otherUser.ally;
        string priceString = KrakenUtility.FormatDecimal(ally.cost);
        string messageText = String.Format("Hire {0} for {1}?", ally.username, priceString);
        KrakenScreenController.Instance.ShowConfirmationModal("Hire Ally", 
                                                              messageText, 
                                                              null,
                                                              delegate
                                                              {
                                                                  AllyService.BuyAlly(gameObject, ally, (Ally updatedAlly) =>
                                                                  {
                                                                      otherUser.ally = updatedAlly;
                                                                      SetupAllyInfo(otherUser.ally);
                                                                      hireButton.gameObject.SetActive(!updatedAlly.OwnedByMe);
                                                                      dropButton.gameObject.SetActive(updatedAlly.OwnedByMe);
                                                                  });
                                                              });
    }

    /// <summary>
    /// Drops without a confirmation step, then applies the returned ally record the same way as
    /// hiring.
    /// </summary>
    public void OnDropButtonClicked()
    {
        AllyService.DropAlly(gameObject, otherUser.ally, (Ally updatedAlly) =>
        {
            otherUser.ally = updatedAlly;
            SetupAllyInfo(otherUser.ally);
        
            hireButton.gameObject.SetActive(!updatedAlly.OwnedByMe);
            dropButton.gameObject.SetActive(updatedAlly.OwnedByMe);
        });
    }

    /// <summary>
    /// Checks the conditions again on press, since group state may have changed after the button
    /// was shown, and refreshes the button if the kick is no longer allowed.
    /// </summary>
    public void OnKickMemberButtonClicked()
    {
        if (otherUser == null || otherUser.user == null || !CanKickMember)
        {
            KrakenScreenController.Instance.ShowAlertModal("Ooops", "You can't kick this clan member.");
            UpdateKickMemberButton();
            return;
        }

        KrakenScreenController.Instance.ShowConfirmationModal("Kick Member", 
                                                             String.Format("Really kick clan member {0}?", otherUser.user.username), 
                                                             null,
                                                             delegate
                                                             {
                                                                 ActivityIndicatorController.StartActivityIndicator(gameObject, true);
                                                                 // Uses the group id from the other player's group
                                                                 // info and the id from their user record.
                                                                 GroupManager.DropMember(otherUser.groupInfo.groupId, otherUser.user.userId, delegate (JObject data)
                                                                 {
                                                                     ActivityIndicatorController.StopActivityIndicator(gameObject);

                                                                     // Only the local group store is updated here; the
                                                                     // dialog reacts through its member observer if the
                                                                     // store reports the removal.
                                                                     GroupStore.Instance.HandleKickMember(userId);
                                                                 }, KrakenUtility.GetDefaultFailureCallback(gameObject));
                                                             });
    }

    public void OnRankButtonClicked()
    {
        // Passes the user, group info and power shown in this dialog to the member modal.
        KrakenScreenController.Instance.ShowModal<ClanMemberModalController>(ProfileUser, ProfileGroupInfo, ProfilePower);
    }

    public void OnHiredAlliesButtonClicked()
    {
    }

    public void OnAllyOwnerButtonClicked()
    {
        ProfileService.ProfileLink(allyOwnerUserId);
    }

    public void OnAvatarClicked()
    {
        KrakenScreenController.Instance.ShowModal<ProfileAvatarChooseModalController>();
    }

    /// <summary>
    /// Sends the current block flag to the server; a block success shows a notice, while an unblock
    /// success only refreshes the state.
    /// </summary>
    public void OnBlockButtonClicked()
    {
        if (!IsOwnProfile)
        {
            RemoteSuccessCallback<JObject> successCallback = delegate (JObject data)
            {
                KrakenScreenController.Instance.ShowAlertModal("Player Blocked",
                                                               "You will no longer see chat messages or private messages from this player.");
                UpdateUserBlockingState();
            };

            RemoteSuccessCallback<JObject> unblockSuccessCallback = delegate (JObject data)
            {
                UpdateUserBlockingState();
            };

            // The success callback chosen here matches the direction requested, since block does
            // not change until the local list is updated.
            MessageManager.SetBlockedUser(userId, block, block ? successCallback : unblockSuccessCallback, KrakenUtility.GetDefaultFailureCallback());
        }
    }

    /// <summary>
    /// Mirrors the server change in the local blocked list, then re-derives block and the button
    /// text from that list, which flips both.
    /// </summary>
    private void UpdateUserBlockingState()
    {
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

    /// <summary>
    /// Asks the server whether the other player has blocked the signed-in player; if so, the
    /// message button is disabled and covered by the overlay.
    /// </summary>
    private void UpdateInboxButtonState()
    {
        if (!IsOwnProfile)
        {
            RemoteSuccessCallback<JObject> successCallback = delegate (JObject data)
            {
                if (this && inboxButton != null)
                {
                    // Casts the "blocked" field of the response straight to bool.
                    inboxButton.interactable = !((bool) data["blocked"]);
                    inboxButtonOverlay.gameObject.SetActive(!inboxButton.interactable);
                }
            };

            MessageManager.IsBlockedUser(userId, userStore.gameUser.userId, successCallback, KrakenUtility.GetDefaultFailureCallback());
        }
    }

    private void UpdateBlockButton()
    {
        blockButton.gameObject.SetActive(!IsOwnProfile);
        // block true means the user is not blocked yet, so the label offers to block.
        blockButtonText.text = block ? "Block" : "Unblock";
    }

    /// <summary>
    /// Does nothing until ally unfolding level 1 is reached, leaving both buttons as they were.
    /// </summary>
    private void UpdateHireDropButtons()
    {
        if (UnfoldingService.IsUnfolded(UnfoldingStep.ALLY, 1))
        {
            // Once unlocked the step cannot be missed again, so the unfolding observer is dropped
            // here; OnHide's later removal then finds nothing to remove.
            UnfoldingStore.Instance.userUnfoldings.RemoveObservationOnKey(UnfoldingStep.ALLY, OnAllyUnfoldingUpdate);

            if (otherUser == null)
            {
                return;
            }

            // With no ally record both buttons are hidden.
            dropButton.gameObject.SetActive(otherUser.ally != null && otherUser.ally.OwnedByMe);
            // Hire is the inverse of drop whenever ally data is present.
            hireButton.gameObject.SetActive(otherUser.ally != null && !otherUser.ally.OwnedByMe);
        }
    }

    private void UpdateKickMemberButton()
    {
        if (CanKickMember)
        {
            kickMemberButton.gameObject.SetActive(true);
        }
        else
        {
            kickMemberButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the rank panel for the own profile when in a group, or for another member of the same
    /// group; the rank button appears only on other profiles and only when the viewer's role has
    /// the CHANGE_ROLE permission.
    /// </summary>
    private void UpdateClanInfo()
    {
        if ((IsOwnProfile && GroupStore.Instance.groupId.HasValue) || IsOtherUserInSameGroup)
        {
            clanInfoContainer.SetActive(true);
            rankButton.gameObject.SetActive(false);

            // Read from the viewer's own group info, which the condition above guarantees exists
            // in both branches.
            Role myRole = GroupStore.Instance.groupInfo.val.role;
            Role role = IsOwnProfile ? myRole : otherUser.groupInfo.role;

            RoleStringContainer rolePermission = AssetStore.Instance.GetRolePermissionStrings(this);

            // Role info is looked up by the integer value of the role enum.
            var roleInfo = rolePermission.getRoleInfo((int) role);
            rankIcon.sprite = roleInfo.icon;
            rankName.text = roleInfo.name;

            // Visibility for Rank button.
            if (!IsOwnProfile)
            {
                // Stops at the first CHANGE_ROLE match; an empty permission list keeps the button
                // hidden.
                List<Permission> permissions = TechTreeStore.Instance.PermissionsForRole(myRole);
                foreach (var permission in permissions)
                {
                    if (permission == Permission.CHANGE_ROLE)
                    {
                        rankButton.gameObject.SetActive(true);
                        break;
                    }
                }
            }
        }
        else
        {
            clanInfoContainer.SetActive(false);
        }
    }

    private void GetUserBlockingState()
    {
        // Inverts list membership: a user not in the blocked list gives block true.
        block = !mailStore.blockedUserIdList.Contains(userId);
        UpdateBlockButton();
    }

    /// <summary>
    /// Only a single non-null argument is read, and it is cast to OtherUserPacket; any other shape
    /// means the own profile and yields null.
    /// </summary>
    private static OtherUser GetOtherUser(params object[] args)
    {
        if (args.Length == 1 && args[0] != null)
        {
            OtherUserPacket packet = (OtherUserPacket) args[0];
            return packet.otherUser;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Falls back to the signed-in player's id when no other user is given, which makes the
    /// no-argument case the own profile.
    /// </summary>
    public static int GetUserId(OtherUser otherUser)
    {
        if (otherUser != null)
        {
            return otherUser.user.userId;
        }
        else
        {
            return UserStore.Instance.gameUser.userId;
        }
    }
}
