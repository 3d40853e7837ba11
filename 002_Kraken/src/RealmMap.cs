/*
 * Holds a tiled realm map as a ScriptableObject. Unity fills the serialized arrays, and
 * OnAfterDeserialize then builds lookups from them: zones by string id, islands by id, tile types
 * by id and tiles by index. OnEnable reads those tile types to build biome polygon colliders, so
 * it relies on deserialization having run first, and then empties the serialized arrays and lists.
 * Queries go through GetID, which wraps both axes and flips y. A tile with no stored data reads as
 * a shared water tile. Occupancy is kept apart as a set of tile indices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RealmMap : ScriptableObject, ISerializationCallbackReceiver
{
  public const int MAX_DISTANCE = 3;

  public int width;
  public int height;
  public int tileTextureSize;
  
  [Header("Raw Serialized Data")]
  public int serializedWaterTileTypeId;

  public RealmMapZone[] serializedZones;
  private List<RealmMapZone> _serializedZonesList;
  /// <summary>
  /// The list is built from the array on first read and kept. The array and list getters below all
  /// follow this pattern.
  /// </summary>
  public List<RealmMapZone> serializedZonesList
  {
    get
    {
      if (_serializedZonesList == null)
      {
        _serializedZonesList = new List<RealmMapZone>(serializedZones);
      }
      return _serializedZonesList;
    }
  }

  public RealmMapIsland[] serializedIslands;
  private List<RealmMapIsland> _serializedIslandsList;
  public List<RealmMapIsland> serializedIslandsList
  {
    get
    {
      if (_serializedIslandsList == null)
      {
        _serializedIslandsList = new List<RealmMapIsland>(serializedIslands);
      }
      return _serializedIslandsList;
    }
  }

  public SerializableRealmMapTileTypeData[] serializedTileTypes;
  private List<SerializableRealmMapTileTypeData> _serializedTileTypesList;

  public List<SerializableRealmMapTileTypeData> serializedTileTypesList
  {
    get
    {
      if (_serializedTileTypesList == null)
      {
        _serializedTileTypesList = new List<SerializableRealmMapTileTypeData>(serializedTileTypes);
      }
      return _serializedTileTypesList;
    }
  }

  public SerializableRealmMapTileData[] serializedTileData;
  private List<SerializableRealmMapTileData> _serializedTileDataList;

  public List<SerializableRealmMapTileData> serializedTileDataList
  {
    get
    {
      if (_serializedTileDataList == null)
      {
        _serializedTileDataList = new List<SerializableRealmMapTileData>(serializedTileData);
      }
      return _serializedTileDataList;
    }
  }
    
  /// <summary>
  /// Keyed by the index from GetID. Any index missing here is treated as water by GetTileData.
  /// </summary>
  private Dictionary<int, RealmMapTileData> tileData = new Dictionary<int, RealmMapTileData>();
  private Dictionary<int, RealmMapTileTypeData> tileTypes = new Dictionary<int, RealmMapTileTypeData>();
  private RealmMapTileTypeData waterTileType;
  private HashSet<int> occupiedTiles = new HashSet<int>();
  private Dictionary<int, RealmMapIsland> islandLookup = new Dictionary<int, RealmMapIsland>();

  /// <summary>
  /// These are static, so one water tile is shared by every RealmMap. It takes the waterTileType of
  /// whichever map reads WaterTile first.
  /// </summary>
  private static bool __waterTileInitialized = false;
  private static RealmMapTileData __waterTile = new RealmMapTileData();
  private RealmMapTileData WaterTile
  {
    get
    {
      if (!__waterTileInitialized)
      {
        __waterTile.baseTileType = waterTileType;
        __waterTile.islandId = -1;
        __waterTile.teleportable = false;
        __waterTile.shouldRender = true;
        __waterTile.parentTileX = -1;
        __waterTile.parentTileY = -1;
        __waterTileInitialized = true;
      }
      return __waterTile;
    }
  }

  public void OnBeforeSerialize() { }

  public void OnAfterDeserialize()
  {
    var largestBiomeValue = EnumUtils.GetLargestEnumValue<RealmMapBiome>();
    // Biome enum values must stay below 128, or loading the asset throws.
    if (largestBiomeValue >= 128)
    {
      throw new Exception(string.Format("Largest biome enum value {0} is too big, cannot fit into a half byte",
        largestBiomeValue));
    }

    // Dictionary.Add throws on a duplicate key, so a repeated zone, island, tile type or tile id
    // aborts the load.
    var zoneLookup = new Dictionary<string, RealmMapZone>();
    foreach (var zone in serializedZonesList)
    {
      zoneLookup.Add(zone.id, zone);
    }

    foreach (var island in serializedIslandsList)
    {
      var d = island.destinations;
      islandLookup.Add(island.id, island);
    }

    foreach (var tileTypeData in serializedTileTypesList)
    {
      var tileType = new RealmMapTileTypeData();
      tileType.name = tileTypeData.name;
      tileType.isBiomeTransition = tileTypeData.isBiomeTransition;
      tileType.spriteId = tileTypeData.spriteId;
      // A tile type's zone string must match a loaded zone id, or the indexer throws
      // KeyNotFoundException.
      tileType.zone = zoneLookup[tileTypeData.zone];
      tileType.biomeData = RealmMapBiomeVariation.FromKey(tileTypeData.biomeData);
      // Exactly four adjacent biomes are read, so each serialized adjacentBiomes array needs at
      // least four entries.
      for (var i = 0; i < 4; i++)
      {
        tileType.adjacentBiomes[i] = RealmMapBiomeVariation.FromKey(tileTypeData.adjacentBiomes[i]);
      }

      tileTypes.Add(tileTypeData.id, tileType);
    }

    foreach (var tileDatum in serializedTileDataList)
    {
      var newTileData = new RealmMapTileData();
      newTileData.baseTileType = tileTypes[tileDatum.baseTileType];
      newTileData.islandId = tileDatum.islandId;
      newTileData.shouldRender = tileDatum.shouldRender;
      newTileData.teleportable = tileDatum.teleportable;
      newTileData.parentTileX = tileDatum.parentTileX;
      newTileData.parentTileY = tileDatum.parentTileY;
      // An elevation id of 0 or below means the tile has no elevation type, so a tile type with id
      // 0 can never be used as an elevation.
      if (tileDatum.elevationTileType > 0)
      {
        newTileData.elevationTileType = tileTypes[tileDatum.elevationTileType];
      }
      newTileData.nearbyBiomes = tileDatum.nearbyBiomes;
      newTileData.nearbyCliffs = tileDatum.nearbyCliffs;

      tileData.Add(tileDatum.id, newTileData);
    }

    // The configured water id must name one of the loaded tile types.
    waterTileType = tileTypes[serializedWaterTileTypeId];
  }

  public void OnEnable()
  {
    // this object is why the entire asset is marked as loaded on demand... the code above churns through hundreds of
    // thousands of heap allocations that will never get destroyed if we read the file in on bootstrap.
    var polygonContainer = new GameObject("Biome Polygon Container");
    polygonContainer.transform.position = new Vector3(0, 10000, 0);
    // The container outlives scene loads, so the colliders stay valid for as long as the tile
    // types refer to them.
    GameObject.DontDestroyOnLoad(polygonContainer);
    foreach (var tileTypeDatum in serializedTileTypesList)
    {
      var tileType = tileTypes[tileTypeDatum.id];
      tileType.polygons = new Dictionary<string, PolygonCollider2D>();
      for (var i = 0; i < tileTypeDatum.polygons.Length; i++)
      {
        var polygon = tileTypeDatum.polygons[i];
        // Points are stored flat as x,y pairs. For example [0,0, 1,0, 1,1] becomes (0,0), (1,0),
        // (1,1).
        var vectors = new Vector2[polygon.points.Length / 2];
        var collider = polygonContainer.AddComponent<PolygonCollider2D>();
        for (var p = 0; p < polygon.points.Length; p += 2)
        {
          vectors[p / 2] = new Vector2(polygon.points[p], polygon.points[p + 1]);
        }
        collider.points = vectors;
        // Two polygons with the same biome key in one tile type would make Add throw.
        tileType.polygons.Add(polygon.biome, collider);
      }
    }

    // the code above has no way to resolve these values after Unity's object destruction, so we null them to save memory
    serializedZones = null;
    // The lists are cleared as well because the getters only build them when the backing field is
    // null. Nulling the arrays alone would leave the lists holding their copies.
    serializedZonesList.Clear();
    serializedIslands = null;
    serializedIslandsList.Clear();
    serializedTileTypes = null;
    serializedTileTypesList.Clear();
    serializedTileData = null;
    serializedTileDataList.Clear();
  }

  public RealmMapTileData GetTileData(RealmCoordinate coordinates)
  {
    return GetTileData(coordinates.x, coordinates.y);
  }

  public RealmMapTileData GetTileData(int x, int y)
  {
    var index = GetID(x, y);
    // Every water tile returns the same object, so a change to one returned water tile shows up
    // for all of them.
    return tileData.ContainsKey(index) ? tileData[index] : WaterTile;
  }

  public RealmMapIsland? GetIsland(int x, int y)
  {
    var data = GetTileData(x, y);
    // The water tile has islandId -1, so this returns null for water unless an island uses id -1.
    return islandLookup.ContainsKey(data.islandId) ? islandLookup[data.islandId] : (RealmMapIsland?) null;
  }

  public void SetOccupied(int x, int y, bool occupied)
  {
    // Occupancy uses the wrapped index, so (x, y) and (x + width, y) mark the same tile.
    var index = GetID(x, y);
    if (occupied)
    {
      occupiedTiles.Add(index);
    }
    else
    {
      occupiedTiles.Remove(index);
    }
  }

  public bool IsOccupied(int x, int y)
  {
    var index = GetID(x, y);
    return occupiedTiles.Contains(index);
  }

  public int GetID(Vector2 coordinates)
  {
    return GetID((int) coordinates.x, (int) coordinates.y);
  }

  public int GetID(int x, int y)
  {
    // Adding width before the modulo wraps one step below zero. With width 10, x = -1 gives 9 and
    // x = 12 gives 2, while x below -width stays negative. With height 5, (3, 0) maps to row 4,
    // which is index 43.
    x = (x + width) % width;
    y = (y + height) % height;
    // Continental map generator doesn't correctly handle top down coordinates, flip the y axis
    return ((height - y - 1) * width) + x;
  }

  public Vector2 GetCoordinates(int id)
  {
    // Returns the stored row, which is the flipped y. With width 10 and height 5, GetID(3, 0) is
    // 43 and GetCoordinates(43) is (3, 4).
    return new Vector2(id % width, id / width);
  }
}
