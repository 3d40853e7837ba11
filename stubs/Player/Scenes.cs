// Part of the Player: what each scene of the build holds, since engine scenes are not written. Each root object is
// a blank prefab of the component that the code looks up there, its serialized references filled with blank
// children, as the scene file would hold it.
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;

public static class Scenes
{
    static KrakenConfig config;

    public static void Register(KrakenConfig krakenConfig)
    {
        config = krakenConfig;
        SceneManager.RegisterScene("Splash", 0, Splash);
        SceneManager.RegisterScene("Main", 1, MainScene);
        SceneManager.RegisterScene("City", 2, City);
        SceneManager.RegisterScene("Realm", 3, Realm);
        // The restart holds nothing the code looks up: it stays loaded while the others unload and Splash loads again.
        SceneManager.RegisterScene("Restart", 4, scene => { });
        // The project's script execution order: the text timers wake before the views that clean them in their Awake.
        foreach (var script in new[] { typeof(TextTimerDriver), typeof(TMPTimerDriver) })
        {
            EngineLoop.SetExecutionOrder(script, -100);
        }
        Prefabs();
    }

    /// <summary>
    /// The events that the prefabs' files wire in the editor (a field's change, a button's click, calling a method
    /// of the prefab's own controller).
    /// </summary>
    static void Prefabs()
    {
        BlankAssets.RegisterPrefab<NewUserDialogController>(dialog =>
        {
            dialog.usernameField.onValueChanged.AddListener(text => dialog.OnUsernameChanged());
            dialog.button.onClick.AddListener(dialog.OnCreateButtonClicked);
            // The dialog's second button, for a player who has an account: no field names it.
            Button(dialog.transform, "loginButton", "Log in").onClick.AddListener(dialog.OnLogin);
        });
        BlankAssets.RegisterPrefab<TopHudController>(hud => hud.profileButton.onClick.AddListener(hud.OnProfileClicked));
        // The pools of a stats list's rows: category headers and attribute rows.
        BlankAssets.RegisterPrefab<StatsDisplay>(stats =>
        {
            Pool<ListTitleDisplayItem>(stats.collectionView, "category");
            Pool<AttributeDisplayItem>(stats.collectionView, "attribute");
        });
        ProfileAndSettingsPrefabs();
        CharacterPrefabs();
        StoreAndInventoryPrefabs();
        // The quest HUDs: a tap on the HUD, the speech bubble's and the goal's collect buttons, the goal's go-to button.
        QuestHud<StoryQuestHudController>();
        BlankAssets.RegisterPrefab<CityGoalHUDController>(hud =>
        {
            Tap(hud.content).AddListener(hud.OnDisplayClicked);
            hud.collectButton.onClick.AddListener(hud.OnCollectButton);
            hud.goalButton.onClick.AddListener(hud.OnCityGoalButtonClick);
        });
        QuestHud<EventQuestHudController>();
        BlankAssets.RegisterPrefab<TaskListItemController>(card =>
        {
            Tap(card.gameObject).AddListener(card.OnViewDetails);
            card.collectButton.onClick.AddListener(card.OnCollect);
            card.joinClanButton.onClick.AddListener(card.OnFindClan);
            // Each state's parts sit in the view that the card shows or hides for that state.
            Move(card.timerView, card.timerPrefix, card.timerTime);
            Move(card.expiryTimerView, card.expiryTimerPrefix, card.expiryTimerTime);
            Move(card.messageView, card.messageText);
            Move(card.lowerRightView, card.lowerRightTitle, card.lowerRightMessage);
            Move(card.joinClanView, card.joinClanMessage, card.joinClanButton);
            Move(card.collectView, card.collectButton, card.collectCallout);
        });
        Back<TaskDetailsDialogController>();
        Close<CombatDialogController>();
        Close<BattleReportDialogController>();
        Close<ScoutReportDialogController>();
        Close<GatheringReportDialogController>();
        Close<ScoutedReportDialogController>();
        Close<ReinforcementReportDialogController>();
        Close<ResourceReportDialogController>();
        Close<ProfileDialogController>();
        Back<CityGoalDialogController>();
        Back<TaskListDialogController>();
        Back<CompetitionDetailDialogController>();
        BlankAssets.RegisterPrefab<TaskInfoCityBriefViewController>(cell =>
        {
            cell.viewDetailsButton.onClick.AddListener(cell.OnViewDetails);
            cell.startButton.onClick.AddListener(cell.OnStartQuest);
            cell.cancelButton.onClick.AddListener(cell.OnCancelQuest);
            cell.collectButton.onClick.AddListener(cell.OnCollectQuest);
        });
        BlankAssets.RegisterPrefab<TimerQuestViewController>(card =>
        {
            card.startButton.onClick.AddListener(card.OnStartClicked);
            card.collectButton.onClick.AddListener(card.OnCollectClicked);
        });
        BlankAssets.RegisterPrefab<TimerQuestDialogController>(dialog =>
        {
            // Each tab's refresh timer and quest slots sit in that tab's view.
            Move(dialog.cityView, dialog.cityRefreshTimerMount, dialog.cityQuestMount);
            Move(dialog.clanView, dialog.clanRefreshTimerMount, dialog.clanQuestMount);
            // The tabs' toggles are one group, the city's on as the dialog opens on it.
            dialog.cityTimerQuestToggle.isOn = true;
            var group = dialog.GetComponent<UnityEngine.UI.ToggleGroup>() ?? dialog.gameObject.AddComponent<UnityEngine.UI.ToggleGroup>();
            dialog.cityTimerQuestToggle.group = dialog.clanTimerQuestToggle.group = group;
            dialog.cityTimerQuestToggle.onValueChanged.AddListener(on => { if (on) dialog.ShowCityTimerQuests(); });
            dialog.clanTimerQuestToggle.onValueChanged.AddListener(on => { if (on) dialog.ShowClanTimerQuests(); });
            Tap(dialog.dialogBackButton).AddListener(dialog.OnBackButtonClicked);
        });
        BlankAssets.RegisterPrefab<ProfileDialogController>(dialog => Button(dialog.leaderboardButtonContainer.transform, "leaderboardButton", "Leaderboard").onClick.AddListener(dialog.OnLeaderboardButtonClicked));
        BlankAssets.RegisterPrefab<LeaderboardDialogController>(dialog =>
        {
            foreach (var tab in new[] { dialog.userPowerTab, dialog.groupPowerTab, dialog.userTroopKillTab })
            {
                tab.tab.onValueChanged.AddListener(dialog.OnTabClicked);
                tab.tab.group = dialog.userPowerTab.tab.group ?? dialog.gameObject.AddComponent<UnityEngine.UI.ToggleGroup>();
                tab.AddTabView(tab.tableView.gameObject);
            }
            dialog.backButton.onClick.AddListener(dialog.OnBackButtonClicked);
        });
        BlankAssets.RegisterPrefab<BaseLeaderboardItemController>(row => row.detailButton.onClick.AddListener(row.OnDetailButtonClicked));
        // The reports list: its trash toggle, each row's view and delete buttons, and the report dialogs' share buttons.
        BlankAssets.RegisterPrefab<CombatDialogController>(dialog => dialog.trashToggle.onValueChanged.AddListener(dialog.OnTrashButtonClicked));
        BlankAssets.RegisterPrefab<CombatDialogItemController>(item =>
        {
            item.viewButton.onClick.AddListener(item.OnViewButtonClicked);
            item.deleteButton.onClick.AddListener(item.OnDeleteButtonClicked);
        });
        BlankAssets.RegisterPrefab<PinBarController>(bar =>
        {
            bar.pinsButton.onClick.AddListener(bar.OnPinsButtonClicked);
            bar.locateButton.onClick.AddListener(bar.OnSearchButtonClicked);
        });
        BlankAssets.RegisterPrefab<CoordinateDialogController>(dialog => Button(dialog.transform, "searchButton", "Search").onClick.AddListener(dialog.OnSearchButtonClicked));
        BlankAssets.RegisterPrefab<CreatePinDialogController>(dialog => Button(dialog.transform, "pinButton", "Pin").onClick.AddListener(dialog.OnPinClicked));
        BlankAssets.RegisterPrefab<PinDialogItemController>(item =>
        {
            item.viewButton.onClick.AddListener(item.OnViewButtonClicked);
            item.deleteButton.onClick.AddListener(item.OnDeleteButtonClicked);
        });
        BlankAssets.RegisterPrefab<PinDialogController>(dialog => dialog.trashToggle.onValueChanged.AddListener(dialog.OnTrashButtonClicked));
        BlankAssets.RegisterPrefab<RealmShareSiteButtonController>(share => share.shareButton.onClick.AddListener(share.OnShareButtonClicked));
        BlankAssets.RegisterPrefab<RealmContextControlCoordinateItemController>(item => item.shareButton.onClick.AddListener(item.OnShareButtonClicked));
        BlankAssets.RegisterPrefab<RealmContextControlMarchButtonItemController>(item =>
        {
            item.recallButton.onClick.AddListener(item.OnRecallButtonClicked);
            item.speedupButton.onClick.AddListener(item.OnSpeedupButtonClicked);
        });
        BlankAssets.RegisterPrefab<RealmContextControlSiteButtonItemController>(item =>
        {
            item.teleportButton.onClick.AddListener(item.OnTeleportButtonClicked);
            item.shieldButton.onClick.AddListener(item.OnShieldButtonClicked);
            item.enterButton.onClick.AddListener(item.OnEnterButtonClicked);
            item.giftingButton.onClick.AddListener(item.OnGiftingButtonClicked);
            item.defendButton.onClick.AddListener(item.OnDefendButtonClicked);
            item.scoutButton.onClick.AddListener(item.OnScoutButtonClicked);
            item.rallyButton.onClick.AddListener(item.OnRallyButtonClicked);
            item.attackButton.onClick.AddListener(item.OnAttackButtonClicked);
        });
        BlankAssets.RegisterPrefab<RealmPinSiteButtonController>(pin =>
        {
            pin.addPinButton.onClick.AddListener(pin.OnAddPinClicked);
            pin.removePinButton.onClick.AddListener(pin.OnRemovePinClicked);
        });
        // A gathering's owner indicator: neutral, friendly (the player's or the clan's) and enemy.
        BlankAssets.RegisterPrefab<GatheringActivityController>(gathering => gathering.siteOwnerIndicators = new[] { "neutral", "friendly", "enemy" }.Select(owner => BlankAssets.Create<Sprite>(owner + "Indicator")).ToArray());
        BlankAssets.RegisterPrefab<BattleReportDialogController>(dialog => Button(dialog.footer, "shareButton", "Share").onClick.AddListener(dialog.OnShareButtonClicked));
        BlankAssets.RegisterPrefab<ScoutReportDialogController>(dialog => dialog.shareButton.onClick.AddListener(dialog.OnShareButtonClicked));
        // A chat link is a button over the link's text, which reads "View" where Setup names no coordinate.
        BlankAssets.RegisterPrefab<HotLinkMarkController>(mark =>
        {
            mark.text.text = "View";
            Tap(mark.gameObject).AddListener(mark.OnLinkClicked);
        });
        // Chat: the bar's items come from its pool, a touch on the bar opens the menu; the menu's tabs, send and
        // topic buttons; a message's sender name is a button.
        BlankAssets.RegisterPrefab<ChatBarController>(bar =>
        {
            if (!(bar.itemPool.poolableObject is ChatBarItemController))
            {
                bar.itemPool.poolableObject = BlankAssets.Create<ChatBarItemController>("ChatBarItem");
            }
            bar.maxItems = 3;
            bar.itemHeight = 30f;
            // Its carousel pages sideways between the world and the clan chat.
            bar.carousel.GetComponent<UnityEngine.UI.ScrollRect>().vertical = false;
            bar.carousel.onPageUpdated.AddListener(bar.OnPageUpdated);
            Button(bar.transform, "chatButton", "Chat").onClick.AddListener(bar.DisplayChatMenu);
        });
        BlankAssets.RegisterPrefab<ChatMenuController>(menu =>
        {
            menu.itemPrefab.gameObject.SetActive(false);
            menu.globalTab.onValueChanged.AddListener(menu.OnGlobalTabClicked);
            menu.groupTab.onValueChanged.AddListener(menu.OnGroupTabClicked);
            menu.diplomacyTab.onValueChanged.AddListener(menu.OnDiplomacyTabClicked);
            menu.topicButton.onClick.AddListener(menu.OnTopicButtonClicked);
            Button(menu.transform, "sendButton", "Send").onClick.AddListener(menu.OnSendButtonClicked);
        });
        BlankAssets.RegisterPrefab<ChatMenuItemController>(item =>
        {
            Tap(item.usernameText.gameObject).AddListener(item.OnUserClick);
            item.deleteButton.onClick.AddListener(item.DeleteMessage);
        });
        BlankAssets.RegisterPrefab<ChatTopicModalController>(modal =>
        {
            modal.characterLimit = 60;
            modal.topicInput.onValueChanged.AddListener(text => modal.OnTopicInputChanged());
            Button(modal.transform, "saveButton", "Save").onClick.AddListener(modal.OnSaveButtonClicked);
            Button(modal.transform, "closeButton", "Close").onClick.AddListener(modal.OnCloseButtonClicked);
        });
        BlankAssets.RegisterPrefab<ChatPlayerOptionsDialogController>(dialog =>
        {
            dialog.blockButton.onClick.AddListener(dialog.OnBlockButtonClicked);
            dialog.mailButton.onClick.AddListener(dialog.OnMailButtonClicked);
            dialog.reportButton.onClick.AddListener(dialog.OnReportButtonClicked);
        });
        // Mail: the profile's inbox button, the inbox, its rows, a mail and the compose modal.
        BlankAssets.RegisterPrefab<ProfileDialogController>(dialog => dialog.inboxButton.onClick.AddListener(dialog.OnInboxButtonClicked));
        BlankAssets.RegisterPrefab<InboxDialogController>(dialog =>
        {
            dialog.itemController.gameObject.SetActive(false);
            dialog.trashToggle.onValueChanged.AddListener(dialog.OnTrashButtonClicked);
            Button(dialog.transform, "composeButton", "Compose").onClick.AddListener(dialog.OnComposeButtonClicked);
        });
        BlankAssets.RegisterPrefab<InboxDialogItemController>(item =>
        {
            item.viewButton.onClick.AddListener(item.OnViewButtonClicked);
            Button(item.deleteContainer.transform, "deleteButton", "Delete").onClick.AddListener(item.OnDeleteButtonClicked);
        });
        BlankAssets.RegisterPrefab<InboxMailDialogController>(dialog =>
        {
            Button(dialog.transform, "replyButton", "Reply").onClick.AddListener(dialog.OnReplyButtonClicked);
            Button(dialog.transform, "deleteButton", "Delete").onClick.AddListener(dialog.OnDeleteButtonClicked);
        });
        BlankAssets.RegisterPrefab<InboxComposeModalController>(modal =>
        {
            foreach (var field in new[] { modal.recipientInput, modal.subjectInput, modal.messageInput })
            {
                field.onValueChanged.AddListener(modal.OnAnyInputChanged);
            }
            modal.sendButton.onClick.AddListener(modal.OnSendButtonClicked);
            Button(modal.transform, "closeButton", "Close").onClick.AddListener(modal.OnCloseButtonClicked);
        });
        // The confirm popup's labels are its buttons' own.
        BlankAssets.RegisterPrefab<ConfirmPopupController>(popup =>
        {
            Move(popup.cancelButton.gameObject, popup.cancelText);
            Move(popup.confirmButton.gameObject, popup.confirmText);
            popup.cancelButton.onClick.AddListener(popup.OnCancelClicked);
            popup.confirmButton.onClick.AddListener(popup.OnConfirmClicked);
        });
        // Allies and clan: tabs, search fields, rows that open a player or a clan, and the collection views' pools.
        BlankAssets.RegisterPrefab<AllyDialogController>(dialog =>
        {
            Tabs(dialog.OnTabClicked, dialog.noticeTab, dialog.ownTab, dialog.searchTab);
            dialog.maxCostInput.onEndEdit.AddListener(text => dialog.OnCostRangeEndEdit());
            dialog.minCostInput.onEndEdit.AddListener(text => dialog.OnCostRangeEndEdit());
            Button(dialog.transform, "searchModeButton", "Search Mode").onClick.AddListener(dialog.OnSearchToggleClicked);
            var username = dialog.usernameContainer.transform.Find("usernameInput")?.GetComponent<TMPro.TMP_InputField>();
            username ??= new GameObject("usernameInput", typeof(RectTransform)).AddComponent<TMPro.TMP_InputField>();
            username.transform.SetParent(dialog.usernameContainer.transform, false);
            username.onEndEdit.AddListener(dialog.OnUsernameInputEndEdit);
            dialog.noticeFooter.profitButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(dialog.OnCollectClicked);
        });
        BlankAssets.RegisterPrefab<AllyDialogAllyItemController>(cell =>
        {
            cell.hireButton.onClick.AddListener(cell.OnHireButtonClicked);
            cell.dropButton.onClick.AddListener(cell.OnDropButtonClicked);
            Button(cell.transform, "viewButton", "View").onClick.AddListener(cell.OnViewButtonClicked);
        });
        BlankAssets.RegisterPrefab<ClanHubDialogController>(hub => Tabs(hub.OnTabClicked, hub.infoTab, hub.clanChestTab));
        BlankAssets.RegisterPrefab<NoClanDialogController>(view => Button(view.transform, "findClanButton", "Find a Clan").onClick.AddListener(view.FindClan));
        BlankAssets.RegisterPrefab<ClanJoinDialogController>(dialog => Button(dialog.transform, "searchButton", "Search").onClick.AddListener(dialog.OnSearchButtonClicked));
        BlankAssets.RegisterPrefab<ClanSummaryViewController>(cell =>
        {
            Tap(cell.joinButton).AddListener(cell.RequestJoinGroup);
            Tap(cell.applyButton).AddListener(cell.RequestJoinGroup);
            Tap(cell.viewButton).AddListener(cell.ViewGroup);
        });
        BlankAssets.RegisterPrefab<ClanMemberViewController>(cell => Tap(cell.memberName.gameObject).AddListener(cell.ViewGroupMember));
        BlankAssets.RegisterPrefab<ClanGoToJoinRequestsViewController>(cell => Tap(cell.pendingRequestsButton).AddListener(cell.GoToJoinRequests));
        BlankAssets.RegisterPrefab<ClanMemberModalController>(modal =>
        {
            Pool<ClanRankModalItemController>(modal.rankCollectionView, "ClanRankModalItem");
            Button(modal.transform, "saveButton", "Save").onClick.AddListener(modal.OnSaveButtonClicked);
            Button(modal.transform, "infoButton", "Rank Info").onClick.AddListener(modal.OnInfoButtonClicked);
        });
        BlankAssets.RegisterPrefab<ClanRankPermissionDialogController>(dialog =>
        {
            Pool<RankDisplayItem>(dialog.rankDisplay.collectionView, "Role");
            Pool<PermissionDisplayItem>(dialog.rankDisplay.collectionView, "Permission");
        });
        BlankAssets.RegisterPrefab<ClanChestViewController>(cell => Tap(cell.chestButton.gameObject).AddListener(cell.CollectClanChest));
        BlankAssets.RegisterPrefab<ClanChestStatsViewController>(cell => Button(cell.transform, "infoButton", "Info").onClick.AddListener(cell.ShowInfo));
        BlankAssets.RegisterPrefab<ClanChestInfoModalController>(modal => Button(modal.transform, "continueButton", "Continue").onClick.AddListener(modal.OnContinueButtonClicked));
        // The chest list's rows take their heights from their layout elements, which the prefab file sets.
        BlankAssets.RegisterPrefab<ClanChestDialogController>(dialog =>
        {
            foreach (var row in new Component[] { dialog.statsControllerPrefab, dialog.monsterSlayerHeaderPrefab, dialog.chestControllerPrefab })
            {
                Height(row, 100f);
            }
        });
        BlankAssets.RegisterPrefab<FancyConfirmationModalController>(modal =>
        {
            modal.cancelButton.onClick.AddListener(modal.OnCancelClicked);
            modal.confirmButton.onClick.AddListener(modal.OnConfirmClicked);
        });
        // The sliding notification menu holds its two buttons (a label each, shown while the button is highlighted)
        // and a slot for each.
        BlankAssets.RegisterPrefab<SlidingNotificationMenuController>(menu =>
        {
            if (menu.buttons.Length > 0)
            {
                return;
            }
            menu.buttons = new SlidingNotificationButtonController[]
            {
                SlidingButton<SlidingNotificationNoInternetConnectionButtonController>(menu, "noInternetConnectionButton", "No Connection"),
                SlidingButton<SlidingNotificationRecoveryResourcesButtonController>(menu, "recoveryResourcesButton", "Resource Chest"),
            };
            menu.buttonPositions = menu.buttons.Select(button =>
            {
                var slot = new GameObject(button.name + "Slot", typeof(RectTransform)).transform;
                slot.SetParent(menu.buttonPositionContainer, false);
                slot.localPosition = new Vector3(0, 120 * (System.Array.IndexOf(menu.buttons, button) + 1), 0);
                return (RectTransform)slot;
            }).ToArray();
        });
        // The notice modal's buttons each sit in a row of their own, which the modal shows or hides with its button.
        BlankAssets.RegisterPrefab<NotificationModalController>(modal =>
        {
            foreach (var button in new[] { modal.okButton, modal.gotoButton }.Where(b => b.transform.parent == modal.transform))
            {
                var row = new GameObject(button.name + "Row", typeof(RectTransform));
                row.transform.SetParent(modal.transform, false);
                button.transform.SetParent(row.transform, false);
            }
        });
        // An activity menu row: the row runs its action, its icon opens its feature, its timer the speed-up items, and its
        // speedup button the speedup; the timer's bar sits in the container shown while a timer runs.
        BlankAssets.RegisterPrefab<ActivityMenuItem>(row =>
        {
            Move(row.timerContainer, row.progressBar);
            Tap(row.gameObject).AddListener(row.OnItemClicked);
            Tap(row.icon.gameObject).AddListener(row.OnLinkClicked);
            Tap(row.timerContainer).AddListener(row.OnTimerClicked);
            row.speedupButton.onClick.AddListener(row.OnSpeedupClicked);
        });
        BlankAssets.RegisterPrefab<BuildingListDialogItemController>(item =>
        {
            item.buildButton.onClick.AddListener(item.Build);
            item.infoButton.onClick.AddListener(item.Info);
        });
        BlankAssets.RegisterPrefab<BuildingActionDialogController>(dialog =>
        {
            // The timer image's map holds a look for the tracker that waits for its construction, as for an unstarted one.
            if (!dialog.timerImage.timerImageMap.Any(map => map.state == TimerState.STATE_UNUSED))
            {
                dialog.timerImage.timerImageMap = dialog.timerImage.timerImageMap.Prepend(ImageTimerDriver.TimerImageMap.CreateMap(TimerState.STATE_UNUSED, ProgressBarStyleEnum.PROGRESS_BAR_STYLE_YELLOW)).ToArray();
            }
            dialog.upgradeButton.onClick.AddListener(dialog.OnUpgradeConfirmed);
            Button(dialog.transform, "destroyButton", "Destroy").onClick.AddListener(dialog.OnDestroyClicked);
        });
        BlankAssets.RegisterPrefab<DestroyDetailDialogController>(dialog =>
        {
            dialog.destroyButtonText.transform.SetParent(dialog.destroyButton.transform, false);
            dialog.destroyButton.onClick.AddListener(dialog.OnDestroyPressed);
        });
        BlankAssets.RegisterPrefab<CityContextControlButton>(button =>
        {
            button.buttonTextView.transform.SetParent(button.buttonStyleController.transform, false);
            button.buttonStyleController.onClick.AddListener(button.OnClick);
        });
        BlankAssets.RegisterPrefab<ButtonStyleTimerDriver>(driver => driver.GetComponent<ButtonStyleController>().onClick.AddListener(driver.OnClick));
        BlankAssets.RegisterPrefab<CityContextControlController>(menu => menu.exploreStartButtonStyle.onClick.AddListener(menu.OnExplorePressed));
        BlankAssets.RegisterPrefab<PvePreviewDialogController>(dialog => dialog.attackButton.onClick.AddListener(dialog.OnAttackButtonClicked));
        BlankAssets.RegisterPrefab<SetupMarchDialogController>(dialog =>
        {
            // The strength bar's image holds its sliced sprite; the march has a slot for its dragon.
            dialog.progress.progressBar.sprite = BlankAssets.Create<Sprite>("progressBar");
            if (dialog.heroSlots.Length == 0)
            {
                dialog.heroSlots = new[] { Object.Instantiate(BlankAssets.Create<UIDragonItemController>("heroSlot"), dialog.transform, false) };
            }
            dialog.attackButton.onClick.AddListener(dialog.OnAttackPressed);
            dialog.gatherButton.onClick.AddListener(dialog.OnGatherPressed);
            dialog.defendButton.onClick.AddListener(dialog.OnDefendPressed);
            dialog.rallyJoinButton.onClick.AddListener(dialog.OnRallyJoinPressed);
            dialog.autoFillToggle.onValueChanged.AddListener(dialog.OnAutoToggle);
        });
        // The realm's marches: a reward node's actions, the resources sent, the rally time picked, the rallies listed
        // (a row opens its rally) and the rally's own buttons.
        BlankAssets.RegisterPrefab<RewardNodePreviewDialogController>(dialog =>
        {
            dialog.attackButton.onClick.AddListener(dialog.OnAttackButtonClicked);
            dialog.scoutButton.onClick.AddListener(dialog.OnScoutButtonClicked);
            dialog.gatherButton.onClick.AddListener(dialog.OnGatherButtonClicked);
            dialog.recallButton.onClick.AddListener(dialog.OnRecallButtonClicked);
        });
        BlankAssets.RegisterPrefab<SendResourcesDialogController>(dialog => dialog.sendButton.onClick.AddListener(dialog.OnSendButtonClicked));
        BlankAssets.RegisterPrefab<RallyTimeModalController>(modal =>
        {
            if (!(modal.rallyTimeItemPool.poolableObject is RallyTimeItemController))
            {
                modal.rallyTimeItemPool.poolableObject = BlankAssets.Create<RallyTimeItemController>("rallyTimeItem");
            }
            Button(modal.transform, "continueButton", "Continue").onClick.AddListener(modal.OnContinueButtonClicked);
        });
        BlankAssets.RegisterPrefab<RallyTimeItemController>(item => Tap(item.gameObject).AddListener(item.OnCheckMarkContainerClicked));
        BlankAssets.RegisterPrefab<TroopActivityDialogRallyItemController>(cell => Tap(cell.gameObject).AddListener(cell.OnViewButtonClicked));
        BlankAssets.RegisterPrefab<TroopActivityRallyInfoDialogController>(dialog =>
        {
            dialog.joinButton.onClick.AddListener(dialog.OnJoinClicked);
            dialog.cancelButton.onClick.AddListener(dialog.OnCancelClicked);
            dialog.speedupButton.onClick.AddListener(dialog.OnSpeedupClicked);
        });
        BlankAssets.RegisterPrefab<CityDefenceDialogController>(dialog => Button(dialog.transform, "confirmButton", "Confirm").onClick.AddListener(dialog.OnConfirmButtonClicked));
        BlankAssets.RegisterPrefab<CityCreationControlController>(menu =>
        {
            var collect = Button(menu.transform, "collectButton", "");
            menu.actionText.transform.SetParent(collect.transform, false);
            collect.onClick.AddListener(menu.OnClick);
        });
        // The modals' buttons: their labels (the action and its price, the alert's word) are texts the modals set.
        BlankAssets.RegisterPrefab<JewelConfirmationModalController>(modal =>
        {
            var action = Button(modal.transform, "actionButton", "");
            modal.buttonTitle.transform.SetParent(action.transform, false);
            modal.buttonCost.transform.SetParent(action.transform, false);
            action.onClick.AddListener(modal.OnActionButtonClicked);
            Button(modal.transform, "closeButton", "Close").onClick.AddListener(modal.OnCloseButtonClicked);
        });
        DragonPrefabs();
        BlankAssets.RegisterPrefab<SpeedupModalController>(modal => Button(modal.transform, "closeButton", "Close").onClick.AddListener(modal.OnCloseButtonClicked));
        // Research: the menu's rows are a prefab of their own; a row opens its category's tree, whose nodes select a
        // research for the research or speedup button.
        BlankAssets.RegisterPrefab<ResearchMenuController>(menu =>
        {
            if (menu.researchCategoryItemController.transform.parent == menu.transform)
            {
                Object.DestroyImmediate(menu.researchCategoryItemController.gameObject);
                menu.researchCategoryItemController = BlankAssets.Create<ResearchMenuItemController>("ResearchMenuItem");
            }
        });
        BlankAssets.RegisterPrefab<ResearchMenuItemController>(item => item.viewButton.onClick.AddListener(item.DisplayResearchTreeMenuOrSpeedUp));
        BlankAssets.RegisterPrefab<ResearchTreeDialogController>(tree =>
        {
            Tap(tree.nodePrefab.gameObject);
            tree.researchButton.onClick.AddListener(tree.OnResearchButtonClicked);
            tree.speedupButton.onClick.AddListener(tree.OnSpeedupButtonClicked);
        });
        // Troops: the barracks' and the hospital's carousels page sideways; the amount slider's buttons, and the train,
        // heal and research buttons.
        BlankAssets.RegisterPrefab<JALMELIO.UI.CustomSliderView>(slider =>
        {
            slider.decreaseButton.onClick.AddListener(slider.OnDecreaseClicked);
            slider.increaseButton.onClick.AddListener(slider.OnIncreaseClicked);
        });
        BlankAssets.RegisterPrefab<TroopTrainingDialogController>(dialog =>
        {
            dialog.scrollView.GetComponent<UnityEngine.UI.ScrollRect>().vertical = false;
            dialog.trainButton.onClick.AddListener(dialog.OnTrainClicked);
            dialog.researchButton.onClick.AddListener(dialog.OnResearchClicked);
        });
        BlankAssets.RegisterPrefab<TroopHospitalDialogController>(dialog =>
        {
            dialog.scrollView.GetComponent<UnityEngine.UI.ScrollRect>().vertical = false;
            dialog.healButton.onClick.AddListener(dialog.OnHealClicked);
            dialog.freeHealButton.onClick.AddListener(dialog.OnHealClicked);
        });
        BlankAssets.RegisterPrefab<AlertModalController>(modal =>
        {
            var button = Button(modal.transform, "continueButton", "");
            modal.buttonLabel.transform.SetParent(button.transform, false);
            button.onClick.AddListener(modal.OnContinueButtonClicked);
        });
    }

