/*
 * Base for city buildings: it adds a level sign and positioned decorative objects to the structure
 * setup, and an activity-state string with a change event that subclasses set. Setup takes the
 * sorting order from base.Setup and then creates the sign and decoratives, all collected in
 * decorativeList; ClearDecoratives destroys them so Setup can run again. SetupForUI converts the
 * building's renderers for drawing in UI, and SetColor tints decoratives, their direct children
 * and the sign before the base tint.
 */
using UnityEngine;
using System.Collections.Generic;
using JALMELIO.UI;
using JALMELIO.Extension;

public class BuildingController : CityStructureController
{
	public const string ACTIVITY_STATE_DEFAULT  = "default";

	[Header("Primary Renderer")]
	public ShaderSwapMap buildingSwapMap;
	/// <summary>
	/// Created lazily by SetupDecoratives for decoratives marked pivots, and destroyed and reset by
	/// ClearDecoratives.
	/// </summary>
	Transform decorativePivot;

	[System.Serializable]
	public class PositionedPrefab
	{
		public bool pivots;
		public GameObject prefab;
		public Vector3 position;
		public Vector3 scale;

		/// <summary>
		/// Stores the given transform's current local position and scale into this entry,
		/// overwriting the configured values.
		/// </summary>
		public void ApplyUpdate(Transform t)
		{
			this.position = t.localPosition;
			this.scale = t.localScale;
		}
	}

	[Header("Village decoratives")]
	public PositionedPrefab levelSignPrefab;

	[Header("Shared decoratives")]
	public PositionedPrefab[] decoratives;

	LevelSignController levelSign;
	UnityEngine.UI.Text levelLabel;
	UnityEngine.UI.Image levelUpgradable, levelNormal;
	GameObject upgradeSign;
	protected List<GameObject> decorativeList = new List<GameObject>();

	public delegate void OnActivityStateUpdated(string newActivityState);
	public event OnActivityStateUpdated ActivityStateUpdated;

	protected string _activityState = ACTIVITY_STATE_DEFAULT;
	/// <summary>
	/// The setter raises ActivityStateUpdated on every assignment, even when the new value equals
	/// the old one.
	/// </summary>
	public string activityState
	{
		get
		{
			return _activityState;
		}
		set
		{
			_activityState = value;
			if (ActivityStateUpdated != null) ActivityStateUpdated(_activityState);
		}
	}

	public override int Setup()
	{
		// The same base sorting order is passed to both helpers and returned unchanged.
		int baseSortingOrder = base.Setup();
		SetupSigns(baseSortingOrder);
		SetupDecoratives(baseSortingOrder);
		return baseSortingOrder;
	}

	/// <summary>
	/// Returns the combined world bounds of all mesh renderers, or null when there are none; every
	/// collider is disabled and every renderer moved to the UI layer.
	/// </summary>
	public Bounds? SetupForUI(Vector3 projectionTarget, Color ambience)
	{
		int UILayer = LayerMask.NameToLayer("UI");
		foreach (var collider in Colliders)
		{
			collider.enabled = false;
		}

		Bounds? bounds = null;
		foreach (var meshRenderer in MeshRenderers)
		{
			meshRenderer.gameObject.layer = UILayer;
			if (bounds == null)
			{
				bounds = meshRenderer.bounds;
			}
			else
			{
				// Bounds is a struct, so the nullable's value is copied out, grown with
				// Encapsulate and stored back.
				Bounds encapsulated = bounds.Value;
				encapsulated.Encapsulate(meshRenderer.bounds);
				bounds = encapsulated;
			}

			buildingSwapMap.SwapMaterialShaders(meshRenderer.materials);
			SingletonBehaviour<UIProjectionCameraController>.Instance.SetupProjectionMatrixForMaterials(
				meshRenderer.materials, projectionTarget, ambience);
		}

		bool isCityHall = true;
		foreach (var spriteRenderer in SpriteRenderers)
		{
			spriteRenderer.enabled = isCityHall;
			spriteRenderer.gameObject.layer = UILayer;
			spriteRenderer.sortingLayerID = SortingLayer.GetLayerValueFromName("UI");
			spriteRenderer.sortingOrder = 0;

			// Each sprite gets its own copy of its material, so the shader swap and projection
			// setup below affect only this renderer.
			Material generatedMaterial = new Material(spriteRenderer.material);
			generatedMaterial.name = "Generated Material";

			buildingSwapMap.SwapMaterialShader(generatedMaterial);
			SingletonBehaviour<UIProjectionCameraController>.Instance.SetupProjectionMatrixForMaterial(
				generatedMaterial, projectionTarget, ambience);
			spriteRenderer.material = generatedMaterial;
		}

		// The added UIMaterialRenderer receives all mesh renderers followed by all sprite
		// renderers.
		UIMaterialRenderer uiMatRenderer = gameObject.AddComponent<UIMaterialRenderer>();
		uiMatRenderer.renderers = new List<Renderer>(MeshRenderers);
		uiMatRenderer.renderers.AddRange(SpriteRenderers);

		return bounds;
	}

