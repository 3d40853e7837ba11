/*
 * Drives the realm context menu for one selection: a site, a march or a bare tile. Show stores the
 * selection and either makes the camera follow a march or highlights the selected coordinate.
 * RefreshContextMenu then lets every item set itself up from this controller and shrinks the menu
 * by the height of the items that hide. While enabled the controller observes the selected site
 * and march keys and the group info. On updates it refreshes, switches the observed site when a
 * march arrives, or closes the menu.
 */
using System.Collections.Generic;
using JALMELIO.Observation;
using JALMELIO.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using JALMELIO.Extension;
using JALMELIO;
using TMPro;

public class RealmContextControlController : AbstractViewController
{

    public Site site { get; private set; }

    public March march { get; private set; }

    public RealmLayoutTileController tile { get; private set; }

    /// <summary>
    /// A site takes priority over a march; a bare tile has no context object, so this returns null
    /// for it.
    /// </summary>
    public RealmObject contextObject
    {
        get
        {
            if (site != null)
                return site;
            if (march != null)
                return march;
            return null;
        }
    }

    /// <summary>
    /// Falls back from the object's name to the tile's display name, then to an empty string when
    /// nothing is selected.
    /// </summary>
    public string contextName
    {
        get
        {
            var obj = contextObject;
            if (obj != null)
                return obj.name;
            if (tile != null)
                return tile.displayName;
            return string.Empty;
        }
    }

    /// <summary>
    /// Uses the same priority as contextObject, then the tile. For a march it reads
    /// CurrentCoordinate rather than the source or destination.
    /// </summary>
    public RealmCoordinate contextCoordinate
    {
        get
        {
            if (site != null)
                return site.Coordinate;
            if (march != null)
                return march.CurrentCoordinate;
            if (tile != null)
                return tile.coordinate;
            return RealmCoordinate.Empty;
        }
    }

    /// <summary>
    /// Reference canvas height; Awake scales the menu by the actual canvas height divided by this
    /// value.
    /// </summary>
    private static float DESIGN_CANVAS_HEIGHT = 1136f;

    [Header("Context Menu")]
    public RectTransform contextMenu;
    /// <summary>
    /// Menu height captured in Awake before any item hides. RefreshContextMenu subtracts from this
    /// value rather than the current height, so repeated refreshes don't keep shrinking the menu.
    /// </summary>
    private float contextMenuFullHeight;
    public RectTransform contextMenuHeader;
    public RectTransform contextMenuBody;
    /// <summary>
    /// Body offset captured in Awake, the base to which the header's height difference is added.
    /// </summary>
    private float contextMenuBodyAnchoredPosY;
    public RealmContextControlItemController[] contextMenuItems;

    protected override void Awake()
    {
        base.Awake();

        // Both values must be read before the first refresh changes sizeDelta and
        // anchoredPosition.
        this.contextMenuFullHeight = contextMenu.rect.height;
        this.contextMenuBodyAnchoredPosY = contextMenuBody.anchoredPosition.y;

        RectTransform canvasTransform = KrakenScreenController.Instance.rootCanvas.transform as RectTransform;
        // For example, a canvas 852 units tall gives a ratio of 0.75, applied on all three axes.
        float scaleRatio = canvasTransform.rect.height / DESIGN_CANVAS_HEIGHT;
        contextMenu.transform.localScale = new Vector3(scaleRatio, scaleRatio, scaleRatio);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        ObserveModel();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (SingletonBehaviour<RealmController>.Instance != null)
        {
            // If no RealmController instance exists, no selection is hidden.
            SingletonBehaviour<RealmController>.Instance.layoutController.HideSelection();
        }
        // Must run before the fields are cleared, because it reads site and march to find the keys
        // to stop observing.
        RemoveModelObservation();

        site = null;
        march = null;
        tile = null;
        AssetStore.Instance.ClearQueriedAssets(this);
    }

    public override void OnBack()
    {
        KrakenScreenController.Instance.HideRealmMenu();
    }

    /// <summary>
    /// Show runs before the menu is enabled, so the observers registered in OnEnable use this
    /// selection.
    /// </summary>
    public void Show(Site site, March march, RealmLayoutTileController tile)
    {
        this.site = site;
        this.march = march;
        this.tile = tile;

        if (march != null)
        {
            if (SingletonBehaviour<NavigationController>.Instance.inRealmView)
            {
                var cameraController = SingletonBehaviour<NavigationController>.Instance.realmCameraController;
                // Only a march makes the camera follow; a site or tile gets a selection highlight
                // instead.
                cameraController.FollowMarch(march, RealmHelper.OBJECT_ONSCREEN_OFFSET);
            }
        }
        else
        {
            if (SingletonBehaviour<RealmController>.Instance != null)
            {
                // show selection for site on the tile
                SingletonBehaviour<RealmController>.Instance.layoutController.ShowSelection(this.contextCoordinate);
            }
        }

        RefreshContextMenu();
    }