    /// <summary>
    /// The dragon spire: its tabs, carousel, hatch, evolve, power-up and feed buttons with the tray's confirmations,
    /// the relic slots that open the relic modal, and the modal's equip, craft and break buttons.
    /// </summary>
    static void DragonPrefabs()
    {
        BlankAssets.RegisterPrefab<DragonSpireDialogController>(dialog =>
        {
            foreach (var toggle in new[] { dialog.statsToggle, dialog.relicToggle, dialog.feedingToggle })
            {
                toggle.group = dialog.statsToggle.group ?? dialog.gameObject.AddComponent<UnityEngine.UI.ToggleGroup>();
                toggle.onValueChanged.AddListener(dialog.OnTabClicked);
            }
            Move(dialog.statsPanel, dialog.rankButton, dialog.rankSpeedupButton, dialog.rankUpTimerDriver, dialog.rankProgressText, dialog.abilityLayout);
            Move(dialog.relicPanel, dialog.evolveButton, dialog.evolveSpeedupButton, dialog.evolveProgressBar, dialog.relicLayout, dialog.maxTierText);
            Move(dialog.feedingPanel, dialog.feedButton, dialog.foodList, dialog.totalFoodXpText, dialog.noMoreFoodText);
            dialog.carousel.onPageUpdated.AddListener(dialog.OnDragonPageUpdated);
            // The carousel pages sideways, with the dialog's own arrows.
            dialog.carousel.GetComponent<UnityEngine.UI.ScrollRect>().vertical = false;
            if (dialog.carousel.nextButton != dialog.nextButton)
            {
                Object.DestroyImmediate(dialog.carousel.previousButton.gameObject);
                Object.DestroyImmediate(dialog.carousel.nextButton.gameObject);
                dialog.carousel.previousButton = dialog.previousButton;
                dialog.carousel.nextButton = dialog.nextButton;
            }
            dialog.hatchButton.onClick.AddListener(dialog.OnDragonHatchButtonClicked);
            dialog.evolveButton.onClick.AddListener(dialog.OnTierUpClicked);
            dialog.rankButton.onClick.AddListener(dialog.OnRankUpClicked);
            dialog.feedButton.onClick.AddListener(dialog.OnFeedButtonClicked);
            Tap(dialog.contextTray.tierUpConfirmButton).AddListener(dialog.OnTierUpConfirmed);
            Tap(dialog.contextTray.rankUpConfirmButton).AddListener(dialog.OnRankUpConfirmed);
            dialog.contextTray.tierUpConfirmButton.SetActive(false);
            dialog.contextTray.rankUpConfirmButton.SetActive(false);
            (dialog.trayController.GetComponent<TrayClipEvents>() ?? dialog.trayController.gameObject.AddComponent<TrayClipEvents>()).tray = dialog.trayController;
        });
        Back<DragonSpireDialogController>();
        // A relic slot shows what its relic's state offers.
        BlankAssets.RegisterPrefab<DragonSpireDialogRelicItemController>(item =>
        {
            Tap(item.gameObject).AddListener(item.OnClick);
            item.relicActionProperties = new[] { DragonRelic.State.CRAFTABLE, DragonRelic.State.CRAFTABLE_REQ_NOT_MET, DragonRelic.State.OWNED, DragonRelic.State.UNEQUIPABLE }
                .Select(state => new DragonRelicActionUIProperties { state = state, actionText = state < DragonRelic.State.OWNED ? "CRAFT" : "EQUIP" }).ToArray();
        });
        BlankAssets.RegisterPrefab<DragonSpireDialogFoodItemController>(item =>
        {
            item.sliderMenu.increaseButton.onClick.AddListener(item.sliderMenu.OnIncreaseClicked);
            item.sliderMenu.decreaseButton.onClick.AddListener(item.sliderMenu.OnDecreaseClicked);
        });
        BlankAssets.RegisterPrefab<DragonRelicModalEquippableItem>(item => item.button.onClick.AddListener(item.OnButtonClicked));
        BlankAssets.RegisterPrefab<DragonRelicModalCraftableItem>(item => item.craftButton.onClick.AddListener(item.OnCraftButtonClicked));
        BlankAssets.RegisterPrefab<DragonRelicModalBreakableItem>(item => item.breakButton.onClick.AddListener(item.OnBreakButtonClicked));
    }

