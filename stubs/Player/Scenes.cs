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

    static T Part<T>(Transform parent, string name) where T : Component
    {
        var part = Spawn<T>(name);
        part.transform.SetParent(parent, false);
        return part;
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
        // The realm menu's rows, as its prefab holds them.
        var menu = screen.realmContextControl;
        menu.contextMenuItems = new RealmContextControlItemController[]
        {
            Part<RealmContextControlHeaderController>(menu.contextMenuHeader, "header"),
            Part<RealmContextControlCoordinateItemController>(menu.contextMenuBody, "coordinate"),
            Part<RealmContextControlMarchDetailItemController>(menu.contextMenuBody, "marchDetail"),
            Part<RealmContextControlSiteButtonItemController>(menu.contextMenuBody, "siteButtons"),
            Part<RealmContextControlMarchButtonItemController>(menu.contextMenuBody, "marchButtons"),
        };
        // The realm discovery's icon for a pin (placeholder art).
        screen.realmDiscovery.otherIcons = new[] { BlankAssets.Create<Sprite>("pinIcon") };
        // The realm's pin bar (the centre's coordinate, the pins and the coordinate search) is a part of the screen.
        Spawn<PinBarController>("PinBar").transform.SetParent(screen.transform, false);
        Spawn<BackgroundAudioStateController>("BackgroundAudioState");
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
        // The layout is the one the loading controller shows and hides with the city.
        Object.DestroyImmediate(loading.cityLayout);
        loading.cityLayout = Spawn<CityLayoutController>("CityLayout").gameObject;
        Spawn<VillageController>("Village");
    }

    static void Realm(Scene scene)
    {
        // The scene's realm objects share one camera and one range; the layout is the scene's loading controller, a
        // root object. The camera waits inactive until the realm is entered.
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
        realm.cameraController.gameObject.SetActive(false);
        realm.gameObject.AddComponent<RealmInputController>().realmCamera = realm.cameraController;
    }
}
