using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The city's layout: keeps one CityLayoutLandController per land of the player (lands the layout
/// prefab does not hold are created on a grid, LAND_SIZE apart), starts each land once it has
/// registered, adds lands as the LandStore learns of them, and handles land taps: the tapped land
/// is selected and acts on the tap (the camera focuses on it where it asks), -1 clears the selection
/// and closes the city menu, and the selection observers are told either way. Also holds the shared city assets the lands use.
/// </summary>
public class CityLayoutController : SingletonBehaviour<CityLayoutController>
{
	public const float LAND_SIZE = 4.0f;
	private const int LANDS_PER_ROW = 5;

	public delegate void LandSelectionObserver(int landId);

	[Header("Shared")]
	public VignetteController vignetteController;
	public ObjectPool constructionParticlePool;
	public ParticleSystem buildingUpgradeParticlePrefab;
	public GameObject progressBarPrefab;
	public GameObject contextBubblePrefab;
	public Material spriteHighlight;

	[Header("Accumulation")]
	public List<ResourceAccumulationPrefab> resourceAccumulationPrefabs = new List<ResourceAccumulationPrefab>();
	public List<RewardAccumulationPrefab> rewardAccumulationPrefabs = new List<RewardAccumulationPrefab>();

	[Header("Lands")]
	public Transform landContainer;
	/// <summary>
	/// Copied for lands the layout does not hold; without it a bare land is built.
	/// </summary>
	public CityLayoutLandController landPrefab;

	[Header("Camera")]
	public CityCameraController cityCamera;
	public CityCameraController.Constraints cameraConstraints;

	/// <summary>
	/// While a tutorial step waits for one land, only that land can be tapped.
	/// </summary>
	[HideInInspector]
	public TutorialHook activeSelectionHook;

	[Serializable]
	public class ResourceAccumulationPrefab
	{
		public ResourceType resource;
		public AccumulationController prefab;
	}

	[Serializable]
	public class RewardAccumulationPrefab
	{
		public Reward.Type rewardType;
		public RewardAccumulationController prefab;
	}

	public readonly Dictionary<int, CityLayoutLandController> landControllers = new Dictionary<int, CityLayoutLandController>();
	private readonly HashSet<int> initializedLands = new HashSet<int>();
	private readonly HashSet<LandSelectionObserver> selectionObservers = new HashSet<LandSelectionObserver>();
	private bool started;

	public int selectedLandId { get; private set; }

	private void Awake()
	{
		_instance = this;
		selectedLandId = -1;
		EnsureSharedAssets();
	}

	/// <summary>
	/// Shared pieces the scene does not provide are taken from the asset store by name, so every
	/// land finds them.
	/// </summary>
	private void EnsureSharedAssets()
	{
		if (vignetteController == null)
		{
			vignetteController = GetComponentInChildren<VignetteController>(true);
			if (vignetteController == null)
			{
				vignetteController = gameObject.AddComponent<VignetteController>();
			}
		}
		var assetStore = AssetStore.Instance;
		if (assetStore == null)
		{
			return;
		}
		if (progressBarPrefab == null || progressBarPrefab.GetComponent<BuildingProgressBarController>() == null)
		{
			var progressBar = assetStore.GetAsset<BuildingProgressBarController>(this, AssetChannel.UI, "BuildingProgressBar");
			if (progressBar != null)
			{
				progressBarPrefab = progressBar.gameObject;
			}
		}
		if (contextBubblePrefab == null || contextBubblePrefab.GetComponent<LandContextBubble>() == null)
		{
			var bubble = assetStore.GetAsset<LandContextBubble>(this, AssetChannel.UI, "LandContextBubble");
			if (bubble != null)
			{
				contextBubblePrefab = bubble.gameObject;
			}
		}
		if (buildingUpgradeParticlePrefab == null)
		{
			buildingUpgradeParticlePrefab = assetStore.GetAsset<ParticleSystem>(this, AssetChannel.CityBuilding, "UpgradeParticles");
		}
		// Land overlays are drawn on their own canvas, which the lands sort.
		EnsureCanvas(progressBarPrefab);
		EnsureCanvas(contextBubblePrefab);
	}

	private static void EnsureCanvas(GameObject overlayPrefab)
	{
		if (overlayPrefab != null && overlayPrefab.GetComponent<Canvas>() == null)
		{
			overlayPrefab.AddComponent<Canvas>();
		}
	}

	private void Start()
	{
		started = true;
		InitializeCamera();
		SyncLands();
		// The village's characters stand on the laid-out lands: it spawns them now.
		if (SingletonBehaviour<VillageController>.Instance != null)
		{
			SingletonBehaviour<VillageController>.Instance.Link();
		}
	}

	private void OnEnable()
	{
		Singleton<LandStore>.Instance.lands.Observe(SyncLands);
		Singleton<LandStore>.Instance.userLandStates.Observe(SyncLands);
		if (started)
		{
			SyncLands();
		}
	}

	private void OnDisable()
	{
		if (Singleton<LandStore>.Instance != null)
		{
			Singleton<LandStore>.Instance.lands.RemoveObservation(SyncLands);
			Singleton<LandStore>.Instance.userLandStates.RemoveObservation(SyncLands);
		}
	}

	private void InitializeCamera()
	{
		if (cityCamera == null && NavigationController.Instance != null)
		{
			cityCamera = NavigationController.Instance.cityCameraController;
		}
		if (cityCamera != null && cameraConstraints != null && cameraConstraints.panConstraints != null)
		{
			cityCamera.Initialize(vignetteController, cameraConstraints);
		}
	}

	// ------------ Lands ------------