    private void RefreshContextMenu()
    {
        // Sums the height each item gives back. A hidden item gives back its full height, so the
        // menu shrinks by exactly the space of the hidden items.
        float menuHeightDiff = 0f;
        foreach (var item in contextMenuItems)
        {
            item.Setup(this);
            float diff = item.GetAdjustedHeightDiff();
            menuHeightDiff += diff;
            var headerItem = item as RealmContextControlHeaderController;
            if (headerItem != null)
            {
                // The header's own difference both shrinks the header and moves the body by the
                // same amount. For example, FullHeight 200 and a diff of 60 give a 140-high
                // header, with the body at its base offset plus 60.
                contextMenuHeader.sizeDelta = new Vector2(contextMenuHeader.sizeDelta.x, headerItem.FullHeight - diff);
                contextMenuBody.anchoredPosition = new Vector2(contextMenuBody.anchoredPosition.x, this.contextMenuBodyAnchoredPosY + diff);
            }
        }

        // For example, a full height of 900 with items giving back 60 and 120 yields a 720-high
        // menu.
        contextMenu.sizeDelta = new Vector2(contextMenu.rect.width, contextMenuFullHeight - menuHeightDiff);
    }

    #region Model Observation

    private void ObserveModel()
    {
        if (site != null)
        {
            var key = site.key;
            Singleton<RealmStore>.Instance.sites.ObserveKey(key, OnSiteUpdate);
        }

        if (march != null)
        {
            Singleton<RealmStore>.Instance.marches.ObserveKey(march.key, OnMarchUpdate);
        }

        // Observed for every selection, since items such as the share button depend on group
        // membership.
        Singleton<GroupStore>.Instance.groupInfo.Observe(OnGroupInfoUpdate);
    }

    private void RemoveModelObservation()
    {
        if (site != null)
        {
            var key = site.key;
            Singleton<RealmStore>.Instance.sites.RemoveObservationOnKey(key, OnSiteUpdate);
        }

        if (march != null)
        {
            Singleton<RealmStore>.Instance.marches.RemoveObservationOnKey(march.key, OnMarchUpdate);
        }

        Singleton<GroupStore>.Instance.groupInfo.RemoveObservation(OnGroupInfoUpdate);
    }

    public void OnSiteUpdate(Site oldValue, Site newValue)
    {
        if (newValue != null)
        {
            // If the update changes the site's x or y, the menu closes instead of following the
            // site to its new position.
            if (site != null && (site.x != newValue.x || site.y != newValue.y))
            {
                KrakenScreenController.Instance.HideRealmMenu();
            }
            else
            {
                this.site = newValue;
                RefreshContextMenu();
            }
        }
        else
        {
            // A null new value means the site is gone, so the menu closes.
            KrakenScreenController.Instance.HideRealmMenu();
        }
    }

    public void OnMarchUpdate(March oldValue, March newValue)
    {
        if (newValue != null)
        {
            this.march = newValue;

            var timestamp = Singleton<TimeSyncStore>.Instance.CurrentServerTimestamp;
            // The observed site changes only once the server clock passes an arrival time.
            // RemoveModelObservation runs first, while site still holds the old key.
            if (newValue.returning)
            {
                // Once a returning march reaches its source time, the site it left is no longer
                // part of the selection.
                if (timestamp >= newValue.sourceTime)
                {
                    this.RemoveModelObservation();
                    this.site = null;
                    this.ObserveModel();
                }
            }
            else
            {
                var siteKey = newValue.DestinationSiteKey;
                // When an outbound march reaches its destination time, the menu switches to the
                // destination site, but only if that site is in the store.
                if (siteKey != null && timestamp >= newValue.destinationTime)
                {
                    var site = Singleton<RealmStore>.Instance.sites.GetValueOrNull(siteKey);
                    if (site != null)
                    {
                        this.RemoveModelObservation();
                        this.site = site;
                        this.ObserveModel();
                    }
                }
            }

            // Refreshes after every non-null march update, whether or not the site changed.
            RefreshContextMenu();
        }
        else
        {
            KrakenScreenController.Instance.HideRealmMenu();
        }
    }

    public void OnActivityUpdate(Dictionary<string, Activity> oldValue, Dictionary<string, Activity> newValue)
    {
        if (site != null)
        {
            RefreshContextMenu();
        }
    }

    public void OnGroupInfoUpdate()
    {
        RefreshContextMenu();
    }
    #endregion
}
