/*
 * Singleton that spawns the city's wandering villagers and construction builders and steers them.
 * Link picks the spawn points whose dependent land is explored, then spawns one villager per such
 * point and enough builders to fill the configured construction slots. After that, each OnEnable
 * respawns them and each OnDisable destroys them and releases their assets. Builders spawned into
 * an empty pool are sent to lands under construction, and selecting a new land sends villagers
 * toward positions from GetRandomPositionAroundLand.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using DG.Tweening;

public class VillageController : SingletonBehaviour<VillageController>
{
	[System.Serializable]
	public class VillagerSpawnPoint
	{
		public Transform point;
		public CityLayoutLandController dependentLand;
		/// <summary>
		/// A point without a dependent land is always usable; otherwise the land's state must share
		/// no bit with the unexplored-state mask.
		/// </summary>
		public bool IsValid()
		{
			return dependentLand == null || (dependentLand.State & CityLayoutLandController.UNEXPLORED_STATES_BITMASK) == 0;
		}
	}

	[Header("Villager Prefabs")]
	public string villagerPrefabName;
	public string builderPrefabName;

	[Header("Villager Spawn Locations")]
	public VillagerSpawnPoint[] spawnPoints;
	public Transform builderSpawnPoint;
	public float spawnPointOffsetX = 1.0f;
	public float spawnPointOffsetY = 1.0f;

	[Header("Villager Object Pools")]
	public ObjectPool chatBubblePool;

	[Space()]
	public int villagersToSpawn = 3;

	/// <summary>
	/// Built only in Link, so spawning cannot happen before Link runs; this is why OnEnable checks
	/// the linked flag first.
	/// </summary>
	private List<VillagerSpawnPoint> validSpawnPoints;
	private List<VillagerController> villagerControllers;
	private List<BuilderController> builderControllers;
	private bool linked = false;

	// Convenience
	private AssetStore assetStore { get { return AssetStore.Instance; } }

	void Awake()
	{
		// A second instance destroys its own object and returns before touching the singleton or
		// creating its lists.
		if (_instance != null && _instance != this) {
			Destroy (gameObject);
			return;
		}

		VillageController.Instance = this;

		villagerControllers = new List<VillagerController> ();
		builderControllers = new List<BuilderController> ();
	}

	public void OnEnable()
	{
		if (linked) {
			UpdateVillagers (villagersToSpawn);
			UpdateBuilders ();
		}

		// Added on every enable and removed on disable, so each enable and disable pair leaves no
		// extra registration behind.
		CityLayoutController.Instance.ObserveLandSelections (new CityLayoutController.LandSelectionObserver (ExciteVillagers));
	}

	public void Link()
	{
		validSpawnPoints = new List<VillagerSpawnPoint>();
		foreach (VillagerSpawnPoint spawn in spawnPoints) {
			if (spawn.IsValid ()) {
				validSpawnPoints.Add (spawn);
			}
		}

		linked = true;

		UpdateVillagers (villagersToSpawn);
		UpdateBuilders ();
	}

	public void OnDisable()
	{
		Clean ();
		CityLayoutController.Instance.RemoveLandSelectionObservation(new CityLayoutController.LandSelectionObserver (ExciteVillagers));
	}

	private void Clean()
	{
		// Releases the assets this controller queried before destroying the objects spawned from
		// them.
		assetStore.ClearQueriedAssets (this);

		foreach (VillagerController villager in villagerControllers) {
			Destroy (villager.gameObject);
		}
		villagerControllers.Clear ();

		foreach (BuilderController builder in builderControllers) {
			// Builders get their own Clean call before being destroyed; villagers are only
			// destroyed.
			builder.Clean ();
			Destroy (builder.gameObject);
		}
		builderControllers.Clear ();
	}

	private void UpdateVillagers(int targetVillagers)
	{
		GameObject maleVillagerPrefab = assetStore.GetAsset<GameObject> (this, AssetChannel.CityCharacter, villagerPrefabName, "Male");
		GameObject femaleVillagerPrefab = assetStore.GetAsset<GameObject> (this, AssetChannel.CityCharacter, villagerPrefabName, "Female");

		// Spawns one villager per valid spawn point, each offset randomly within plus or minus
		// spawnPointOffsetX and spawnPointOffsetY.
		for (int i = 0; i < validSpawnPoints.Count; i++) {
			Vector3 spawnPoint = validSpawnPoints [i].point.position;
			Vector3 spawnPointOffset = spawnPoint + new Vector3 (
				UnityEngine.Random.Range (-spawnPointOffsetX, spawnPointOffsetX),
				UnityEngine.Random.Range (-spawnPointOffsetY, spawnPointOffsetY),
				0
			);
			// Gives an even chance between the two variants.
			GameObject villagerPrefab = UnityEngine.Random.value >= 0.5 ? maleVillagerPrefab : femaleVillagerPrefab;
			VillagerController villagerController = (Instantiate (villagerPrefab, spawnPointOffset, Quaternion.identity) as GameObject).GetComponent<VillagerController>();
			villagerController.transform.SetParent (this.transform);
			villagerControllers.Add (villagerController);
		}
	}

	private void UpdateBuilders()
	{
		// Builders are only ever added here, up to constructionSlots, and the existing ones are
		// kept.
		if (builderControllers.Count >= KrakenConfig.Instance.constructionSlots) {
			return;
		}

		// Recorded before spawning: only a pool that started empty gets automatic assignment, so
		// topping up an existing pool assigns nothing.
		bool noneAssigned = builderControllers.Count == 0;

		GameObject builderPrefab = assetStore.GetAsset<GameObject> (this, AssetChannel.CityCharacter, builderPrefabName);

		while (builderControllers.Count < KrakenConfig.Instance.constructionSlots) {
			Vector3 spawnPoint = builderSpawnPoint.position;
			BuilderController builderController = (Instantiate (builderPrefab, spawnPoint, Quaternion.identity) as GameObject).GetComponent<BuilderController>();
			builderController.gameObject.transform.SetParent (this.transform);
			builderControllers.Add (builderController);
		}

		if (noneAssigned) {
			LandStore landStore = LandStore.Instance;
			// Lands with a construction are handed builders in dictionary order, and the first
			// false from AssignBuilder ends the loop because no free builder remains.
			foreach (KeyValuePair<int, Land> land in landStore.lands) {
				if (land.Value.construction != null) {
					bool successful = AssignBuilder (land.Key);
					if (!successful) {// we're out of builders
						break;
					}
				}
			}
		}
	}

	public void ExciteVillagers(int landId)
	{
		if (landId > 0) { //make sure we're selecting a valid land
			// A land counts as new when LandStore has no entry for it or its entry has no landPve.
			bool isNewLand = !LandStore.Instance.lands.ContainsKey (landId) || LandStore.Instance.lands [landId].landPve == null;
			if (isNewLand) { //we can only get excited about new lands

				// excite all nearby villagers
				foreach (VillagerController villager in villagerControllers) {
					CityLayoutLandController landController = CityLayoutController.Instance.GetLandController(landId);
					if (landController) { // this should always be true
						Vector3 landPosition = landController.buildingLocation.position;
						// Every villager more than 1.2 units from the building location is sent;
						// closer ones are left alone.
						if (Vector3.Distance (landPosition, villager.transform.position) > 1.2f) { // not all the way there already

							// now actually excite them
							villager.SetLandInterest (landId);
						}
					}
				}
			}
		}
	}

	public bool AssignBuilder(int landId)
	{
		CityLayoutLandController landController = CityLayoutController.Instance.GetLandController(landId);

		// A land with no controller reports success, so callers such as UpdateBuilders go on
		// assigning other lands.
		if (landController == null) {
			return true;
		}

		Vector3 position = landController.buildingLocation.transform.position;
		BuilderController closestBuilder = null;
		float closestDistance = 0.0f;

		// find closest (available) builder
		foreach (BuilderController builder in builderControllers) {
			float distance = (position - builder.transform.position).magnitude;
			// Only builders with landId 0 are free; among them the closest by straight-line
			// distance wins, and ties go to the earlier one in the list.
			if (builder.landId == 0) {
				if (closestBuilder == null || distance < closestDistance) {
					closestDistance = distance;
					closestBuilder = builder;
				}
			}
		}

		bool found = false;
		// if we have a builder, tell him to run to the site
		if (closestBuilder != null) {
			closestBuilder.SetAssignedToLand (landId);
			found = true;
		}

		// False means every builder already has a land.
		return found;
	}

	public Vector3 GetRandomPositionAroundLand(int landId, bool onlyFront, float? unitDistance = null)
	{
		if (unitDistance == null) {
			unitDistance = this.spawnPointOffsetY;
		}

		CityLayoutLandController landController = CityLayoutController.Instance.GetLandController (landId);
		Vector3 landPosition = landController.buildingLocation.position;
		// A random unit direction times the distance; if insideUnitCircle returns the zero vector,
		// normalized gives zero and the result is the land position itself.
		Vector3 offset = (Vector3)(UnityEngine.Random.insideUnitCircle.normalized * unitDistance.Value);

		// only take positions directly underneath the building
		if (onlyFront && offset.y > 0) {
			// Mirroring across the x axis keeps the distance but puts the point at or below the
			// building: an offset of (0.6, 0.8) becomes (0.6, -0.8).
			offset = new Vector3 (offset.x, -offset.y, 0);
		}

		return landPosition + offset;
	}
}