	public List<GameObject> SetupSigns(int baseSortingOrder)
	{
		// With no sign prefab, levelSign stays null and SetLevel, SetUpgradable and SetLocked do
		// nothing.
		if (levelSignPrefab.prefab != null)
		{
			levelSign = (Instantiate(levelSignPrefab.prefab,
				levelSignPrefab.position, Quaternion.identity) as GameObject).GetComponent<LevelSignController>();
			levelSign.name = levelSignPrefab.prefab.name;
			levelSign.transform.localScale = levelSignPrefab.scale;
			// Parenting without keeping world position turns the spawned position and scale into
			// values local to the building.
			levelSign.transform.SetParent(transform, false);

			Canvas cityLevelSignCanvas = levelSign.GetComponentInChildren<Canvas>();
			cityLevelSignCanvas.sortingOrder = KrakenUtility.CityOverlayTransformToSortingOrder(levelSign.transform);
			decorativeList.Add(levelSign.gameObject);
		}

		return decorativeList;
	}

	public List<GameObject> SetupDecoratives(int baseSortingOrder)
	{
		// Calling this again without ClearDecoratives spawns duplicates and appends them to
		// decorativeList.
		foreach (var positionedPrefab in decoratives)
		{
			GameObject decorativeObject = Instantiate(positionedPrefab.prefab,
																positionedPrefab.position,
																Quaternion.identity) as GameObject;

			decorativeObject.name = positionedPrefab.prefab.name;
			decorativeObject.transform.localScale = positionedPrefab.scale;
			if (positionedPrefab.pivots)
			{
				if (decorativePivot == null)
				{
					// The pivot is first parented to the building without keeping world position,
					// so it sits at the building's origin, then moved under pivot keeping that
					// world placement.
					GameObject pivotObject = new GameObject();
					pivotObject.name = "DecorativePivot";
					pivotObject.transform.SetParent(transform, false);
					pivotObject.transform.SetParent(pivot, true);
					decorativePivot = pivotObject.transform;
				}
				decorativeObject.transform.SetParent(decorativePivot, false);
			}
			else
			{
				decorativeObject.transform.SetParent(transform, false);
			}

			SpriteRenderer spriteRenderer = decorativeObject.GetComponent<SpriteRenderer>();
			if (spriteRenderer != null)
			{
				// Prefab sorting orders are offset by the building's base order, e.g. a prefab
				// order of 2 with base 500 becomes 502.
				spriteRenderer.sortingOrder += baseSortingOrder;
			}

			//pretty assuming 1 nested level is all we have

			foreach(Transform t in decorativeObject.transform)
			{
				SpriteRenderer cihr = t.GetComponent<SpriteRenderer>();
				if(cihr != null)
				{
					cihr.sortingOrder +=  baseSortingOrder;
				}
			}

			decorativeList.Add(decorativeObject);
		}

		return decorativeList;
	}

	/// <summary>
	/// Destroys all decoratives and the pivot, and empties the list so Setup can run again.
	/// </summary>
	public void ClearDecoratives()
	{
		// DestroyImmediate removes the objects at once rather than at the end of the frame.
		foreach (var obj in decorativeList)
			DestroyImmediate(obj);
		decorativeList.Clear();

		if (decorativePivot != null)
		{
			DestroyImmediate(decorativePivot.gameObject);
			decorativePivot = null;
		}
	}

	public void SetLevel(int level)
	{
		if (levelSign != null)
		{
			// Level 0 or below hides the sign, but its text is still updated.
			levelSign.gameObject.SetActive(level > 0);
			levelSign.SetLevel(level);
		}
	}

	public void SetUpgradable(bool upgradable, bool canAfford)
	{
		if (levelSign != null)
		{
			levelSign.SetUpgradable(upgradable, canAfford);
		}
	}

	public void SetLocked(bool locked)
	{
		if (levelSign != null)
		{
			levelSign.gameObject.SetActive(locked);
			levelSign.SetLocked(locked);
		}
	}

	public override void SetColor(Color color)
	{
		// Tints each decorative's own sprite and those of its direct children only; deeper
		// descendants keep their colour.
		for (int i = 0; i < decorativeList.Count; ++i)
		{
			SpriteRenderer decorativeSpriteRenderer = decorativeList[i].GetComponent<SpriteRenderer>();
			if (decorativeSpriteRenderer != null)
				decorativeSpriteRenderer.color = color;

			foreach (Transform t in decorativeList[i].transform)
			{
				SpriteRenderer cihr = t.GetComponent<SpriteRenderer>();
				if(cihr != null)
				{
					cihr.color = color;
				}
			}
		}

		base.SetColor(color);

		if (levelSign != null)
		{
			levelSign.SetColor(color);
		}
	}
}
