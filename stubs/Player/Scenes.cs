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
        BlankAssets.RegisterPrefab<ClanJoinDialogController>(dialog => Button(dialog.transform, "searchButton", "Search").onClick.AddListener(dialog.OnSearchButtonClicked));
        BlankAssets.RegisterPrefab<ClanSummaryViewController>(cell =>
        {
            Clicks(cell.joinButton).AddListener(cell.RequestJoinGroup);
            Clicks(cell.applyButton).AddListener(cell.RequestJoinGroup);
            Clicks(cell.viewButton).AddListener(cell.ViewGroup);
        });
        BlankAssets.RegisterPrefab<ClanMemberViewController>(cell => Clicks(cell.memberName.gameObject).AddListener(cell.ViewGroupMember));
        BlankAssets.RegisterPrefab<ClanGoToJoinRequestsViewController>(cell => Clicks(cell.pendingRequestsButton).AddListener(cell.GoToJoinRequests));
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
        BlankAssets.RegisterPrefab<ClanChestViewController>(cell => Clicks(cell.chestButton.gameObject).AddListener(cell.CollectClanChest));
        // The chest list's rows take their heights from their layout elements, which the prefab file sets.
        BlankAssets.RegisterPrefab<ClanChestDialogController>(dialog =>
        {
            foreach (var row in new Component[] { dialog.statsControllerPrefab, dialog.monsterSlayerHeaderPrefab, dialog.chestControllerPrefab })
            {
                (row.GetComponent<UnityEngine.UI.LayoutElement>() ?? row.gameObject.AddComponent<UnityEngine.UI.LayoutElement>()).preferredHeight = 100f;
            }
        });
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

    /// <summary>The click event of the object's button, which the object gets if it has none.</summary>
    static UnityEngine.Events.UnityEvent Clicks(GameObject target)
    {
        return (target.GetComponent<UnityEngine.UI.Button>() ?? target.AddComponent<UnityEngine.UI.Button>()).onClick;
    }

    /// <summary>A pool of blank items of T under the collection view, by the reuse name its data source asks for.</summary>
    static void Pool<T>(JALMELIO.UI.CollectionView view, string reuseName) where T : Component
    {
        if (view.reuseSources.Exists(pool => pool != null && pool.reuseName == reuseName))
        {
            return;
        }
        var source = new GameObject(reuseName, typeof(RectTransform)).AddComponent<JALMELIO.UI.CollectionViewReusePool>();
        source.transform.SetParent(view.transform, false);
        source.reuseName = reuseName;
        source.objectPool = source.gameObject.AddComponent<ObjectPool>();
        var item = BlankAssets.Create<T>(reuseName);
        item.gameObject.AddComponent<UnityEngine.UI.Button>();
        source.objectPool.poolableObject = item.gameObject.AddComponent<PoolableObject>();
        view.reuseSources.Add(source);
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
