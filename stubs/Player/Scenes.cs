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
        BlankAssets.RegisterPrefab<BuildingListDialogItemController>(item =>
        {
            item.buildButton.onClick.AddListener(item.Build);
            item.infoButton.onClick.AddListener(item.Info);
        });
        BlankAssets.RegisterPrefab<BuildingActionDialogController>(dialog =>
        {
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
        });
        BlankAssets.RegisterPrefab<CityDefenceDialogController>(dialog => Button(dialog.transform, "confirmButton", "Confirm").onClick.AddListener(dialog.OnConfirmButtonClicked));
        BlankAssets.RegisterPrefab<SlidingNotificationRecoveryResourcesButtonController>(button => Button(button.transform, "button", "Resource Chest").onClick.AddListener(button.OnClick));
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
        BlankAssets.RegisterPrefab<SpeedupModalController>(modal => Button(modal.transform, "closeButton", "Close").onClick.AddListener(modal.OnCloseButtonClicked));
        BlankAssets.RegisterPrefab<AlertModalController>(modal =>
        {
            var button = Button(modal.transform, "continueButton", "");
            modal.buttonLabel.transform.SetParent(button.transform, false);
            button.onClick.AddListener(modal.OnContinueButtonClicked);
        });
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
        // The city's context menu and a building's collect menu are saved hidden; the context menu opens over a
        // tapped land, a world-space canvas in the city's units (a hundredth of its pixels).
        screen.cityMenu.gameObject.SetActive(false);
        screen.cityMenu.transform.localScale = Vector3.one * 0.01f;
        screen.creationMenu.gameObject.SetActive(false);
        // The bottom bar's sliding notifications: the recovery resources' button and the slot it slides out to.
        var notifications = screen.bottomHud.notificationMenuController;
        var recovery = Spawn<SlidingNotificationRecoveryResourcesButtonController>("recoveryResourcesButton");
        recovery.transform.SetParent(notifications.buttonContainer, false);
        recovery.notificationMenuController = notifications;
        notifications.buttons = new SlidingNotificationButtonController[] { recovery };
        notifications.buttonPositions = new[] { new GameObject("slot", typeof(RectTransform)).GetComponent<RectTransform>() };
        notifications.buttonPositions[0].SetParent(notifications.transform, false);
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
        // The camera that renders 3D previews (a building in a list) onto the UI.
        Spawn<UIProjectionCameraController>("UIProjectionCamera");
        Spawn<SharedUIPoolSingleton>("SharedUIPools");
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
        var layout = Spawn<CityLayoutController>("CityLayout");
        Spawn<VillageController>("Village");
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
    }

    static void Realm(Scene scene)
    {
        Spawn<RealmController>("Realm");
    }
}
