/*
 * Renders the realm map's terrain as a pool of tile objects that follow the camera's visible
 * range. Loading subscribes to range changes and requests every terrain sprite in the background.
 * Once the sprites arrive, each range change calls UpdateTiles, which recycles tiles that left the
 * range and sets up tiles that entered it. Unloading reverses the subscription and drops the
 * sprites. A selection marker can also be placed over any tile.
 */
using JALMELIO.Extension;
using JALMELIO.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RealmLayoutController : MonoBehaviour, ISceneLoadingController
{
    public static readonly int DEFAULT_GID = 205;

    [Header("Scene Objects")]
    public RealmCameraController cameraController;
    public RealmRangeController rangeController;

    [Header("Layout Objects")]
    public GameObject tileContainer;
    public GameObject tilePrefab;
    public GameObject propPrefab;

    [Header("UI Objects")]
    public Transform selectionTransform;

    /// <summary>
    /// Stays null until the background load finishes, and is set back to null on unload;
    /// UpdateTiles does nothing while it is null.
    /// </summary>
    private Dictionary<string, Sprite> terrainSprites;

    /// <summary>
    /// Active tiles keyed by map index; a key is present exactly while its tile is shown.
    /// </summary>
    private Dictionary<int, RealmLayoutTileController> tileControllers = new Dictionary<int, RealmLayoutTileController>();
    /// <summary>
    /// Cleaned tiles that are waiting for reuse, so panning does not instantiate a new object for
    /// every tile.
    /// </summary>
    private Queue<RealmLayoutTileController> availableTileControllers = new Queue<RealmLayoutTileController>();
    /// <summary>
    /// Reused scratch list for the cull pass, because keys cannot be removed from tileControllers
    /// while it is being enumerated.
    /// </summary>
    private List<int> culledIndices = new List<int>();
    private List<LoadingStatus> loadingOps = new List<LoadingStatus>();

    // Setup (MonoBehaviour)

    private void Start()
    {
        // Aligns the tile grid with the camera's offset so that tile positions and camera
        // coordinates share one origin.
        tileContainer.transform.position = cameraController.offset;
        selectionTransform.gameObject.SetActive(false);
    }

    // Loading

    public List<LoadingStatus> StartInternalSceneLoad()
    {
        // Clearing first keeps statuses from an earlier load out of the list that is returned.
        loadingOps.Clear();

        // Listen to render range updates
        rangeController.OnRealmFrustumChanged += OnRenderRangeUpdate;

        // The callback receives the whole sprite dictionary at once, and nothing is drawn before
        // it runs.
        Dictionary<string, LoadingStatus> assetsLoadingResult = AssetStore.Instance.GetAllChannelAssetsInBackgroundWithProgress<Sprite>(this, AssetChannel.MapTerrain, OnTerrainLoaded);

        // With a null result only the empty list is returned, which gives the caller nothing to
        // wait on.
        if (assetsLoadingResult != null)
        {
            loadingOps.AddRange(assetsLoadingResult.Values);
        }

        return loadingOps;
    }

    public void EnableScene()
    {
        gameObject.SetActive(true);
    }

    public void DisableScene()
    {
        gameObject.SetActive(false);
    }

    public void StartInternalSceneUnload()
    {
        // Stop listening to render range updates
        rangeController.OnRealmFrustumChanged -= OnRenderRangeUpdate;

        // Nulling the sprites makes any later range event return early from UpdateTiles.
        terrainSprites = null;
        AssetStore.Instance.ClearQueriedAssets(this);
        loadingOps.Clear();
    }

    private void OnTerrainLoaded(Dictionary<string, Sprite> loadedSprites)
    {
        terrainSprites = loadedSprites;
        UpdateTiles();
    }

    private void OnRenderRangeUpdate()
    {
        UpdateTiles();
    }

    // Layout

    public void UpdateTiles(bool force = false)
    {
        if (terrainSprites == null) return;

        // Only logged; the loop below still reads worldMap.
        if (Singleton<RealmStore>.Instance.currentWorldMap == null)
        {
            Logging.LogError("Realm Map Generation Error! The Realm Map is null. Most likely because the world id has not been defined.");
        }

        RealmFrustumRange frustumRange = rangeController.frustumRange;

        // Cull tiles outside tile range
        culledIndices.Clear();
        // Pass 1: find active tiles whose index is now outside the frustum; removal happens in the
        // next loop.
        foreach (int index in tileControllers.Keys)
        {
            if (!frustumRange.Contains(index))
            {
                culledIndices.Add(index);
            }
        }
        foreach (int culledIndex in culledIndices)
        {
            var tileController = tileControllers[culledIndex];
            tileController.Clean();

            // Culled tiles are cleaned and queued rather than destroyed, so
            // GetAvailableTileController can hand them out again.
            availableTileControllers.Enqueue(tileController);
            tileControllers.Remove(culledIndex);
        }

        RealmMap worldMap = Singleton<RealmStore>.Instance.currentWorldMap;

        // Show new tile range
        foreach (int index in frustumRange)
        {
            // Without force, tiles that are already shown are left untouched; with force, every
            // tile in range is set up again.
            if (!force && tileControllers.ContainsKey(index)) continue;

            // Cached tiles
            RealmLayoutTileController tileController = null;

            // This branch is reached only when force is true, and the existing tile is cleaned
            // before being set up again in place.
            if (tileControllers.ContainsKey(index))
            {
                tileController = tileControllers[index];
                tileController.Clean(); // HACK: Required for full-replacement
            }
            else
            {
                tileController = GetAvailableTileController();
            }

            int x, y;
            RealmCoordinate.CoordinatesFromIndex(index, out x, out y);

            RealmMapTileData tileData = worldMap.GetTileData(x, y);
            RealmMapTileTypeData tileTypeData = tileData.tileType;

            Sprite terrainSprite = null;
            Sprite elevationSprite = null;

            SiteController siteController = null;
            // A parent of -1 means the tile has no parent tile, so it is not looked up as part of
            // a site.
            if (tileData.parentTileX != -1 && tileData.parentTileY != -1)
            {
                Site site = Singleton<RealmStore>.Instance.GetSiteAt(tileData.parentTileX, tileData.parentTileY);
                if (site != null) siteController = SingletonBehaviour<RealmController>.Instance.GetSiteController(site.key);
            }

            // Generate new tile
            if (tileData.shouldRender || siteController == null)
            {
                string assetDesignator = AssetStore.Instance.GetAssetName(AssetChannel.MapTerrain, tileData.baseTileType.spriteId);
                // A name that has no loaded sprite yields null instead of throwing.
                terrainSprite = terrainSprites.GetValueOrDefault(assetDesignator);

                if (tileData.elevationTileType != null)
                {
                    assetDesignator = AssetStore.Instance.GetAssetName(AssetChannel.MapTerrain, tileData.elevationTileType.spriteId);
                    elevationSprite = terrainSprites.GetValueOrDefault(assetDesignator);
                }
            }

            tileController.Setup(x, y, tileTypeData, terrainSprite, elevationSprite, this);

            // Forced tiles are already registered, so only newly taken tiles are added.
            if (!tileControllers.ContainsKey(index))
            {
                tileControllers.Add(index, tileController);
            }
        }
    }

    public RealmLayoutTileController GetTileController(int x, int y)
    {
        int index = RealmCoordinate.IndexFromCoordinates(x, y);
        // Returns null for coordinates that are not currently shown.
        return tileControllers.GetValueOrDefault(index);
    }

    private RealmLayoutTileController GetAvailableTileController()
    {
        RealmLayoutTileController tileController = null;

        // Pooled tiles come out of the queue first and are reactivated; a new tile is instantiated
        // under the container only when the queue is empty.
        if (availableTileControllers.Count > 0)
        {
            tileController = availableTileControllers.Dequeue();
            tileController.gameObject.SetActive(true);
        }
        else
        {
            GameObject go = Instantiate(tilePrefab, tileContainer.transform) as GameObject;
            tileController = go.GetComponent<RealmLayoutTileController>();
        }

        return tileController;
    }

    // UI

    public void ShowSelection(RealmCoordinate coordinate)
    {
        ShowSelection(coordinate.x, coordinate.y);
    }

    public void ShowSelection(int x, int y)
    {
        // Places the marker at the tile's position and raises it by 0.2 tile sizes.
        selectionTransform.localPosition = RealmLayoutTileController.GetTilePosition(x, y) + Vector2.up * RealmLayoutTileController.TILE_SIZE * 0.2f;
        selectionTransform.gameObject.SetActive(true);
    }

    public void HideSelection()
    {
        selectionTransform.gameObject.SetActive(false);
    }
}
