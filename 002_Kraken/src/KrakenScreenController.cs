using System.Collections.Generic;
using JALMELIO.Observation;
using JALMELIO.UI;
using UnityEngine;

/// <summary>
/// The main game screen: the view stacks of the base plus the HUD pieces, overlays and context
/// menus that the city and realm use. The top menu's hud configuration decides which HUD bars are
/// shown; observers of hudConfigurationChanged hear each change.
/// </summary>
public class KrakenScreenController : BaseKrakenScreenController
{
    static KrakenScreenController instance;

    /// <summary>
    /// Set when the screen wakes; read before that (by a view waking first), the loaded screen is looked up.
    /// </summary>
    public static KrakenScreenController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<KrakenScreenController>();
            }
            return instance;
        }
        private set { instance = value; }
    }

    [Header("Canvas")]
    public Canvas rootCanvas;

    [Header("HUD")]
    public TopHudController topHud;
    public BottomHudController bottomHud;
    public HudMaterialController hudMaterialController;
    public AttackIndicatorController attackIndicator;
    public RewardBurstingCollectingAnimationController rewardBurstingController;

    [Header("Context Menus")]
    public CityContextControlController cityMenu;
    public CityCreationControlController creationMenu;
    public RealmContextControlController realmContextControl;

    [Header("Realm")]
    public RealmDiscoveryController realmDiscovery;
    public RealmLoadingIndicatorController realmLoadingIndicator;

    [Header("Overlays")]
    public KrakenToastOverlayController toastOverlay;
    public ConversationOverlayController conversationOverlayController;
    public NoInternetConnectionOverlayController noInternetConnectionOverlayController;
    public List<AbstractViewController> overlays = new List<AbstractViewController>();

    /// <summary>
    /// Notified when the shown HUD bars change.
    /// </summary>
    public readonly SimpleObservable hudConfigurationChanged = new SimpleObservable();

    private bool topHudShown = true;
    private bool bottomHudShown = true;

    #region Lifecycle

    protected override void Awake()
    {
        Instance = this;
        base.Awake();

        // HUD pieces placed on the screen belong to it, as views made from prefabs do.
        foreach (AbstractViewController view in GetComponentsInChildren<AbstractViewController>(true))
        {
            if (view.parentScreenController == null)
            {
                view.parentScreenController = this;
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        // The realm menu woke with the screen; it shows only for a tapped place.
        HideRealmMenu();
    }

    protected override void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        base.OnDestroy();
    }

    #endregion

    #region Overlays

    /// <summary>
    /// The overlay of type T: one listed in overlays, else the first found under the screen.
    /// </summary>
    public T GetOverlay<T>() where T : Component
    {
        foreach (AbstractViewController overlay in overlays)
        {
            T found = overlay as T;
            if (found != null)
            {
                return found;
            }
        }
        if (conversationOverlayController is T)
        {
            return conversationOverlayController as T;
        }
        return GetComponentInChildren<T>(true);
    }

    #endregion

    #region City Menus

    /// <summary>
    /// Shows the context menu of a land at the given point; a land id of zero or less closes it.
    /// </summary>
    public void UpdateCityMenu(int landId, Transform attachmentPoint)
    {
        if (cityMenu == null)
        {
            return;
        }
        if (landId > 0)
        {
            // Enabled first so the menu observes the new land when its setup switches lands.
            cityMenu.gameObject.SetActive(true);
            cityMenu.Setup(landId, attachmentPoint);
        }
        else
        {
            cityMenu.Setup(landId, attachmentPoint);
            cityMenu.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the creation menu of a land; the menu hides itself for an id of zero or less.
    /// </summary>
    public void UpdateCreationMenu(int landId)
    {
        if (creationMenu != null)
        {
            creationMenu.Setup(landId);
        }
    }

    #endregion

    #region Realm Menu

    public void ShowRealmMenu(Site site, bool centerCamera = true)
    {
        if (centerCamera && site != null)
        {
            NavigationController navigation = SingletonBehaviour<NavigationController>.Instance;
            if (navigation != null && navigation.inRealmView)
            {
                navigation.realmCameraController.CenterAt(site, RealmHelper.OBJECT_ONSCREEN_OFFSET, true, null, null);
            }
        }
        // A monster and a reward node show their previews, which hold their marches; the menu's site buttons are a city's.
        if (site != null && site.siteType == SiteType.WORLD_PVE)
        {
            ShowDialog<PvePreviewDialogController>(PvePreviewDialogController.Mode.SITE, site);
            return;
        }
        if (site != null && site.siteType == SiteType.RESOURCE_NODE)
        {
            ShowDialog<RewardNodePreviewDialogController>(site);
            return;
        }
        OpenRealmMenu(site, null, null);
    }

    /// <summary>
    /// The menu follows the march itself; the flag is kept for the callers' symmetry with sites.
    /// </summary>
    public void ShowRealmMenu(March march, bool centerCamera = true)
    {
        OpenRealmMenu(null, march, null);
    }

    public void ShowRealmMenu(RealmLayoutTileController tile)
    {
        OpenRealmMenu(null, null, tile);
    }

    public void HideRealmMenu()
    {
        if (realmContextControl != null && realmContextControl.gameObject.activeSelf)
        {
            realmContextControl.gameObject.SetActive(false);
        }
    }

    private void OpenRealmMenu(Site site, March march, RealmLayoutTileController tile)
    {
        if (realmContextControl == null)
        {
            return;
        }
        // A menu open for another object closes first, dropping that object's observers; the menu holds the new
        // selection before it is enabled, so the observers it registers then follow that site or march.
        HideRealmMenu();
        realmContextControl.Show(site, march, tile);
        realmContextControl.gameObject.SetActive(true);
        realmContextControl.transform.SetAsLastSibling();
    }

    #endregion

    #region HUD

    protected override void OnMenuStackChanged()
    {
        base.OnMenuStackChanged();

        bool showTop = true;
        bool showBottom = true;
        AbstractMenuController menu = TopMenu;
        if (menu != null && menu.overrideHudConfiguration && menu.hudConfiguration != null)
        {
            showTop = menu.hudConfiguration.topHud || menu.hudConfiguration.resourceTopHud;
            showBottom = menu.hudConfiguration.bottomHud;
        }

        if (showTop == topHudShown && showBottom == bottomHudShown)
        {
            return;
        }
        topHudShown = showTop;
        bottomHudShown = showBottom;
        if (topHud != null)
        {
            topHud.gameObject.SetActive(showTop);
        }
        if (bottomHud != null)
        {
            bottomHud.gameObject.SetActive(showBottom);
        }
        hudConfigurationChanged.NotifyObservers();
    }

    /// <summary>
    /// The part of the screen left free by the shown HUD bars, as a viewport rect for the camera.
    /// Returns false when no bar is shown or the canvas size is unknown.
    /// </summary>
    public bool GetHudViewRect(Camera camera, out Rect rect)
    {
        rect = new Rect(0f, 0f, 1f, 1f);
        RectTransform canvasTransform = rootCanvas != null ? rootCanvas.transform as RectTransform : null;
        if (camera == null || canvasTransform == null || canvasTransform.rect.height <= 0f)
        {
            return false;
        }

        float canvasHeight = canvasTransform.rect.height;
        float top = BarHeight(topHud, topHudShown) / canvasHeight;
        float bottom = BarHeight(bottomHud, bottomHudShown) / canvasHeight;
        if (top <= 0f && bottom <= 0f)
        {
            return false;
        }

        rect = new Rect(0f, bottom, 1f, Mathf.Max(0f, 1f - top - bottom));
        return true;
    }

    private static float BarHeight(Component bar, bool shown)
    {
        if (!shown || bar == null || !bar.gameObject.activeInHierarchy)
        {
            return 0f;
        }
        RectTransform barTransform = bar.transform as RectTransform;
        return barTransform != null ? barTransform.rect.height : 0f;
    }

    #endregion
}