    /// <summary>
    /// The store menu (its tabs: chests and gifts as grids of chest tiles, jewel packs as a grid of packs, bundles as
    /// rows), a product's contents and the chest reveal; the inventory dialog's rows and modals.
    /// </summary>
    static void StoreAndInventoryPrefabs()
    {
        // The action menu's shop and shield buttons; the top HUD's meters open the resource tokens, its jewels the store.
        BlankAssets.RegisterPrefab<ActionMenuController>(menu =>
        {
            Button(menu.transform, "shopButton", "Shop").onClick.AddListener(menu.OnShopButtonClick);
            Button(menu.transform, "shieldButton", "Shield").onClick.AddListener(menu.OnShieldButtonClicked);
        });
        BlankAssets.RegisterPrefab<TopHudController>(hud =>
        {
            Tap(hud.goldMeter.gameObject).AddListener(hud.OnGoldClicked);
            Tap(hud.foodMeter.gameObject).AddListener(hud.OnFoodClicked);
            Tap(hud.stoneMeter.gameObject).AddListener(hud.OnStoneClicked);
            Tap(hud.jewelMeter.gameObject).AddListener(hud.OnGemsClicked);
        });
        BlankAssets.RegisterPrefab<StoreMenuController>(menu =>
        {
            if (menu.categoryTypeStyles.Count == 0)
            {
                menu.categoryTypeStyles.Add(new StoreMenuController.CategoryTypeStyle { categoryType = StoreSortingCategory.CategoryType.BASIC });
            }
            Tabs(menu.OnTabClicked, menu.chestTab, menu.giftTab, menu.jewelTab, menu.bundleTab);
            StoreGrid<StoreMenuDailyChestItemController>(menu.chestTab, "StoreMenuDailyChestItem");
            StoreGrid<StoreMenuDailyChestItemController>(menu.giftTab, "StoreMenuDailyChestItem");
            StoreGrid<StoreMenuJewelPackItemController>(menu.jewelTab, "StoreMenuJewelPackItem");
            menu.bundleTab.rowPrefab = BlankAssets.Create<StoreMenuSpecialBundleItemController>("StoreMenuSpecialBundleItem");
            menu.bundleTab.AddTabView(menu.bundleTab.tableView.gameObject);
            Button(menu.transform, "backButton", "Back").onClick.AddListener(menu.OnBackButtonClick);
        });
        // A section header's promotion timer is a TMP timer text in its timer view.
        BlankAssets.RegisterPrefab<StoreMenuHeaderController>(header =>
            header.refreshTimerController = Part<TimerTMPController>(header.timerView.transform, "refreshTimer"));
        BlankAssets.RegisterPrefab<StoreMenuGridRowController>(row =>
        {
            row.gridLayout.constraintCount = 3;
            row.gridLayout.cellSize = new Vector2(200, 260);
        });
        BlankAssets.RegisterPrefab<StoreMenuDailyChestItemController>(tile => Tap(tile.gameObject).AddListener(tile.OnViewDetails));
        BlankAssets.RegisterPrefab<StoreMenuJewelPackItemController>(tile => Tap(tile.gameObject).AddListener(tile.OnPurchaseClicked));
        BlankAssets.RegisterPrefab<StoreItemContentsDialogController>(dialog =>
        {
            dialog.pointsBuyButton.onClick.AddListener(dialog.OnBuyClicked);
            dialog.iapBuyButton.onClick.AddListener(dialog.OnBuyClicked);
        });
        // The jewel and resource shortfalls' modal: its two looks, its store, purchase and close buttons.
        BlankAssets.RegisterPrefab<StoreModalController>(modal =>
        {
            modal.items = new[]
            {
                new StoreModalController.StoreModalItem { titleText = "Not Enough Jewels", messageText = "Visit the store for more jewels." },
                new StoreModalController.StoreModalItem { titleText = "Not Enough Resources", messageText = "Buy the missing resources with jewels?" },
            };
            modal.storeButton.onClick.AddListener(modal.OnStoreButtonClicked);
            modal.purchaseText.transform.SetParent(modal.purchaseButton.transform, false);
            modal.purchaseButton.onClick.AddListener(modal.OnPurchaseButtonClicked);
            Button(modal.transform, "closeButton", "Close").onClick.AddListener(modal.OnCloseButtonClicked);
        });
        // The reveal is tapped through, its rewards flying in and out in the prefab's times; its pool holds their icons.
        InventoryPrefabs();
        BlankAssets.RegisterPrefab<ChestRevealModalController>(modal =>
        {
            (modal.revealDuration, modal.nameRevealTime, modal.hideDuration, modal.nameHideTime) = (0.6f, 0.3f, 0.4f, 0.2f);
            modal.rewardAnimationPool.poolableObject = BlankAssets.Create<ChestRevealRewardController>("ChestRevealReward");
            Tap(modal.gameObject).AddListener(modal.RevealChestReward);
        });
        // The chest's animator: its Open clip and each bounce's clip call EmitReward on the chest as they play; once
        // opened it stays open.
        AnimationClip Emitting(string name, float length, float time)
        {
            var clip = new AnimationClip { name = name, length = length };
            clip.AddEvent(new AnimationEvent { functionName = "EmitReward", time = time });
            return clip;
        }
        var chest = new RuntimeAnimatorController()
            .AddState("chest_bounce", "", animator => animator.GetBool("Bounce"), Emitting("chest_bounce", 0.6f, 0.3f))
            .AddState("chest_opening", "", animator => animator.GetBool("Open"), Emitting("chest_opening", 1.2f, 0.8f))
            .AddState("chest_open", "", animator => animator.StateHistory.Contains("chest_opening"))
            .AddState("chest_closed", "", animator => true);
        BlankAssets.RegisterPrefab<ChestRevealAnimationHooks>(hooks => hooks.GetComponent<Animator>().runtimeAnimatorController = chest);
        // The treasure smith's city prefab (building 7) holds its controller and the effect it plays while a chest unlocks.
        BlankAssets.NamePrefab<TreasureSmithController>("CityBuilding_7_1");
        BlankAssets.RegisterPrefab<TreasureSmithController>(smith => Part<ParticleSystem>(smith.transform, "unlockingParticles").playOnAwake = false);
    }