	/// <summary>
	/// Makes sure every land of the player has its controller, and starts the new ones.
	/// </summary>
	private void SyncLands()
	{
		var landStore = Singleton<LandStore>.Instance;
		var landIds = new HashSet<int>(landStore.lands.Keys);
		landIds.UnionWith(landStore.userLandStates.Keys);
		foreach (int landId in landIds)
		{
			if (landId > 0 && GetLandController(landId) == null)
			{
				CreateLandController(landId);
			}
		}
		foreach (var entry in new List<KeyValuePair<int, CityLayoutLandController>>(landControllers))
		{
			if (entry.Key > 0 && entry.Value != null && !initializedLands.Contains(entry.Key))
			{
				initializedLands.Add(entry.Key);
				entry.Value.Initialize();
			}
		}
	}

	private CityLayoutLandController CreateLandController(int landId)
	{
		Transform parent = landContainer != null ? landContainer : transform;
		GameObject landObject;
		CityLayoutLandController controller;
		if (landPrefab != null)
		{
			landObject = Instantiate(landPrefab.gameObject, parent, false) as GameObject;
			controller = landObject.GetComponent<CityLayoutLandController>();
		}
		else
		{
			landObject = new GameObject();
			landObject.SetActive(false);
			landObject.transform.SetParent(parent, false);
			landObject.AddComponent<BoxCollider2D>();
			landObject.AddComponent<CityLandResourceTracker>();
			controller = landObject.AddComponent<CityLayoutLandController>();
		}
		landObject.name = string.Format("Land {0}", landId);
		landObject.transform.localPosition = GetLandPosition(landId);
		controller.landId = landId;
		landObject.SetActive(true);
		// The land registers itself when it wakes; registering here too covers a land woken
		// before its id was set.
		RegisterLandController(landId, controller);
		return controller;
	}

	/// <summary>
	/// Grid place of a land: rows of LANDS_PER_ROW lands centred on the camera's start, land 1 at the first row's left.
	/// </summary>
	public static Vector3 GetLandPosition(int landId)
	{
		int index = Mathf.Max(0, landId - 1);
		return new Vector3((index % LANDS_PER_ROW - LANDS_PER_ROW / 2) * LAND_SIZE, -(index / LANDS_PER_ROW) * LAND_SIZE, 0f);
	}

	public void RegisterLandController(int landId, CityLayoutLandController controller)
	{
		// A controller registered under another id before (woken before its id was set) moves.
		foreach (var entry in new List<KeyValuePair<int, CityLayoutLandController>>(landControllers))
		{
			if (entry.Value == controller && entry.Key != landId)
			{
				landControllers.Remove(entry.Key);
				initializedLands.Remove(entry.Key);
			}
		}
		landControllers[landId] = controller;
	}

	public CityLayoutLandController GetLandController(int landId)
	{
		CityLayoutLandController controller;
		if (landControllers.TryGetValue(landId, out controller) && controller != null)
		{
			return controller;
		}
		return null;
	}

	// ------------ Selection ------------

	/// <summary>
	/// Selects the land (-1: none). With focus the camera moves to it; otherwise the camera
	/// follows when the land asks for it.
	/// </summary>
	public void OnLandClicked(int landId, bool focus = false)
	{
		var landHook = activeSelectionHook as IntTutorialHook;
		if (landHook != null && landId != -1 && landId != landHook.intParameter)
		{
			return;
		}
		CityLayoutLandController landController = landId == -1 ? null : GetLandController(landId);
		if (landId != -1 && landController == null)
		{
			return;
		}
		// A collectable land's drops burst from its bubble, which stays locked (inactive, its burst driver not started
		// when it was built then) while another land is selected: a tap on it then takes that selection off, as a tap
		// on the ground does, and the bubble shows for the next tap.
		if (landController != null && selectedLandId != -1 && selectedLandId != landId && landController.State == CityLayoutLandController.OwnedState.COLLECTABLE)
		{
			landId = -1;
			landController = null;
		}
		bool changed = selectedLandId != landId;
		selectedLandId = landId;
		// The land acts on the tap (its menu, the list to build from, a camp's preview, its drops collected) before
		// it learns of its selection, and tells whether the camera should focus on it.
		bool focusLand = landController != null && landController.PerformTouchAction();

		if (cityCamera != null)
		{
			if (landController != null && (focus || focusLand))
			{
				Vector3 target = landController.buildingLocation != null ? landController.buildingLocation.position : landController.transform.position;
				cityCamera.SetCameraTarget(target, true, true);
			}
			else if (landController == null && changed)
			{
				cityCamera.ReleaseCameraTarget();
			}
		}

		NotifyLandSelection(landId);

		if (landController == null && KrakenScreenController.Instance != null)
		{
			KrakenScreenController.Instance.UpdateCityMenu(-1, null);
		}
	}

	public void ObserveLandSelections(LandSelectionObserver observer)
	{
		selectionObservers.Add(observer);
	}

	public void RemoveLandSelectionObservation(LandSelectionObserver observer)
	{
		selectionObservers.Remove(observer);
	}

	private void NotifyLandSelection(int landId)
	{
		foreach (var observer in new List<LandSelectionObserver>(selectionObservers))
		{
			try
			{
				observer(landId);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	// ------------ Shared assets ------------

	public AccumulationController GetResourceAccumulationPrefab(ResourceType resource)
	{
		foreach (var entry in resourceAccumulationPrefabs)
		{
			if (entry != null && entry.resource == resource)
			{
				return entry.prefab;
			}
		}
		return null;
	}

	public RewardAccumulationController GetRewardAccumulationPrefab(Reward.Type rewardType)
	{
		foreach (var entry in rewardAccumulationPrefabs)
		{
			if (entry != null && entry.rewardType == rewardType)
			{
				return entry.prefab;
			}
		}
		return null;
	}
}
