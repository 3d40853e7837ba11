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
            modal.continueButtonLabel.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(modal.OnContinueButtonClicked);
            modal.cancelButtonLabel.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(modal.OnCancelButtonClicked);
        });
        BlankAssets.RegisterPrefab<ActionMenuController>(menu => Button(menu.transform, "settingsButton", "Settings").onClick.AddListener(menu.OnSettingsButtonClick));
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

    /// <summary>A collection view's pool of items for a reuse name, found again in a copy of the prefab.</summary>
    static void Pool<T>(JALMELIO.UI.CollectionView view, string reuseName) where T : Component
    {
        if (view.reuseSources.Exists(source => source != null && source.reuseName == reuseName))
        {
            return;
        }
        var pool = new GameObject(reuseName + "Pool", typeof(RectTransform)).AddComponent<ObjectPool>();
        pool.transform.SetParent(view.transform, false);
        var item = BlankAssets.Create<T>(reuseName).gameObject;
        pool.poolableObject = item.AddComponent<BasePoolableObject>();
        var reuse = pool.gameObject.AddComponent<JALMELIO.UI.CollectionViewReusePool>();
        reuse.reuseName = reuseName;
        reuse.objectPool = pool;
        view.reuseSources.Add(reuse);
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
        Spawn<StringContainerController>("StringContainer").transform.SetParent(application.transform);
        Spawn<AssetContainerController>("AssetContainer").transform.SetParent(application.transform);
        Spawn<AudioController>("AudioController").transform.SetParent(application.transform);
        application.SetActive(true);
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
        // The no-connection overlay's texts, as its prefab sets them.
        var overlay = screen.noInternetConnectionOverlayController;
        if (overlay != null)
        {
            overlay.internetConfig.title = "No Internet Connection";
            overlay.internetConfig.message = "Check your connection. The game carries on when it is back.";
            overlay.subscriptionConfig.title = "Connection Lost";
            overlay.subscriptionConfig.message = "Reconnecting to the server...";
        }
        Spawn<TutorialController>("Tutorial");
        Spawn<PollController>("PollController");
        Spawn<SubscriptionController>("SubscriptionController");
        Spawn<TimerTrackingController>("TimerTracking");
        Spawn<ResourceUpdateController>("ResourceUpdate");
        // The loading text and bar are parts of the transition overlay, shown while it is.
        var navigation = Spawn<NavigationController>("Navigation");
        navigation.loadingMessage.transform.SetParent(navigation.transitionOverlay.transform, false);
        navigation.progressBar.transform.SetParent(navigation.transitionOverlay.transform, false);
    }

    static void City(Scene scene)
    {
        var loading = Spawn<CityLoadingController>("CityLoading");
        loading.gameObject.tag = "SceneLoadingController";
        Spawn<PolyNav2D>("PolyNav");
        Spawn<CityLayoutController>("CityLayout");
        Spawn<VillageController>("Village");
    }

    static void Realm(Scene scene)
    {
        Spawn<RealmController>("Realm");
    }
}