    /// <summary>The inventory's rows (use, buy and use, none owned) and its modals (how many to use, how many to buy).</summary>
    static void InventoryPrefabs()
    {
        Back<InventoryDialogController>();
        // The shield and teleport tabs' headers (the shield's expiry, the teleport's way) take the height their layout sets.
        BlankAssets.RegisterPrefab<ShieldInventoryController>(tab => Height(tab.headerPrefab, 120f));
        BlankAssets.RegisterPrefab<TeleportInventoryController>(tab => Height(tab.headerPrefab, 120f));
        BlankAssets.RegisterPrefab<InventoryItemController>(row =>
        {
            foreach (var (button, label, action) in new (GameObject, string, UnityEngine.Events.UnityAction)[] { (row.useButton, "Use", row.Use), (row.buyAndUseButton, "Buy", row.Buy), (row.disabledUseButton, "None", row.NoneOwned) })
            {
                Tap(button).AddListener(action);
                Part<TMPro.TextMeshProUGUI>(button.transform, "label").text = label;
            }
        });
        BlankAssets.RegisterPrefab<InventoryStackModalController>(modal =>
        {
            modal.sliderMenu.decreaseButton.onClick.AddListener(modal.sliderMenu.OnDecreaseClicked);
            modal.sliderMenu.increaseButton.onClick.AddListener(modal.sliderMenu.OnIncreaseClicked);
            Button(modal.transform, "useButton", "Use").onClick.AddListener(modal.Use);
        });
        BlankAssets.RegisterPrefab<InventoryPointsPurchaseModalController>(modal =>
        {
            modal.decreaseSliderButton.onClick.AddListener(modal.OnDecrementClicked);
            modal.increaseSliderButton.onClick.AddListener(modal.OnIncrementClicked);
            Button(modal.transform, "buyButton", "Buy").onClick.AddListener(modal.Buy);
        });
    }

