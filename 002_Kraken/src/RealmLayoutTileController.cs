using UnityEngine;

/// <summary>
/// One drawn tile of the realm map: its terrain and elevation sprites at the tile's place. Tiles are
/// TILE_SIZE map units wide and tile (x, y) is centred at ((x + 0.5), (y + 0.5)) * TILE_SIZE; the
/// TILE_* points are places inside a tile relative to its centre, where characters and tents stand.
/// </summary>
public class RealmLayoutTileController : MonoBehaviour
{
	public static readonly float TILE_SIZE = RealmFrustumRange.TILE_SIZE;

	public static readonly Vector2 TILE_TOP = new Vector2(0f, 0.5f * TILE_SIZE);
	public static readonly Vector2 TILE_TOP_LEFT = new Vector2(-0.5f * TILE_SIZE, 0.5f * TILE_SIZE);
	public static readonly Vector2 TILE_UPPER_CENTER = new Vector2(0f, 0.2f * TILE_SIZE);
	public static readonly Vector2 TILE_LOWER_CENTER = new Vector2(0f, -0.2f * TILE_SIZE);
	public static readonly Vector2 TILE_BOTTOM = new Vector2(0f, -0.5f * TILE_SIZE);

	public SpriteRenderer terrainRenderer;
	public SpriteRenderer elevationRenderer;

	private RealmMapTileTypeData tileType;
	private RealmLayoutController layout;

	public RealmCoordinate coordinate { get; private set; }

	/// <summary>
	/// The tile's land as shown to the player: its zone, else its biome.
	/// </summary>
	public string displayName
	{
		get
		{
			if (tileType == null)
			{
				return string.Empty;
			}
			if (tileType.zone != null && !string.IsNullOrEmpty(tileType.zone.name))
			{
				return tileType.zone.name;
			}
			return tileType.biomeData.biome.ToString();
		}
	}

	/// <summary>
	/// Centre of tile (x, y) in map units.
	/// </summary>
	public static Vector2 GetTilePosition(int x, int y)
	{
		return new Vector2((x + 0.5f) * TILE_SIZE, (y + 0.5f) * TILE_SIZE);
	}

	public void Setup(int x, int y, RealmMapTileTypeData tileTypeData, Sprite terrainSprite, Sprite elevationSprite, RealmLayoutController parent)
	{
		coordinate = new RealmCoordinate(x, y);
		tileType = tileTypeData;
		layout = parent;
		name = string.Format("Tile {0}", RealmCoordinate.ToString(x, y));
		transform.localPosition = GetTilePosition(x, y);

		if (terrainRenderer != null)
		{
			terrainRenderer.sprite = terrainSprite;
			terrainRenderer.enabled = terrainSprite != null;
		}
		if (elevationRenderer != null)
		{
			elevationRenderer.sprite = elevationSprite;
			elevationRenderer.enabled = elevationSprite != null;
		}
	}

	/// <summary>
	/// Empties the tile before it is reused for another place.
	/// </summary>
	public void Clean()
	{
		if (terrainRenderer != null)
		{
			terrainRenderer.sprite = null;
			terrainRenderer.enabled = false;
		}
		if (elevationRenderer != null)
		{
			elevationRenderer.sprite = null;
			elevationRenderer.enabled = false;
		}
		tileType = null;
		layout = null;
		coordinate = RealmCoordinate.Empty;
	}
}
