using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Dresses the shown part of the realm map with its props and decals: each element of the layout
/// is placed on its tile while the tile is in view (from a pool of RealmPropController) and put
/// back when it leaves the view. Tiles a site stands on are marked occupied on the map and their
/// props are hidden.
/// </summary>
public class RealmLayoutPropController : MonoBehaviour
{
	public RealmRangeController rangeController;
	public RealmCameraController cameraController;
	public ObjectPool propPool;
	public Transform propContainer;
	public RealmLayoutElement[] elements = new RealmLayoutElement[0];

	private readonly Dictionary<int, List<int>> elementsByTile = new Dictionary<int, List<int>>();
	private readonly Dictionary<int, List<RealmPropController>> spawnedByTile = new Dictionary<int, List<RealmPropController>>();
	private readonly HashSet<int> occupiedTiles = new HashSet<int>();

	private void Awake()
	{
		IndexElements();
	}

	private void OnEnable()
	{
		if (rangeController != null)
		{
			rangeController.OnRealmFrustumChanged += UpdateProps;
		}
		UpdateProps();
	}

	private void OnDisable()
	{
		if (rangeController != null)
		{
			rangeController.OnRealmFrustumChanged -= UpdateProps;
		}
		foreach (int index in new List<int>(spawnedByTile.Keys))
		{
			Despawn(index);
		}
	}

	private void IndexElements()
	{
		elementsByTile.Clear();
		if (elements == null)
		{
			return;
		}
		for (int i = 0; i < elements.Length; i++)
		{
			if (elements[i] == null)
			{
				continue;
			}
			int index = RealmCoordinate.IndexFromCoordinates(elements[i].x, elements[i].y);
			List<int> onTile;
			if (!elementsByTile.TryGetValue(index, out onTile))
			{
				elementsByTile[index] = onTile = new List<int>();
			}
			onTile.Add(i);
		}
	}

	/// <summary>
	/// Places the props of tiles that came into view and removes those of tiles that left it.
	/// </summary>
	private void UpdateProps()
	{
		if (rangeController == null || propPool == null)
		{
			return;
		}
		var frustum = rangeController.frustumRange;
		foreach (int index in new List<int>(spawnedByTile.Keys))
		{
			if (!frustum.Contains(index))
			{
				Despawn(index);
			}
		}
		foreach (int index in frustum)
		{
			if (!spawnedByTile.ContainsKey(index) && elementsByTile.ContainsKey(index))
			{
				Spawn(index);
			}
		}
	}

	private void Spawn(int index)
	{
		Quaternion cameraAngle = cameraController != null && cameraController.realmCamera != null
			? cameraController.realmCamera.transform.localRotation : Quaternion.identity;
		bool visible = !occupiedTiles.Contains(index);
		var props = new List<RealmPropController>();
		foreach (int i in elementsByTile[index])
		{
			var prop = propPool.GetObject<RealmPropController>();
			if (prop == null)
			{
				continue;
			}
			RealmLayoutElement element = elements[i];
			prop.transform.SetParent(propContainer != null ? propContainer : transform, false);
			prop.transform.localPosition = RealmLayoutTileController.GetTilePosition(element.x, element.y) + element.offset;
			if (element.decal)
			{
				prop.SetupDecal(elements, i, cameraAngle);
			}
			else
			{
				prop.SetupProp(elements, i, cameraAngle);
			}
			prop.SetVisible(visible);
			props.Add(prop);
		}
		spawnedByTile[index] = props;
	}

	private void Despawn(int index)
	{
		List<RealmPropController> props;
		if (!spawnedByTile.TryGetValue(index, out props))
		{
			return;
		}
		spawnedByTile.Remove(index);
		foreach (var prop in props)
		{
			if (prop != null)
			{
				prop.Destroy();
			}
		}
	}

	/// <summary>
	/// A site now stands on (or left) the tile: the map learns it and the tile's props hide or show.
	/// </summary>
	public void SetTileOccupied(int x, int y, bool occupied)
	{
		int index = RealmCoordinate.IndexFromCoordinates(x, y);
		if (occupied)
		{
			occupiedTiles.Add(index);
		}
		else
		{
			occupiedTiles.Remove(index);
		}
		RealmMap map = Singleton<RealmStore>.Instance.currentWorldMap;
		if (map != null)
		{
			map.SetOccupied(x, y, occupied);
		}
		List<RealmPropController> props;
		if (spawnedByTile.TryGetValue(index, out props))
		{
			foreach (var prop in props)
			{
				if (prop != null)
				{
					prop.SetVisible(!occupied);
				}
			}
		}
	}
}