    /// <summary>A store tab that shows each section as one grid row of the tiles its pool holds.</summary>
    static void StoreGrid<T>(StoreMenuTabController tab, string reuseName) where T : Component
    {
        tab.useGrid = true;
        tab.rowPrefab = BlankAssets.Create<StoreMenuGridRowController>("StoreMenuGridRow");
        tab.AddTabView(tab.tableView.gameObject);
        if (tab.collectionReuseSources.Length == 0)
        {
            tab.collectionReuseSources = new[] { ReusePool<T>(tab.transform, reuseName) };
        }
    }

    /// <summary>A quest HUD speaking through its speech bubble: a tap on it and the bubble's collect button.</summary>
    static void QuestHud<T>() where T : BaseQuestHudController
    {
        BlankAssets.RegisterPrefab<T>(hud =>
        {
            Tap(hud.content).AddListener(hud.OnDisplayClicked);
            hud.speechBubbleController.collectButton.onClick.AddListener(hud.OnCollectClicked);
        });
    }

    /// <summary>The dialog's back button.</summary>
    static void Back<T>() where T : KrakenDialogController
    {
        BlankAssets.RegisterPrefab<T>(dialog => Tap(dialog.dialogBackButton).AddListener(dialog.OnBackButtonClicked));
    }

    /// <summary>The dialog's close button.</summary>
    static void Close<T>() where T : KrakenDialogController
    {
        BlankAssets.RegisterPrefab<T>(dialog => Button(dialog.transform, "closeButton", "Close").onClick.AddListener(dialog.OnCloseButtonClicked));
    }

    /// <summary>The click event of a part that the player taps as a whole (a button on it).</summary>
    static UnityEngine.Events.UnityEvent Tap(GameObject part)
    {
        return (part.GetComponent<UnityEngine.UI.Button>() ?? part.AddComponent<UnityEngine.UI.Button>()).onClick;
    }

    /// <summary>Tabs of one toggle group; a tab's table is its view, and a click on a tab tells the dialog.</summary>
    static void Tabs(UnityEngine.Events.UnityAction<bool> onClick, params TabController[] tabs)
    {
        var holder = tabs[0].transform.parent.gameObject;
        var group = holder.GetComponent<UnityEngine.UI.ToggleGroup>() ?? holder.AddComponent<UnityEngine.UI.ToggleGroup>();
        foreach (var tab in tabs)
        {
            tab.tab.group = group;
            tab.tab.onValueChanged.AddListener(onClick);
            if (tab is TableViewTabController table)
            {
                tab.AddTabView(table.tableView.gameObject);
            }
        }
    }

    /// <summary>A pool of blank items of T under the collection view, by the reuse name its data source asks for.</summary>
    static void Pool<T>(JALMELIO.UI.CollectionView view, string reuseName) where T : Component
    {
        if (!view.reuseSources.Exists(pool => pool != null && pool.reuseName == reuseName))
        {
            view.reuseSources.Add(ReusePool<T>(view.transform, reuseName));
        }
    }

    /// <summary>A reuse pool of blank items of T (a button each) under the parent, by its reuse name.</summary>
    static JALMELIO.UI.CollectionViewReusePool ReusePool<T>(Transform parent, string reuseName) where T : Component
    {
        var source = new GameObject(reuseName, typeof(RectTransform)).AddComponent<JALMELIO.UI.CollectionViewReusePool>();
        source.transform.SetParent(parent, false);
        source.reuseName = reuseName;
        source.objectPool = source.gameObject.AddComponent<ObjectPool>();
        var item = BlankAssets.Create<T>(reuseName);
        Tap(item.gameObject);
        source.objectPool.poolableObject = item.gameObject.AddComponent<PoolableObject>();
        return source;
    }

