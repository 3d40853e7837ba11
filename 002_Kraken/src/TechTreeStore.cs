/*
 * Keeps the game's tech tree (the static game data of buildings, requirements, items, tutorials,
 * roles and so on) and answers lookups on it through lazily built indexes. Initialize registers
 * for "tech_tree" server responses and loads a cached copy, preferring the patched file in
 * persistent storage and falling back to the one bundled in streaming assets. OnTechTreeUpdate
 * accepts only a newer version (or any version when nothing is loaded), merges it into the held
 * data, writes it back to the patched file and clears every derived index. Each index is built
 * from techTree on first use, so lookups need a loaded tree.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using JALMELIO.Utility;
using JALMELIO.Extension;

public class TechTreeStore : KrakenBaseStore<TechTreeStore> {
	/// <summary>
	/// Directory for the downloaded tech tree; the file name comes from the server configuration's
	/// TechTreeCache setting.
	/// </summary>
	public static readonly string PATCHED_TECH_TREE_PATH = Application.persistentDataPath;

	public static readonly string BUNDLED_TECH_TREE_PATH = Application.streamingAssetsPath;

	public static readonly string BUNDLED_TECH_TREE_FILE = "/TechTreeStore.bin";

	public string PatchedTechtreePath {
		get {
			return PATCHED_TECH_TREE_PATH + KrakenConfig.Instance.serverConfiguration.TechTreeCache;
		}
	}

	public string BundledTechtreePath {
		get {
			return BUNDLED_TECH_TREE_PATH + BUNDLED_TECH_TREE_FILE;
		}
	}

	private TechTree techTreeData;

	public AccessibleTechTree techTree;

	private string logPrefix;

	/// <summary>
	/// The log prefix is computed once here and reused by every log call in this store.
	/// </summary>
	public TechTreeStore() {
		this.logPrefix = Logging.GetLogPrefix(this);
	}

	/// <summary>
	/// Every CounterUnitType value gets an empty list before the items are sorted into them, so
	/// indexing the result by any enum value finds a list even when no item has that type.
	/// </summary>
	public Dictionary<CounterUnitType, List<CounterUnit>> CounterUnitsByType {
		get {
			if (this.counterUnitsByType == null) {
				this.counterUnitsByType = new Dictionary<CounterUnitType, List<CounterUnit>>(new CounterUnitTypeEqualityComparer());
				foreach (CounterUnitType counterType in Enum.GetValues(typeof(CounterUnitType))) {
					this.counterUnitsByType[counterType] = new List<CounterUnit>();
				}
				foreach (CounterUnit counterUnit in techTree.items.Values) {
					this.counterUnitsByType[counterUnit.type].Add(counterUnit);
				}
			}
			return this.counterUnitsByType;
		}
	}

	private Dictionary<int, List<Building>> enforcedLandIdOptions;

	private List<Building> unenforcedLandIdOptions;

	private Dictionary<int, Dictionary<int, LandPve>> landPveByLandId;

	private Dictionary<ExperienceUnitType, Dictionary<ExperienceUnitSlot, List<ExperienceUnit>>> equipmentSlotMap;

	private Dictionary<int, Dictionary<int, List<int>>> relicIngredientMap;

	private Dictionary<CounterUnitType, List<CounterUnit>> counterUnitsByType;

	private Dictionary<int, Building> buildingsByLevelRequirementId;

	public Dictionary<int, Building> BuildingsByLevelRequirementId {
		get {
			if (this.buildingsByLevelRequirementId == null) {
				GenerateRequirementIdDicts();
			}

			return this.buildingsByLevelRequirementId;
		}
	}

	private Dictionary<int, Building> buildingsByCountRequirementId;

	public Dictionary<int, Building> BuildingsByCountRequirementId {
		get {
			if (this.buildingsByCountRequirementId == null) {
				GenerateRequirementIdDicts();
			}

			return this.buildingsByCountRequirementId;
		}
	}

	/// <summary>
	/// Builds both requirement-id indexes from each building's level-1 stats entry. If two
	/// buildings share a requirement id, the one enumerated later overwrites the earlier.
	/// </summary>
	private void GenerateRequirementIdDicts() {
		this.buildingsByCountRequirementId = new Dictionary<int, Building>();
		this.buildingsByLevelRequirementId = new Dictionary<int, Building>();
		foreach (Building building in techTree.buildings.Values) {
			int countRequirementId = building.stats[1].countRequirementId;
			int levelRequirementId = building.stats[1].levelRequirementId;
			this.buildingsByCountRequirementId[countRequirementId] = building;
			this.buildingsByLevelRequirementId[levelRequirementId] = building;
		}
	}

	private Dictionary<Building.BuildingType, List<Building>> buildingTypeToBuildings;

	/// <summary>
	/// Groups buildings by their type on first call, casting the stored type to
	/// Building.BuildingType. A type with no buildings gets no entry, so the result comes from
	/// GetValueOrNull on a missing key.
	/// </summary>
	public List<Building> BuildingsForBuildingType(Building.BuildingType queryType) {
		if (this.buildingTypeToBuildings == null) {
			this.buildingTypeToBuildings = new Dictionary<Building.BuildingType, List<Building>>();
			foreach (Building building in techTree.buildings.Values) {
				Building.BuildingType type = (Building.BuildingType)building.type;
				List<Building> list = null;
				if (!this.buildingTypeToBuildings.TryGetValue(type, out list)) {
					list = new List<Building>();
					this.buildingTypeToBuildings[type] = list;
				}
				list.Add(building);
			}
		}
		return this.buildingTypeToBuildings.GetValueOrNull(queryType);
	}

	private Dictionary<int, Requirement> troopIdToResearch;

	/// <summary>
	/// Maps troop ids to the research requirement that unlocks their training. Only RESEARCH
	/// requirements are read, and only their level-1 attributes.
	/// </summary>
	public Requirement GetTroopResearch(int troopId) {
		if (this.troopIdToResearch == null) {
			this.troopIdToResearch = new Dictionary<int, Requirement>();
			foreach (Requirement requirement in techTree.requirements.Values) {
				if (requirement.type != RequirementType.RESEARCH) {
					continue;
				}

				RequirementLevel requirementLevel = requirement.levels.GetValueOrNull(1);
				if (requirementLevel != null) {
					foreach (string key in requirementLevel.attributes.Keys) {
						if (!key.StartsWith(AttributeKey.PER_TROOP_TRAINING_UNLOCK_ADDITION.GetDatabaseKey())) {
							continue;
						}

						// The troop id is the text after the last underscore; for example, a
						// matching key ending in "_42" maps troop 42. Keys whose tail is not an
						// integer are skipped. When several requirements name the same troop, the
						// last one enumerated wins.
						int index = key.LastIndexOf('_');
						if (index < 0) {
							continue;
						}

						string parsedTroopId = key.Substring(index + 1);
						int tempTroopId = 0;
						if (!int.TryParse(parsedTroopId, out tempTroopId)) {
							continue;
						}

						this.troopIdToResearch[tempTroopId] = requirement;
					}
				}
			}
		}

		return troopIdToResearch.GetValueOrNull(troopId);
	}

	private HashSet<int> _validTutorialTracks = null;

	/// <summary>
	/// A tutorial track counts as valid only when its stage 1 exists, is not null, is active and
	/// passes IsCompatible; the set is built once and cached.
	/// </summary>
	public HashSet<int> validTutorialTracks() {
		if (_validTutorialTracks == null) {
			_validTutorialTracks = new HashSet<int>();

			TutorialStage firstStage = null;
			foreach (int trackId in techTree.tutorials.Keys) {
				if (techTree.tutorials[trackId].TryGetValue(1, out firstStage) && firstStage != null && firstStage.active && firstStage.IsCompatible()) {
					_validTutorialTracks.Add(trackId);
				}
			}
		}

		return _validTutorialTracks;
	}

	private Dictionary<int, List<int>> clanChestToWorldPveDropMap;

	/// <summary>
	/// Drops are grouped by clan chest id in the order they appear in clanChestWorldPveDrops. A
	/// chest with no drops has no entry, and the value comes from GetValueOrDefault.
	/// </summary>
	public List<int> WorldPveDropsForClanChest(int clanChestId) {
		if (this.clanChestToWorldPveDropMap == null) {
			GenerateClanChestToWorldPveDropMap();
		}

		return this.clanChestToWorldPveDropMap.GetValueOrDefault(clanChestId);
	}

	private void GenerateClanChestToWorldPveDropMap() {
		this.clanChestToWorldPveDropMap = new Dictionary<int, List<int>>();
		if (this.techTree.clanChestWorldPveDrops != null) {
			foreach (ClanChestWorldPveDrop drop in this.techTree.clanChestWorldPveDrops) {
				List<int> pveDrops;
				if (!this.clanChestToWorldPveDropMap.TryGetValue(drop.clanChestId, out pveDrops)) {
					pveDrops = new List<int>();
					this.clanChestToWorldPveDropMap[drop.clanChestId] = pveDrops;
				}

				pveDrops.Add(drop.worldPveId);
			}
		}
	}

	private List<Role> sortedRoles;

	/// <summary>
	/// Sorts with Role.CompareTo on a fresh copy of the role keys and caches it, so every caller
	/// shares the same list instance until the next tech tree update.
	/// </summary>
	public List<Role> GetSortedRoles() {
		if (this.sortedRoles == null) {
			sortedRoles = this.GetRoles();
			this.sortedRoles.Sort(delegate(Role role1, Role role2) {
				return role1.CompareTo(role2);
			});
		}

		return this.sortedRoles;
	}

	public List<Role> GetRoles() {
		return new List<Role>(techTree.rolesAndPermissions.Keys);
	}

	/// <summary>
	/// A role with no entry yields a new empty list; that list is not stored in the tree.
	/// </summary>
	public List<Permission> PermissionsForRole(Role role) {
		List<Permission> permissions = null;
		if (!techTree.rolesAndPermissions.TryGetValue(role, out permissions)) {
			permissions = new List<Permission>();
		}

		return permissions;
	}

	private Dictionary<UnfoldingStep, List<Unfolding>> unfoldings;

	/// <summary>
	/// Each unfolding's key string is parsed into an UnfoldingStep, so a key that names no enum
	/// value makes Enum.Parse throw. Each step's list is sorted by level ascending.
	/// </summary>
	public List<Unfolding> GetUnfoldings(UnfoldingStep unfoldingKey) {
		if (this.unfoldings == null) {
			this.unfoldings = new Dictionary<UnfoldingStep, List<Unfolding>>();
			foreach (Unfolding unfolding in techTree.unfoldings) {
				UnfoldingStep step = (UnfoldingStep)Enum.Parse(typeof(UnfoldingStep), unfolding.key);
				if (!this.unfoldings.ContainsKey(step)) {
					this.unfoldings[step] = new List<Unfolding>();
				}

				this.unfoldings[step].Add(unfolding);
			}

			// Sort each list at config time to prevent repeated sorting later
			foreach (List<Unfolding> workingList in this.unfoldings.Values) {
				workingList.Sort(delegate(Unfolding x, Unfolding y) {
					return x.level.CompareTo(y.level);
				});
			}
		}

		// Asking for a step that has no unfoldings throws KeyNotFoundException, because this is a
		// plain indexer lookup.
		return this.unfoldings[unfoldingKey];
	}

	public void Initialize() {
		// Set before Deserialize runs, so the environment variable is already in place when the
		// BinaryFormatter reads the cache files.
		System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
		KrakenApplication.Instance.remoteClient.AddResponseHook<TechTree>("tech_tree", this, this.OnTechTreeUpdate, null, null);

		// A load failure leaves the store with no tree but does not stop startup; a later server
		// update then takes the first-load path in UpdateTechTree.
		try {
			this.Deserialize();
		} catch (Exception e) {
			Logging.LogException(e, "{0}: Unable to deserialize tech tree.  Continuing without it.", this.logPrefix);
			this.techTree = null;
			this.techTreeData = null;
		}
	}

	/// <summary>
	/// Removes the patched file, so the next Deserialize falls back to the bundled tree.
	/// </summary>
	public void ClearCache() {
		if (File.Exists(this.PatchedTechtreePath)) {
			File.Delete(this.PatchedTechtreePath);
		}
		this.techTree = null;
	}

	public void OnTechTreeUpdate(TechTree techTree) {
		// Only a strictly higher version is applied; an equal or older version is ignored, and so
		// is its write to disk.
		if(this.techTree == null || techTree.version > this.techTree.version) {
			this.UpdateTechTree(techTree);
			this.Serialize();

			// Invalidate everything!
			this.enforcedLandIdOptions = null;
			// Every lazily built index is dropped here, so the next lookup rebuilds it from the
			// merged data.
			this.unenforcedLandIdOptions = null;
			this.landPveByLandId = null;
			this.equipmentSlotMap = null;
			this.relicIngredientMap = null;
			this.counterUnitsByType = null;
			this.buildingsByCountRequirementId = null;
			this.buildingsByLevelRequirementId = null;
			this.buildingTypeToBuildings = null;
			this.troopIdToResearch = null;
			this.clanChestToWorldPveDropMap = null;
			this.sortedRoles = null;
			this.unfoldings = null;
			this._validTutorialTracks = null;
		}
	}

	/// <summary>
	/// Linear scan returning the first category whose type and number both match, or null when none
	/// does.
	/// </summary>
	public RequirementCategory GetRequirementCategory(RequirementType type, int category) {
		RequirementCategory resultCategory = null;
		foreach (RequirementCategory iterCategory in techTree.requirementCategories) {
			if (iterCategory.type == type && iterCategory.category == category) {
				resultCategory = iterCategory;
				break;
			}
		}

		return resultCategory;
	}

	/// <summary>
	/// The patched copy is tried first. A patched file that fails to read or validate is deleted,
	/// so it is not retried on the next launch, and the bundled file is read instead. If both fail,
	/// the tree stays null and an error is logged.
	/// </summary>
	public void Deserialize() {
		try {
			if (File.Exists(PatchedTechtreePath)) {
				IFormatter formatter = new BinaryFormatter();
				// The binder lets the formatter resolve the types stored in the file even when
				// their assembly version differs from the running one.
				formatter.Binder = new AllowAllAssemblyVersionsDeserializationBinder();
				using (Stream stream = new FileStream(PatchedTechtreePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
					this.techTreeData = (TechTree)formatter.Deserialize(stream);
					this.techTreeData.Validate();
					this.techTree = new AccessibleTechTree(this.techTreeData);
					return;
				}
			}
		} catch (Exception e) {
			Logging.LogException(e, "{0}: Error deserializing patched tech tree, deleting it.", this.logPrefix);
			try {
				File.Delete(PatchedTechtreePath);
			} catch (Exception) {}
		}

		try {
			if (File.Exists(BundledTechtreePath)) {
				IFormatter formatter = new BinaryFormatter();
				formatter.Binder = new AllowAllAssemblyVersionsDeserializationBinder();
				using (Stream stream = new FileStream(BundledTechtreePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
					this.techTreeData = (TechTree)formatter.Deserialize(stream);
					this.techTreeData.Validate();
					this.techTree = new AccessibleTechTree(this.techTreeData);
					return;
				}
			}
		} catch (Exception e) {
			Logging.LogException(e, "{0}: Error deserializing bundled tech tree", this.logPrefix);
		}

		// No file found?  Use nulls
		this.techTree = null;
		this.techTreeData = null;
		Logging.LogError("{0}: No tech tree files could be deserialized", this.logPrefix);
	}

	/// <summary>
	/// Writes techTreeData, the raw merged data rather than the AccessibleTechTree wrapper,
	/// replacing any earlier patched file.
	/// </summary>
	public void Serialize() {
		IFormatter formatter = new BinaryFormatter();

		// Delete the previously serialized static values
		File.Delete(PatchedTechtreePath);

		// Then write the new static values
		using (Stream stream = new FileStream(PatchedTechtreePath, FileMode.Create, FileAccess.Write, FileShare.None)) {
			formatter.Serialize(stream, this.techTreeData);
			stream.Close();
		}
	}

	/// <summary>
	/// With nothing loaded, the update becomes the whole tree. Otherwise each section is merged
	/// entry by entry into techTreeData. Roles and permissions are replaced outright, and the
	/// version is taken from the update.
	/// </summary>
	public void UpdateTechTree(TechTree update) {
		if (this.techTree == null) {
			this.techTreeData = update;
			this.techTreeData.Validate();
			this.techTree = new AccessibleTechTree(update);
			return;
		}
		
		MergeDict(this.techTreeData.buildings, update.buildings);
		MergeDict(this.techTreeData.requirements, update.requirements);
		MergeDict(this.techTreeData.troops, update.troops);
		MergeDict(this.techTreeData.pves, update.pves);
		MergeDict(this.techTreeData.landPves, update.landPves);
		MergeDict(this.techTreeData.landDetails, update.landDetails);
		MergeDict(this.techTreeData.resourceNodes, update.resourceNodes);
		MergeDict(this.techTreeData.wonders, update.wonders);
		MergeDict(this.techTreeData.items, update.items);
		MergeDoubleDict(this.techTreeData.heroTiers, update.heroTiers);
		MergeDict(this.techTreeData.heroLevelCurves, update.heroLevelCurves);
		MergeDoubleDict(this.techTreeData.heroRanks, update.heroRanks);
		MergeDict(this.techTreeData.heroAbilities, update.heroAbilities);
		MergeDict(this.techTreeData.equipment, update.equipment);
		MergeDict(this.techTreeData.equipmentCurves, update.equipmentCurves);
		MergeDict(this.techTreeData.attributeCurves, update.attributeCurves);
		MergeDict(this.techTreeData.rewardContainers, update.rewardContainers);
		MergeDict(this.techTreeData.clanChests, update.clanChests);
		MergeList(this.techTreeData.clanChestWorldPveDrops, update.clanChestWorldPveDrops);
		MergeDoubleDict(this.techTreeData.tutorials, update.tutorials);
		MergeList(this.techTreeData.requirementCategories, update.requirementCategories);
		this.techTreeData.rolesAndPermissions = update.rolesAndPermissions;
		this.techTreeData.version = update.version;
	}

	/// <summary>
	/// Entries in updates overwrite entries with the same key or are added. Keys missing from
	/// updates keep their old values, and a null updates does nothing.
	/// </summary>
	private void MergeDict<T>(Dictionary<int, T> origin, Dictionary<int, T> updates) {
		if (updates == null) {
			return;
		}
		if (origin == null) {
			origin = updates;
			return;
		}
		foreach (KeyValuePair<int, T> pair in updates) {
			if (origin.ContainsKey(pair.Key)) {
				origin[pair.Key] = pair.Value;
			} else {
				origin.Add(pair.Key, pair.Value);
			}
		}
	}

	/// <summary>
	/// Inner dictionaries that exist on both sides are merged entry by entry, so an update carrying
	/// one tutorial stage replaces only that stage of its track.
	/// </summary>
	private void MergeDoubleDict<T>(Dictionary<int, Dictionary<int, T>> origin, Dictionary<int, Dictionary<int, T>> updates) {
		if (updates == null) {
			return;
		}
		if (origin == null) {
			origin = updates;
			return;
		}
		foreach (KeyValuePair<int, Dictionary<int, T>> pair in updates) {
			if (origin.ContainsKey(pair.Key)) {
				MergeDict(origin[pair.Key], pair.Value);
			} else {
				origin.Add(pair.Key, pair.Value);
			}
		}
	}

	/// <summary>
	/// Consumes updates from the front, leaving it empty. Each item replaces the first element of
	/// origin that Equals it, or is appended when none matches. For example, origin [A, B] and
	/// updates [B', C], where B' equals B, gives [A, B', C].
	/// </summary>
	private void MergeList<T>(List<T> origin, List<T> updates) {
		if (updates == null) {
			return;
		}
		while (updates.Count > 0) {
			T item = updates[0];
			updates.RemoveAt(0);
			for (int i = 0; i < origin.Count; i++) {
				if (origin[i].Equals(item)) {
					origin[i] = item;
					item = default(T);
					break;
				}
			}
			// After a match, item is reset to its default value, and this check then keeps it from
			// also being appended.
			if (item != null && !item.Equals(default(T))) {
				origin.Add(item);
			}
		}
	}

	/// <summary>
	/// Builds the land index as a side effect of ConstructableBuildingsForLand; the landId passed
	/// there only affects that call's unused return value.
	/// </summary>
	public bool isEnforcedLand(int landId) {
		if (this.enforcedLandIdOptions == null) {
			ConstructableBuildingsForLand(landId);
		}

		return this.enforcedLandIdOptions.ContainsKey(landId);
	}

	/// <summary>
	/// Buildings are classified by the levels of their count requirement. A level naming a
	/// requiredLandId adds the building to that land's list. A building with any level lacking a
	/// land id is added once to the shared unenforced list. Buildings whose count requirement is
	/// missing are logged and left out of both.
	/// </summary>
	public List<Building> ConstructableBuildingsForLand(int landId) {
		if (this.enforcedLandIdOptions == null) {
			this.enforcedLandIdOptions = new Dictionary<int, List<Building>>();
			this.unenforcedLandIdOptions = new List<Building>();

			foreach (Building building in techTree.buildings.Values) {
				bool alreadyAddedUnenforcedOption = false;
				Requirement countRequirement;
				if (!techTree.requirements.TryGetValue(building.stats[1].countRequirementId, out countRequirement)) {
					Logging.LogError("Building: max count requirement data missing for requirement id: {0}", building.stats[1].countRequirementId);
					continue;
				}

				foreach (RequirementLevel requirementLevel in countRequirement.levels.Values) {
					if (requirementLevel.requiredLandId.HasValue) {
						List<Building> specificLandBuildings;
						if (!this.enforcedLandIdOptions.TryGetValue(requirementLevel.requiredLandId.Value, out specificLandBuildings)) {
							specificLandBuildings = new List<Building>();
							this.enforcedLandIdOptions[requirementLevel.requiredLandId.Value] = specificLandBuildings;
						}

						specificLandBuildings.Add(building);
					} else if (!alreadyAddedUnenforcedOption) {
						this.unenforcedLandIdOptions.Add(building);
						alreadyAddedUnenforcedOption = true;
					}
				}
			}

			// Sort each landId type list at config time to prevent repeated sorting later
			foreach (List<Building> workingList in this.enforcedLandIdOptions.Values) {
				workingList.Sort(delegate(Building a, Building b) {
					return a.sortType.CompareTo(b.sortType);
				});
			}
			this.unenforcedLandIdOptions.Sort(delegate(Building a, Building b) {
				return a.sortType.CompareTo(b.sortType);
			});
		}

		List<Building> outBuildings;
		// Any land without its own list gets the shared unenforced list, so callers share one
		// instance.
		if (this.enforcedLandIdOptions.TryGetValue(landId, out outBuildings)) {
			return outBuildings;
		} else {
			return this.unenforcedLandIdOptions;
		}

	}

	/// <summary>
	/// Land PvEs are indexed by land id and then by landPveIndex; two PvEs with the same land and
	/// index make Add throw while the index is built. Unknown land ids or indexes return null.
	/// </summary>
	public LandPve GetLandPveByLandId(int landId, int landPveIndex) {
		if (this.landPveByLandId == null) {
			this.landPveByLandId = new Dictionary<int, Dictionary<int, LandPve>>();

			foreach (KeyValuePair<int, LandPve> pair in techTree.landPves) {
				Dictionary<int, LandPve> landPveByIndex;
				if (!this.landPveByLandId.TryGetValue(pair.Value.landId, out landPveByIndex)) {
					landPveByIndex = new Dictionary<int, LandPve>();
					this.landPveByLandId[pair.Value.landId] = landPveByIndex;
				}
				landPveByIndex.Add(pair.Value.landPveIndex, pair.Value);
			}
		}

		Dictionary<int, LandPve> pveMap;
		if (!this.landPveByLandId.TryGetValue(landId, out pveMap) || pveMap == null) {
			return null;
		}

		LandPve pve = null;
		if (!pveMap.TryGetValue(landPveIndex, out pve) || pve == null) {
			return null;
		}

		return pve;

	}

	/// <summary>
	/// A piece of equipment is listed under every type and slot in its validSlots, and each list is
	/// sorted by sortType. A type or slot with no equipment returns a new empty list that is not
	/// cached.
	/// </summary>
	public List<ExperienceUnit> EquipmentForSlot(ExperienceUnitType type, ExperienceUnitSlot slot) {
		if (this.equipmentSlotMap == null) {
			this.equipmentSlotMap = new Dictionary<ExperienceUnitType, Dictionary<ExperienceUnitSlot, List<ExperienceUnit>>>();
			foreach (KeyValuePair<int, ExperienceUnit> pair in this.techTree.equipment) {
				foreach (ExperienceUnitLocation location in pair.Value.validSlots) {
					if (!this.equipmentSlotMap.ContainsKey(location.type)) {
						this.equipmentSlotMap[location.type] = new Dictionary<ExperienceUnitSlot, List<ExperienceUnit>>();
					}

					if (!this.equipmentSlotMap[location.type].ContainsKey(location.slot)) {
						this.equipmentSlotMap[location.type][location.slot] = new List<ExperienceUnit>();
					}

					this.equipmentSlotMap[location.type][location.slot].Add(pair.Value);
				}
			}

			foreach (KeyValuePair<ExperienceUnitType, Dictionary<ExperienceUnitSlot, List<ExperienceUnit>>> typeDict in
				this.equipmentSlotMap) {
				foreach (KeyValuePair<ExperienceUnitSlot, List<ExperienceUnit>> slotDict in typeDict.Value) {
					slotDict.Value.Sort(delegate(ExperienceUnit unit1, ExperienceUnit unit2) {
						return unit1.sortType.CompareTo(unit2.sortType);
					});
				}
			}
		}

		if (!this.equipmentSlotMap.ContainsKey(type)) {
			return new List<ExperienceUnit>();
		}
		if (!this.equipmentSlotMap[type].ContainsKey(slot)) {
			return new List<ExperienceUnit>();
		}

		return this.equipmentSlotMap[type][slot];
	}

	/// <summary>
	/// Maps ingredient id to relic id to the CraftMap keys whose inputs use that ingredient. For
	/// example, if relic 7's craft entry 2 takes ingredient 15, the result for 15 contains 7 → [2].
	/// Only items of type Relic are read.
	/// </summary>
	public Dictionary<int, List<int>> RecipesForIngredient(int ingredientId) {
		if (this.relicIngredientMap == null) {
			this.relicIngredientMap = new Dictionary<int, Dictionary<int, List<int>>>();
			foreach (KeyValuePair<int, CounterUnit> pair in this.techTree.items) {
				if (pair.Value.type != CounterUnitType.Relic) {
					continue;
				}

				RelicCounterUnit relicUnit = (RelicCounterUnit)pair.Value;
				foreach (KeyValuePair<int, CounterUnitConversion> craftPair in relicUnit.CraftMap) {
					foreach (CounterUnitConversionItem conversionItem in craftPair.Value.inputCounterUnits) {
						Dictionary<int, List<int>> recipes;
						if (this.relicIngredientMap.TryGetValue(conversionItem.counterUnitId, out recipes)) {
							List<int> slots;
							if (recipes.TryGetValue(relicUnit.id, out slots)) {
								slots.Add(craftPair.Key);
							} else {
								recipes[relicUnit.id] = new List<int> { craftPair.Key };
							}
						} else {
							this.relicIngredientMap[conversionItem.counterUnitId] = new Dictionary<int, List<int>> {
								{relicUnit.id, new List<int> { craftPair.Key}}
							};
						}
					}
				}
			}
		}

		Dictionary<int, List<int>> result = null;
		// An unknown ingredient gets an empty dictionary that is stored in the index, so later
		// calls return the same instance.
		if (!this.relicIngredientMap.TryGetValue(ingredientId, out result)) {
			result = new Dictionary<int, List<int>>();
			this.relicIngredientMap[ingredientId] = result;
		}

		return result;
	}
}