    /// <summary>
    /// The profile, the avatar chooser, the settings with their account rows, and the account dialogs: their
    /// buttons, and the parts that sit inside the containers the dialogs show or hide.
    /// </summary>
    static void ProfileAndSettingsPrefabs()
    {
        BlankAssets.RegisterPrefab<ProfileDialogController>(dialog =>
        {
            dialog.avatarButton.onClick.AddListener(dialog.OnAvatarClicked);
            dialog.blockButton.onClick.AddListener(dialog.OnBlockButtonClicked);
            dialog.allyOwnerButton.onClick.AddListener(dialog.OnAllyOwnerButtonClicked);
            Button(dialog.clanButtonContainer.transform, "clanButton", "Clan").onClick.AddListener(dialog.OnClanButtonClicked);
            dialog.hireButton.onClick.AddListener(dialog.OnHireButtonClicked);
            dialog.dropButton.onClick.AddListener(dialog.OnDropButtonClicked);
            dialog.rankButton.onClick.AddListener(dialog.OnRankButtonClicked);
            dialog.kickMemberButton.onClick.AddListener(dialog.OnKickMemberButtonClicked);
            dialog.hiredAlliesButton.onClick.AddListener(dialog.OnHiredAlliesButtonClicked);
            Button(dialog.forumButtonContainer.transform, "forumButton", "Forum").onClick.AddListener(dialog.OnForumButtonClicked);
            dialog.blockButtonText.transform.SetParent(dialog.blockButton.transform, false);
            Move(dialog.actionContainer, dialog.blockButton, dialog.kickMemberButton);
            Move(dialog.allyButtonContainer, dialog.hireButton, dialog.dropButton);
            Move(dialog.clanInfoContainer, dialog.rankButton, dialog.rankName);
            Move(dialog.allyInfoContainer, dialog.hiredAlliesButton, dialog.numOfHiredAllies, dialog.allyValue, dialog.allyOwnerButton, dialog.allyOwnerUserName, dialog.allyOwnerClanTag);
        });
        BlankAssets.RegisterPrefab<ProfileAvatarChooseModalController>(modal =>
        {
            Pool<ProfileAvatarItemController>(modal.avatarCollectionView, "ProfileAvatarItem");
            Button(modal.transform, "doneButton", "Done").onClick.AddListener(modal.OnDoneButtonClick);
        });
        // The confirmation's labels are its buttons' own.
        BlankAssets.RegisterPrefab<ConfirmationModalController>(modal =>
        {
            Tap(modal.continueButtonLabel.gameObject).AddListener(modal.OnContinueButtonClicked);
            Tap(modal.cancelButtonLabel.gameObject).AddListener(modal.OnCancelButtonClicked);
        });
        BlankAssets.RegisterPrefab<ActionMenuController>(menu =>
        {
            Button(menu.transform, "settingsButton", "Settings").onClick.AddListener(menu.OnSettingsButtonClick);
            Button(menu.transform, "reportsButton", "Reports").onClick.AddListener(menu.OnReportsButtonClick);
            Button(menu.transform, "alliesButton", "Allies").onClick.AddListener(menu.OnAlliesButtonClick);
            Button(menu.transform, "chestsButton", "Clan Chests").onClick.AddListener(menu.OnChestsButtonClick);
            Button(menu.transform, "timerQuestButton", "Timer Quests").onClick.AddListener(menu.OnTimerQuestButtonClick);
            Button(menu.transform, "dragonButton", "Dragons").onClick.AddListener(menu.OnDragonButtonClick);
            Button(menu.transform, "researchMenuButton", "Research").onClick.AddListener(menu.OnResearchButtonClick);
        });
        BlankAssets.RegisterPrefab<SettingsDialogController>(dialog =>
        {
            dialog.masterVolumeSlider.onValueChanged.AddListener(dialog.OnMasterVolumeAmountChanged);
            dialog.musicVolumeSlider.onValueChanged.AddListener(dialog.OnMusicVolumeAmountChanged);
            dialog.screenTimeoutToggle.onValueChanged.AddListener(dialog.OnScreenTimeoutToggled);
            dialog.notificationToggle.onValueChanged.AddListener(dialog.OnNotificationToggled);
            dialog.forumButton.onClick.AddListener(dialog.OnForumButtonClicked);
            Button(dialog.transform, "helpButton", "Help").onClick.AddListener(dialog.OnHelpButtonClicked);
            Button(dialog.debugButtonsContainer.transform, "resetButton", "Reset User").onClick.AddListener(dialog.ResetUser);
            Button(dialog.debugButtonsContainer.transform, "clearCacheButton", "Clear Cache").onClick.AddListener(dialog.ClearCache);
            // The account section: a row a service, each with the controller that signs in to it.
            var details = Part<SettingsAccountDetailsController>(dialog.transform, "accountDetails");
            var facebook = Row<FacebookLoginController>(details, Channel.FACEBOOK, "Link Facebook");
            facebook.loginButton.onClick.AddListener(facebook.AttemptLink);
            var google = Row<GooglePlayLoginController>(details, Channel.GPGS, "Link Google Play");
            google.loginButton.onClick.AddListener(google.AttemptLink);
            var jalmelio = Row<JalmelioIdLoginController>(details, Channel.JALMELIO, "Link JALMELIO ID");
            jalmelio.loginButton.onClick.AddListener(jalmelio.ShowLoginDialog);
            Button(jalmelio.transform, "registerButton", "Create JALMELIO ID").onClick.AddListener(() => jalmelio.ShowRegistrationDialog(false));
        });
        // The services a player without a game user on this device can log in with.
        BlankAssets.RegisterPrefab<LinkServiceSelectionDialogController>(dialog =>
        {
            var facebook = Part<FacebookLoginController>(dialog.transform, "facebook");
            Label(facebook.loginButton, "Facebook").onClick.AddListener(facebook.Login);
            var google = Part<GooglePlayLoginController>(dialog.transform, "googlePlay");
            Label(google.loginButton, "Google Play").onClick.AddListener(google.Login);
            Button(dialog.transform, "jalmelioIdButton", "JALMELIO ID").onClick.AddListener(dialog.OnJalmelioIdLoginClicked);
        });
        BlankAssets.RegisterPrefab<JalmelioIdLoginDialogController>(dialog =>
        {
            foreach (var field in new[] { dialog.email, dialog.password })
            {
                field.onValueChanged.AddListener(text => dialog.OnTextValueChanged());
                field.onEndEdit.AddListener(text => dialog.OnTextEditEnded());
            }
            dialog.submit.onClick.AddListener(dialog.OnLogin);
        });
        BlankAssets.RegisterPrefab<JalmelioIdRegisterDialogController>(dialog =>
        {
            foreach (var field in new[] { dialog.email, dialog.password, dialog.passwordConfirm })
            {
                field.onValueChanged.AddListener(text => dialog.OnTextValueChanged());
                field.onEndEdit.AddListener(text => dialog.OnTextEditEnded());
            }
            dialog.submit.onClick.AddListener(dialog.OnRegister);
        });
    }

    /// <summary>
    /// The city's characters as their prefabs hold them: the state machine that calls the controller (on the
    /// controller's own object, where its actions look for it), the animator controller whose states follow the
    /// parameters the code sets (the walking ones tagged "moving"), and the speeds.
    /// </summary>
    static void CharacterPrefabs()
    {
        BlankAssets.NamePrefab<VillagerController>("CityCharacter_Villager_Male");
        BlankAssets.NamePrefab<VillagerController>("CityCharacter_Villager_Female");
        BlankAssets.NamePrefab<BuilderController>("CityCharacter_Builder");
        var walking = new RuntimeAnimatorController()
            .AddState("run", "moving", animator => animator.GetBool("moving") && animator.GetBool("assigned"))
            .AddState("walk", "moving", animator => animator.GetBool("moving"))
            .AddState("work", "", animator => animator.GetBool("assigned"))
            .AddState("idle", "", animator => true);
        void Character(BaseCharacterController character)
        {
            if (character.fsm.gameObject == character.gameObject)
            {
                return;
            }
            Object.DestroyImmediate(character.fsm.gameObject);
            Object.DestroyImmediate(character.agent.gameObject);
            character.agent = character.gameObject.AddComponent<PolyNavAgent>();
            character.fsm = character.gameObject.AddComponent<PlayMakerFSM>();
            var fsm = character.fsm.Fsm;
            fsm.AddState("Idle", new CityCharacter.PlayIdleAction());
            fsm.AddState("Move", new CityCharacter.PlayMoveAction());
            fsm.AddState("Work", new CityCharacter.PlayWorkAction());
            fsm.AddState("ReturnFromWork", new CityCharacter.PlayReturnFromWorkAction());
            fsm.AddState("Flee", new CityCharacter.PlayFleeAction()).AddTransition("setAttackOver", "Idle");
            fsm.AddState("Disabled", new CityCharacter.PlayDisableAction()).AddTransition("setAttackOver", "Idle");
            foreach (var (name, state) in new[] { ("setIdle", "Idle"), ("endMove", "Idle"), ("startMove", "Move"), ("startWork", "Work"), ("endWork", "ReturnFromWork"), ("setUnderAttack", "Flee"), ("disable", "Disabled") })
            {
                fsm.AddGlobalTransition(name, state);
            }
            character.animator.runtimeAnimatorController = walking;
            character.moveSpeed = 1.5f;
        }
        BlankAssets.RegisterPrefab<VillagerController>(villager =>
        {
            Character(villager);
            villager.runMultiplier = 2f;
        });
        BlankAssets.RegisterPrefab<BuilderController>(builder =>
        {
            Character(builder);
            builder.runMultiplier = 2f;
            builder.minWorkTime = 2f;
            builder.maxWorkTime = 4f;
        });
        // A dragon enters from the screen's edge and loops over the city; sent to a land's battle it flies there and
        // attacks until it is called home or away.
        var flying = new RuntimeAnimatorController()
            .AddState("attack", "", animator => animator.GetBool("attacking"))
            .AddState("glide", "", animator => animator.GetBool("gliding"))
            .AddState("fly", "", animator => true);
        CityDragonAnimatorStateBehaviour Attacking(bool value) => new CityDragonAnimatorStateBehaviour { StateName = "attacking", StateValue = value };
        BlankAssets.RegisterPrefab<CityDragonController>(dragon =>
        {
            if (dragon.behaviour.gameObject == dragon.gameObject)
            {
                return;
            }
            Object.DestroyImmediate(dragon.behaviour.gameObject);
            dragon.behaviour = dragon.gameObject.AddComponent<PlayMakerFSM>();
            var fsm = dragon.behaviour.Fsm;
            fsm.AddState("Spawn", new CityDragonSpawnBehaviour { despawn = new HutongGames.PlayMaker.FsmBool { IsNone = true } }).AddTransition("FINISHED", "Wander");
            fsm.AddState("Wander", new CityDragonWanderBehaviour()).AddTransition("FINISHED", "Spawn");
            fsm.AddState("GoToTarget", new CityDragonGoToTargetBehaviour
            {
                spawnOffscreen = true, travelSpeed = 5f, startingAngle = 30f, angleIncrement = 20f, distanceToTarget = 1.5f, distanceToTargetVariance = 0.25f,
            }).AddTransition("FINISHED", "Attack");
            fsm.AddState("Attack", new CityDragonStandbyBehaviour(), Attacking(true));
            fsm.AddState("Return", Attacking(false)).AddTransition("FINISHED", "Wander");
            fsm.AddState("Leave", Attacking(false), new CityDragonSpawnBehaviour { despawn = true });
            foreach (var (name, state) in new[] { ("attack", "GoToTarget"), ("wander", "Return"), ("leave", "Leave") })
            {
                fsm.AddGlobalTransition(name, state);
            }
            dragon.animator.runtimeAnimatorController = flying;
        });
        RealmCharacterPrefabs();
    }

    /// <summary>
    /// The realm's characters as their prefabs and bundles hold them: a state machine on the character's object with a
    /// state of each of the controller's (its "TO_" events lead there) that plays the state's animation and tells the
    /// controller, and has it look for a foe, close in and fight each frame; the bundles' animator controllers, whose
    /// states follow the parameters.
    /// </summary>
    static void RealmCharacterPrefabs()
    {
        BlankAssets.RegisterAsset(name => new RuntimeAnimatorController { name = name }
            .AddState("death", "", animator => !animator.GetBool("alive"))
            .AddState("win", "", animator => animator.GetBool("win"))
            .AddState("attack", "", animator => animator.GetBool("attacking"))
            .AddState("walk", "moving", animator => animator.GetBool("moving"))
            .AddState("idle", "", animator => true));
        void Character(RealmCharacterController character)
        {
            if (character.fsm.gameObject == character.gameObject)
            {
                return;
            }
            Object.DestroyImmediate(character.fsm.gameObject);
            character.fsm = character.gameObject.AddComponent<PlayMakerFSM>();
            void Add(string state, params HutongGames.PlayMaker.FsmStateAction[] actions)
            {
                character.fsm.Fsm.AddState(state, actions.Append(new OnFsmStateChange()).ToArray());
                character.fsm.Fsm.AddGlobalTransition(RealmCharacterController.EVENT_PREFIX + state, state);
            }
            foreach (var state in "MarchIdle MarchArrived MarchEntered SiteHovering".Split(' '))
            {
                Add(state, new PlayIdleAction());
            }
            foreach (var state in "MarchMoving MarchArriving MarchEntering MarchReturning CombatDeploying".Split(' '))
            {
                Add(state, new PlayMoveAction());
            }
            Add("CombatTargeting", new PlayIdleAction(), new OnCharacterTargeting { everyFrame = true });
            Add("CombatRunning", new PlayMoveAction(), new OnCharacterRunning());
            Add("CombatAttacking", new PlayAttackAction(), new OnCharacterAttacking());
            Add("CombatCelebrating", new PlayWinAction());
            Add("CombatDead", new PlayDeathAction());
        }
        BlankAssets.RegisterPrefab<RealmCharacterController>(Character);
        BlankAssets.RegisterPrefab<RealmTroopController>(Character);
        BlankAssets.RegisterPrefab<RealmDragonController>(Character);
    }

    /// <summary>The height a row's layout element gives it.</summary>
    static void Height(Component row, float height)
    {
        (row.GetComponent<UnityEngine.UI.LayoutElement>() ?? row.gameObject.AddComponent<UnityEngine.UI.LayoutElement>()).preferredHeight = height;
    }

    /// <summary>A part of the prefab that no field names, found again in a copy of it.</summary>
    static T Part<T>(Transform parent, string name) where T : Component
    {
        var existing = parent.Find(name);
        return existing != null ? existing.GetComponent<T>() : BlankAssets.AddPart<T>(parent, name);
    }

    /// <summary>Puts the parts inside the container that shows or hides them.</summary>
    static void Move(GameObject container, params Component[] parts)
    {
        foreach (var part in parts)
        {
            part.transform.SetParent(container.transform, false);
        }
    }

    /// <summary>A button with its label.</summary>
    static UnityEngine.UI.Button Label(UnityEngine.UI.Button button, string label)
    {
        Part<TMPro.TextMeshProUGUI>(button.transform, "label").text = label;
        return button;
    }

    /// <summary>
    /// An account row of the settings: the service's sign-in controller, whose button shows the linked account's
    /// name or the text that asks to link it.
    /// </summary>
    static T Row<T>(SettingsAccountDetailsController details, Channel channel, string signInText) where T : BaseSocialLoginController
    {
        var row = Part<T>(details.transform, channel.ToString().ToLowerInvariant());
        if (!details.services.Any(service => service.channel == channel))
        {
            details.services = details.services.Append(new SettingsAccountDetailsController.Service
            {
                channel = channel,
                container = row.gameObject,
                iconButton = row.loginButton,
                textButton = row.loginButton,
                text = Part<TMPro.TextMeshProUGUI>(row.loginButton.transform, "label"),
                disclosureIcon = Part<UnityEngine.UI.Image>(row.transform, "disclosureIcon").gameObject,
                checkmarkIcon = Part<UnityEngine.UI.Image>(row.transform, "checkmarkIcon").gameObject,
                signInText = signInText,
            }).ToArray();
        }
        return row;
    }

    /// <summary>A labelled button child of the prefab, found again in a copy of it.</summary>
    static UnityEngine.UI.Button Button(Transform parent, string name, string label)
    {
        var existing = parent.Find(name);
        if (existing != null)
        {
            return existing.GetComponent<UnityEngine.UI.Button>();
        }
        var button = new GameObject(name, typeof(RectTransform)).AddComponent<UnityEngine.UI.Button>();
        button.transform.SetParent(parent, false);
        var text = new GameObject("label", typeof(RectTransform)).AddComponent<TMPro.TextMeshProUGUI>();
        text.transform.SetParent(button.transform, false);
        text.text = label;
        return button;
    }

    static T SlidingButton<T>(SlidingNotificationMenuController menu, string name, string label) where T : SlidingNotificationButtonController
    {
        var button = new GameObject(name, typeof(RectTransform)).AddComponent<T>();
        button.transform.SetParent(menu.buttonContainer, false);
        button.notificationMenuController = menu;
        var text = new GameObject("label", typeof(RectTransform)).AddComponent<TMPro.TextMeshProUGUI>();
        text.transform.SetParent(button.transform, false);
        text.text = label;
        if (button is SlidingNotificationRecoveryResourcesButtonController recovery)
        {
            Tap(button.gameObject).AddListener(recovery.OnClick);
        }
        return button;
    }

    static T Spawn<T>(string name) where T : Component
    {
        var copy = Object.Instantiate(BlankAssets.Create<T>(name));
        copy.name = name;
        return copy;
    }

    static void Splash(Scene scene)
    {
        // The application object outlives the splash scene (DontDestroyOnLoad), with the app-wide parts on it.
        // It reads its config in Awake, so the config is set before the object wakes.
        var application = new GameObject("KrakenApplication");
        application.SetActive(false);
        application.AddComponent<CoroutineRunner>();
        application.AddComponent<KrakenApplication>().config = config;
        // The app-store purchases go through the billing plug-in's controller, app-wide as the application.
        application.AddComponent<JALMELIO.IAP.BaseIAPController>();
        Spawn<StringContainerController>("StringContainer").transform.SetParent(application.transform);
        Spawn<AudioController>("AudioController").transform.SetParent(application.transform);
        application.SetActive(true);
        // Each scene holds the asset container that its views read; the one of a scene torn down gives way to the next.
        Spawn<AssetContainerController>("AssetContainer");
        Spawn<KrakenSplashScreenController>("SplashScreen");
        Spawn<LoginController>("Login");
    }

    static void MainScene(Scene scene)
    {
        var screen = Spawn<KrakenScreenController>("Screen");
        // The screen is the root canvas of the UI.
        screen.rootCanvas = screen.gameObject.AddComponent<Canvas>();
        // Each resource meter of the top HUD shows the resource it is named after.
        var topHud = screen.GetComponentInChildren<ResourceTopHudController>(true);
        if (topHud != null)
        {
            topHud.foodMeter.resourceType = ResourceType.FOOD;
            topHud.goldMeter.resourceType = ResourceType.GOLD;
            topHud.stoneMeter.resourceType = ResourceType.STONE;
        }
        // The city's context menu and a building's collect menu are saved hidden; the context menu opens over a
        // tapped land, a world-space canvas in the city's units (a hundredth of its pixels).
        screen.cityMenu.gameObject.SetActive(false);
        screen.cityMenu.transform.localScale = Vector3.one * 0.01f;
        screen.creationMenu.gameObject.SetActive(false);
        // The no-connection overlay's texts, as its prefab sets them.
        var overlay = screen.noInternetConnectionOverlayController;
        if (overlay != null)
        {
            overlay.internetConfig.title = "No Internet Connection";
            overlay.internetConfig.message = "Check your connection. The game carries on when it is back.";
            overlay.subscriptionConfig.title = "Connection Lost";
            overlay.subscriptionConfig.message = "Reconnecting to the server...";
        }
        // The quest HUDs on the screen: the story quests' (with the factory of its drivers), the city goal's and the competitions'.
        var storyHud = Spawn<StoryQuestHudController>("StoryQuestHud");
        storyHud.gameObject.AddComponent<StoryQuestDriverFactory>();
        storyHud.transform.SetParent(screen.transform, false);
        Spawn<CityGoalHUDController>("CityGoalHud").transform.SetParent(screen.transform, false);
        var eventHud = Spawn<EventQuestHudController>("EventQuestHud");
        var competitions = eventHud.gameObject.AddComponent<EventQuestCompetitionDriverFactory>();
        competitions.beginningWarningTime = competitions.endingWarningTime = 3600; // a warning an hour ahead
        eventHud.transform.SetParent(screen.transform, false);
        // The bottom HUD's troop activity button opens the rallies.
        Tap(screen.bottomHud.troopActivityButton.gameObject).AddListener(screen.bottomHud.troopActivityButton.OnClick);
        // Its realm button goes to the realm, or back to the city.
        screen.bottomHud.realmMenuButton.button.onClick.AddListener(screen.bottomHud.realmMenuButton.OnClick);
        // The chat bar sits on the bottom HUD.
        Spawn<ChatBarController>("ChatBar").transform.SetParent(screen.bottomHud.transform, false);
        // A tap on the conversation overlay goes to the next line.
        var conversations = screen.conversationOverlayController;
        Button(conversations.transform, "nextButton", "Next").onClick.AddListener(conversations.OnNextClicked);
        // The realm menu's rows, as its prefab holds them.
        var menu = screen.realmContextControl;
        T Row<T>(Transform parent, string name) where T : Component
        {
            var row = Spawn<T>(name);
            row.transform.SetParent(parent, false);
            return row;
        }
        menu.contextMenuItems = new RealmContextControlItemController[]
        {
            Row<RealmContextControlHeaderController>(menu.contextMenuHeader, "header"),
            Row<RealmContextControlCoordinateItemController>(menu.contextMenuBody, "coordinate"),
            Row<RealmContextControlMarchDetailItemController>(menu.contextMenuBody, "marchDetail"),
            Row<RealmContextControlSiteButtonItemController>(menu.contextMenuBody, "siteButtons"),
            Row<RealmContextControlMarchButtonItemController>(menu.contextMenuBody, "marchButtons"),
        };
        // The menu is saved shown, so that it and its rows wake with the screen, which hides it until a place is tapped.
        // The realm discovery's icons (placeholder art): the pins' kinds and a march (the fifth); a combat and a gathering.
        screen.realmDiscovery.otherIcons = Enumerable.Range(0, 5).Select(i => BlankAssets.Create<Sprite>("otherIcon" + i)).ToArray();
        screen.realmDiscovery.activityIcons = new[] { BlankAssets.Create<Sprite>("combatIcon"), BlankAssets.Create<Sprite>("gatheringIcon") };
        // The realm's pin bar (the centre's coordinate, the pins and the coordinate search) is a part of the screen.
        Spawn<PinBarController>("PinBar").transform.SetParent(screen.transform, false);
        Spawn<BackgroundAudioStateController>("BackgroundAudioState");
        Spawn<BackgroundAudioSequenceController>("BackgroundAudioSequence");
        Spawn<TutorialController>("Tutorial");
        Spawn<PollController>("PollController");
        Spawn<SubscriptionController>("SubscriptionController");
        Spawn<TimerTrackingController>("TimerTracking");
        Spawn<ResourceUpdateController>("ResourceUpdate");
        // The camera that renders 3D previews (a building in a list or an alert) onto the UI.
        Spawn<UIProjectionCameraController>("UIProjectionCamera");
        Spawn<SharedUIPoolSingleton>("SharedUIPools");
        // The loading text and bar are parts of the transition overlay, shown while it is.
        var navigation = Spawn<NavigationController>("Navigation");
        navigation.loadingMessage.transform.SetParent(navigation.transitionOverlay.transform, false);
        navigation.progressBar.transform.SetParent(navigation.transitionOverlay.transform, false);
        // Its realm camera is left unassigned: the realm scene's camera tells it its own.
        Object.DestroyImmediate(navigation.realmCameraController.gameObject);
        navigation.realmCameraController = null;
        // The bottom HUD follows the tutorial's locks; the frame-time metrics watch the scene once it is there.
        screen.GetComponentInChildren<BottomHudController>(true)?.gameObject.AddComponent<TutorialUIRoot>();
        Spawn<Metrics.FPSMetricsController>("FPSMetrics");
        // The scene's asset container, the last of its objects to go when the scene is torn down.
        Spawn<AssetContainerController>("AssetContainer");
    }

    static void City(Scene scene)
    {
        var loading = Spawn<CityLoadingController>("CityLoading");
        loading.gameObject.tag = "SceneLoadingController";
        Spawn<PolyNav2D>("PolyNav");
        // The layout is the one the loading controller shows and hides with the city.
        Object.DestroyImmediate(loading.cityLayout);
        var layout = Spawn<CityLayoutController>("CityLayout");
        loading.cityLayout = layout.gameObject;
        // The village's characters come from the city characters' bundle; the villagers start south of the town
        // hall, the builder beside them.
        var village = Spawn<VillageController>("Village");
        village.villagerPrefabName = "Villager";
        village.builderPrefabName = "Builder";
        var villagers = new GameObject("villagerSpawnPoint").transform;
        villagers.SetParent(village.transform, false);
        villagers.position = new Vector3(0f, -2f, 0f);
        village.spawnPoints = new[] { new VillageController.VillagerSpawnPoint { point = villagers } };
        village.builderSpawnPoint.position = new Vector3(2f, -2f, 0f);
        // The player's dragons fly between waypoints over the city.
        var dragons = Spawn<CityDragonsController>("CityDragons");
        dragons.wanderWaypoints = new[] { new Vector3(-6f, 2f, 0f), new Vector3(6f, 2f, 0f), new Vector3(0f, -6f, 0f) }.Select(point =>
        {
            var waypoint = new GameObject("waypoint").transform;
            waypoint.SetParent(dragons.transform, false);
            waypoint.localPosition = point;
            return waypoint;
        }).ToArray();
        // The land prefab as its file holds it: a box to tap, the land's controller, the spot its building stands on.
        var land = new GameObject("landPrefab");
        land.SetActive(false);
        land.AddComponent<BoxCollider2D>().size = new Vector2(CityLayoutController.LAND_SIZE, CityLayoutController.LAND_SIZE);
        Object.Destroy(layout.landPrefab.gameObject);
        layout.landPrefab = land.AddComponent<CityLayoutLandController>();
        layout.landPrefab.buildingLocation = new GameObject("buildingLocation").transform;
        layout.landPrefab.buildingLocation.SetParent(land.transform, false);
        // The input controller turns touches into taps on what the scene's one city camera (a perspective camera)
        // shows; the camera's pan bounds take no taps.
        var input = Spawn<CityInputController>("CityInput");
        var camera = Spawn<CityCameraController>("CityCamera");
        camera.cityCamera.orthographic = false;
        camera.cityCamera.tag = "MainCamera";
        Object.Destroy(layout.cityCamera.gameObject);
        Object.Destroy(input.cityCamera.gameObject);
        layout.cityCamera = input.cityCamera = camera;
        layout.cameraConstraints.panConstraints.gameObject.layer = 2;
        // The camera pans over the city's grid of lands, from its first row down to its third (lands 1 to 15).
        layout.cameraConstraints.panConstraints.size = new Vector2(4 * CityLayoutController.LAND_SIZE, 2 * CityLayoutController.LAND_SIZE);
        layout.cameraConstraints.panConstraints.offset = new Vector2(0f, -CityLayoutController.LAND_SIZE);
    }

    static void Realm(Scene scene)
    {
        // The scene's realm objects share one camera and one range; the layout is the scene's loading controller, a
        // root object. The camera is saved active: it is the navigation's realm camera once the scene is loaded.
        var realm = Spawn<RealmController>("Realm");
        var layout = realm.layoutController;
        var props = realm.propLayoutController;
        foreach (var copy in new Component[] { layout.cameraController, layout.rangeController, props.cameraController, props.rangeController, realm.rangeController.cameraController })
        {
            Object.DestroyImmediate(copy.gameObject);
        }
        layout.cameraController = props.cameraController = realm.rangeController.cameraController = realm.cameraController;
        layout.rangeController = props.rangeController = realm.rangeController;
        layout.transform.SetParent(null, false);
        layout.gameObject.tag = "SceneLoadingController";
        realm.gameObject.AddComponent<RealmInputController>().realmCamera = realm.cameraController;
        // The combat and gathering pools copy the scene's activity prefabs.
        realm.combatPool.poolableObject = realm.combatActivityPrefab;
        realm.gatheringPool.poolableObject = realm.gatheringActivityPrefab;
    }
}

/// <summary>
/// The tray's show, hide and redraw clips end with an animation event that completes its transition. No clip plays
/// here: a change of the panel animator's visibility, or a redraw, ends its clip at the next frame.
/// </summary>
public class TrayClipEvents : MonoBehaviour
{
    public DialogTrayStateController tray;
    bool visible;
    int redraws;

    void Update()
    {
        var animator = tray.contextPanelAnimator;
        var redrawn = animator.TriggerHistory.Count(trigger => trigger == "Redraw");
        if (animator.GetBool("Visible") != visible || redrawn != redraws)
        {
            visible = animator.GetBool("Visible");
            redraws = redrawn;
            tray.ExecuteTransition();
        }
    }
}
