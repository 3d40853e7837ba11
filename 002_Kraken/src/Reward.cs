/*
 * Reward is a serializable value made of a type, an id and an amount, with equality based on all
 * three. Its static helpers take a reward type and id and read the matching singleton store to
 * report a display name, owned amount, cap, level, rarity, value text, sort rank, stars or biome.
 * Definitions come from TechTreeStore, and player state comes from the bank, item, equipment,
 * chest, requirement, hero and clan stores. Each helper switches on the type and returns a fixed
 * fallback ("Unknown ..." text, 0, -1 or an empty string) when a lookup misses. Owned amount, cap
 * and level accept offsetAmount and then report the value as it would be with that much less held.
 */
using System;
using System.Collections.Generic;
using JALMELIO.Extension;

[Serializable]
public class Reward : ICloneable, IEquatable<Reward> {
	/// <summary>
	/// The underlying values are explicit. A Type field left at its default reads as ROLL, because
	/// ROLL is the member with value 0; NONE is not the default.
	/// </summary>
	public enum Type {
		NONE = 9999999,
		ROLL = 0,
		JEWEL = 1,
		RESOURCE = 2,
		ITEM = 3,
		EQUIPMENT = 4,
		CHEST = 5,
		REQUIREMENT = 6,
		HERO_EXPERIENCE = 7,
		HERO_SHARD = 8,
		CLAN_CHEST_EXPERIENCE = 9,
		CLAN_CHEST_KEYS = 10,
		UNLOOTABLE_RESOURCES = 11,
		CLAN_CHEST = 12,
		SENDER_AND_CLAN_SHARED_CLAN_CHEST = 13,
		USER_ENERGY = 14,
		HERO_UNLOCK = 15,
		CLAN_ONLY_SHARED_CLAN_CHEST = 16,
	}

	/// <summary>
	/// These three fields are the whole identity of a reward: Equals, GetHashCode and Clone all use
	/// exactly these and nothing else.
	/// </summary>
	public Type rewardType;
	public int rewardId;
	public int amount;

	/// <summary>
	/// A parameterless construction yields a jewel reward with id 1 and amount 0. Clone goes
	/// through this constructor and then overwrites all three fields.
	/// </summary>
	public Reward() {
		this.rewardType = Type.JEWEL;
		this.rewardId = 1;
		this.amount = 0;
	}

	public Reward(Type rewardType, int rewardId, int amount) {
		this.rewardType = rewardType;
		this.rewardId = rewardId;
		this.amount = amount;
	}

	static AssetStore assetStore { get { return AssetStore.Instance; } }

	/// <summary>
	/// Returns a separate Reward with the same three values, so changing the copy's amount leaves
	/// this instance unchanged.
	/// </summary>
	public object Clone() {
		return new Reward {
			rewardType = this.rewardType,
			rewardId = this.rewardId,
			amount = this.amount,
		};
	}

	/// <summary>
	/// Value equality over type, id and amount, so two rewards of the same item with different
	/// amounts are not equal.
	/// </summary>
	public bool Equals(Reward other) {
		return this.rewardType == other.rewardType &&
			   this.rewardId == other.rewardId &&
			   this.amount == other.amount;
	}

	/// <summary>
	/// Only an exact Reward runtime type can match. An instance of a class derived from Reward is
	/// rejected before the field comparison.
	/// </summary>
	public override bool Equals(object obj) {
		if (obj == null) {
			return false;
		}

		if (Object.ReferenceEquals(this, obj)) {
			return true;
		}

		if (obj.GetType() != typeof(Reward)) {
			return false;
		}

		Reward rhs = (Reward)obj;
		return this.Equals(rhs);
	}

	/// <summary>
	/// Combines the same three fields that Equals compares, so equal rewards always produce equal
	/// hashes when used as dictionary keys or in sets.
	/// </summary>
	public override int GetHashCode() {
		return this.rewardType.GetHashCode() ^
			   this.rewardId.GetHashCode() ^
			   this.amount.GetHashCode();
	}

	/// <summary>
	/// Setting both minCount and maxCount to amount makes RewardDescription.countText take its
	/// single-value branch, and AsReward on the result gives back the same amount.
	/// </summary>
	public RewardDescription AsRewardDescription() {
		return new RewardDescription(this.rewardType, this.rewardId, minCount: this.amount, maxCount: this.amount);
	}

	/// <summary>
	/// Ten types return true, and GetName resolves each of them through a tech tree lookup. Every
	/// other type, including JEWEL and RESOURCE, returns false.
	/// </summary>
	public static bool ShouldShowName(Type rewardType) {
		switch (rewardType) {
			case Type.ITEM:
			case Type.EQUIPMENT:
			case Type.CHEST:
			case Type.REQUIREMENT:
			case Type.HERO_EXPERIENCE:
			case Type.HERO_SHARD:
			case Type.CLAN_CHEST:
			case Type.SENDER_AND_CLAN_SHARED_CLAN_CHEST:
			case Type.HERO_UNLOCK:
			case Type.CLAN_ONLY_SHARED_CLAN_CHEST:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Builds display text from the string containers or the tech tree. A tech tree lookup that
	/// misses yields a fixed "Unknown ..." placeholder, and types without a case, such as ROLL or
	/// USER_ENERGY, give "Unknown Reward".
	/// </summary>
	public static string GetName(Type rewardType, int rewardId) {
		switch (rewardType) {
			case Type.JEWEL:
				return SingletonBehaviour<StringContainerController>.Instance.resourceStringContainer.jewel.title;

			case Type.RESOURCE:
				// For resources, rewardId is read as a ResourceType value to select the string
				// asset.
				return SingletonBehaviour<StringContainerController>.Instance.resourceStringContainer.AssetByType((ResourceType)rewardId).title;

			case Type.ITEM: {
				CounterUnit itemUnit = null;
				// TryGetValue leaves itemUnit null on a miss, and a null itemUnit selects the
				// placeholder; the equipment, chest and requirement cases work the same way.
				Singleton<TechTreeStore>.Instance.techTree.items.TryGetValue(rewardId, out itemUnit);
				return itemUnit != null ? itemUnit.name : "Unknown Item";
			}

			case Type.EQUIPMENT: {
				ExperienceUnit equipUnit = null;
				Singleton<TechTreeStore>.Instance.techTree.equipment.TryGetValue(rewardId, out equipUnit);
				return equipUnit != null ? equipUnit.name : "Unknown Equipment";
			}

			case Type.CHEST: {
				RewardContainer chestUnit = null;
				Singleton<TechTreeStore>.Instance.techTree.rewardContainers.TryGetValue(rewardId, out chestUnit);
				return chestUnit != null ? chestUnit.name : "Unknown Chest";
			}

			case Type.REQUIREMENT: {
				Requirement requirementUnit = null;
				Singleton<TechTreeStore>.Instance.techTree.requirements.TryGetValue(rewardId, out requirementUnit);
				return requirementUnit != null ? requirementUnit.name : "Unknown Requirement";
			}

			// The hero name comes from the rank-1 entry of the hero's rank table. If the hero id
			// or its rank 1 is absent, the name stays "Unknown Dragon". The shard and unlock cases
			// repeat this lookup with different wording.
			case Type.HERO_EXPERIENCE: {
				string heroName = "Unknown Dragon";
				Dictionary<int, HeroRank> ranks;
				HeroRank firstRank;
				if (Singleton<TechTreeStore>.Instance.techTree.heroRanks.TryGetValue(rewardId, out ranks) &&
					ranks.TryGetValue(1, out firstRank)) {
					heroName = firstRank.name;
				}
				return string.Format("{0} Experience", heroName);
			}

			case Type.HERO_SHARD: {
				string heroName = "Unknown Dragon";
				Dictionary<int, HeroRank> ranks;
				HeroRank firstRank;
				if (Singleton<TechTreeStore>.Instance.techTree.heroRanks.TryGetValue(rewardId, out ranks) &&
					ranks.TryGetValue(1, out firstRank)) {
					heroName = firstRank.name;
				}
				return string.Format("{0} Shards", heroName);
			}

			case Type.HERO_UNLOCK: {
				string heroName = "Unknown Dragon";
				Dictionary<int, HeroRank> ranks;
				HeroRank firstRank;
				if (Singleton<TechTreeStore>.Instance.techTree.heroRanks.TryGetValue(rewardId, out ranks) &&
					ranks.TryGetValue(1, out firstRank)) {
					heroName = firstRank.name;
				}
				return string.Format("Unlock {0}", heroName);
			}

			case Type.CLAN_CHEST_EXPERIENCE:
				return "Clan experience";

			case Type.CLAN_CHEST_KEYS:
				return "Clan chest keys";

			// All three clan chest variants share one clanChests lookup and one text, so a chest
			// named Gold gives "Gold chests".
			case Type.CLAN_CHEST:
			case Type.SENDER_AND_CLAN_SHARED_CLAN_CHEST:
			case Type.CLAN_ONLY_SHARED_CLAN_CHEST:
				string chestName = "Unknown Clan Chest";
				ClanChest rewardContainer;
				if (Singleton<TechTreeStore>.Instance.techTree.clanChests.TryGetValue(rewardId, out rewardContainer)) {
					chestName = rewardContainer.name;
				}
				return string.Format("{0} chests", chestName);

			default:
				return "Unknown Reward";
		}
	}

	/// <summary>
	/// Reports how much of a reward the player holds, minus offsetAmount, and returns 0 when the id
	/// is not found. Most branches clamp the result at 0. REQUIREMENT ignores the offset, and hero
	/// experience and clan experience and keys are not clamped. The three clan chest types return
	/// the store's chest count regardless of rewardId and offset.
	/// </summary>
	public static int GetOwnedAmount(Type rewardType, int rewardId, int offsetAmount = 0) {
		switch (rewardType) {
			case Type.JEWEL:
				return Math.Max(0, Singleton<BankStore>.Instance.bankAccountAmounts.GetValueOrDefault(2) - offsetAmount);

			case Type.RESOURCE:
				Resource resourceUnit;
				if (Singleton<ResourceStore>.Instance.displayedResources.TryGetValue(rewardId, out resourceUnit)) {
					// The resource amount is cast to int before subtracting. For example, 120 held
					// with an offset of 50 gives 70, and an offset of 200 clamps to 0.
					return Math.Max(0, (int)resourceUnit.amount - offsetAmount);
				}
				return 0;

			case Type.ITEM:
				UserCounterUnit itemUnit = null;
				if (Singleton<ItemStore>.Instance.userItems.TryGetValue(rewardId, out itemUnit)) {
					return Math.Max(0, itemUnit.count - offsetAmount);
				}
				return 0;

			case Type.EQUIPMENT:
				UserExperienceUnit equipUnit = null;
				if (Singleton<EquipmentStore>.Instance.unitMappedUserEquipment.TryGetValue(rewardId, out equipUnit)) {
					// For equipment, the owned amount is its accumulated experience rather than a
					// count.
					return Math.Max(0, equipUnit.experience - offsetAmount);
				}
				return 0;

			case Type.CHEST: {
				UserRewardContainer chestUnit = null;
				if (Singleton<ChestStore>.Instance.chests.TryGetValue(rewardId, out chestUnit)) {
					return Math.Max(0, chestUnit.count - offsetAmount);
				}
				return 0;
			}

			case Type.REQUIREMENT: {
				UserRequirement requirementUnit = null;
				if (Singleton<RequirementStore>.Instance.userRequirements.TryGetValue(rewardId, out requirementUnit)) {
					// Returns the requirement's current level, and offsetAmount has no effect
					// here.
					return requirementUnit.level;
				}
				return 0;
			}

			case Type.HERO_EXPERIENCE:
				UserHero heroExpUnit;
				if (Singleton<HeroStore>.Instance.userHeroes.TryGetValue(rewardId, out heroExpUnit) &&
					heroExpUnit != null &&
					heroExpUnit.active) {
					// Only an active hero counts. Without an offset, the result is experience
					// inside the current level. With an offset, the level range is found again for
					// experience minus the offset (clamped at 0 for the lookup), and progress is
					// measured from that range's lower threshold. Example: experience 1500 with
					// offset 600 looks up 900; if that lower level requires 800, the result is
					// 1500 - 600 - 800 = 100.
					if (offsetAmount == 0) {
						return (int)(heroExpUnit.experience - heroExpUnit.levelExperienceStart);
					} else {
						var hlcLowerMeta = heroExpUnit.LevelCurve.GetLevelRangeForExperience(System.Math.Max(0, heroExpUnit.experience - offsetAmount)).lowerLevel;
						return (int)(heroExpUnit.experience - offsetAmount - hlcLowerMeta.experienceRequired);
					}
				}
				return 0;

			case Type.HERO_SHARD:
				UserHero heroUnit;
				if (Singleton<HeroStore>.Instance.userHeroes.TryGetValue(rewardId, out heroUnit) &&
					heroUnit != null) {
					// While a rank timer exists for this hero type, shards are counted above
					// RankShardsEnd (0 when unset); otherwise they are counted above
					// rankShardsStart. For example, 30 shards, start 20, offset 5 and no timer
					// give 5.
					bool promoting = Singleton<HeroStore>.Instance.heroRankTimers.ContainsKey(heroUnit.heroType);
					int base_shards;
					if (promoting) {
						base_shards = heroUnit.RankShardsEnd.HasValue ? heroUnit.RankShardsEnd.Value : 0;
					} else {
						base_shards = heroUnit.rankShardsStart;
					}
					return Math.Max(0, heroUnit.shards - offsetAmount - base_shards);
				}
				return 0;

			case Type.HERO_UNLOCK:
				UserHero dragonUnit;
				if (Singleton<HeroStore>.Instance.userHeroes.TryGetValue(rewardId, out dragonUnit) &&
					dragonUnit != null) {
					// Unlock is treated as a 0/1 amount, so any positive offset yields 0.
					var unlocked = dragonUnit.unlocked ? 1 : 0;
					return Math.Max(0, unlocked - offsetAmount);
				}
				return 0;

			case Type.CLAN_CHEST_EXPERIENCE:
				// Both clan stat branches return 0 when rewardStats.val is null. Otherwise, an
				// offset larger than the stored value makes the result negative.
				ClanChestRewardStats stats = Singleton<ClanRewardStore>.Instance.rewardStats.val;
				if (stats != null) {
					return (int)(stats.experience - offsetAmount - stats.levelExperienceStart);
				}
				return 0;

			case Type.CLAN_CHEST_KEYS:
				stats = Singleton<ClanRewardStore>.Instance.rewardStats.val;
				if (stats != null) {
					return stats.keys - offsetAmount;
				}
				return 0;

			case Type.CLAN_CHEST:
			case Type.SENDER_AND_CLAN_SHARED_CLAN_CHEST:
			case Type.CLAN_ONLY_SHARED_CLAN_CHEST:
				return Singleton<ClanRewardStore>.Instance.chests.Count;

			default:
				return 0;
		}
	}

	/// <summary>
	/// Returns the upper figure for a reward type. The data supplies no cap for jewels, resources,
	/// chests, clan chests, items without maxCount, or shard ranks without an end, and those cases
	/// give -1. A missing definition or hero gives 0. Hero experience, shard and clan experience
	/// caps span from the same start values that GetOwnedAmount subtracts.
	/// </summary>
	public static int GetOwnedCap(Type rewardType, int rewardId, int offsetAmount = 0) {
		switch (rewardType) {
			case Type.JEWEL:
				return -1;

			case Type.RESOURCE:
				return -1;

			case Type.ITEM:
				CounterUnit itemUnit = null;
				if (Singleton<TechTreeStore>.Instance.techTree.items.TryGetValue(rewardId, out itemUnit)) {
					return itemUnit.maxCount.HasValue ? itemUnit.maxCount.Value : -1;
				}
				return 0;

			case Type.EQUIPMENT:
				UserExperienceUnit equipmentUnit = null;
				// Owned equipment asks its unit for ExperienceRequired. Unowned equipment falls
				// back to the first level's experienceCost on the curve named by levelCurveId, and
				// a miss on either lookup gives 0.
				if (Singleton<EquipmentStore>.Instance.unitMappedUserEquipment.TryGetValue(rewardId, out equipmentUnit)) {
					return equipmentUnit.ExperienceRequired();
				} else {
					ExperienceUnit rewdUnit;
					ExperienceUnitLevelCurve rewardLevel;
					if (Singleton<TechTreeStore>.Instance.techTree.equipment.TryGetValue(rewardId, out rewdUnit) &&
						Singleton<TechTreeStore>.Instance.techTree.equipmentCurves.TryGetValue(rewdUnit.levelCurveId, out rewardLevel)) {
						return rewardLevel.levels[0].experienceCost;
					}
				}
				return 0;

			case Type.CHEST:
				return -1;

			case Type.REQUIREMENT:
				Requirement requirementUnit = null;
				if (Singleton<TechTreeStore>.Instance.techTree.requirements.TryGetValue(rewardId, out requirementUnit)) {
					// A requirement's cap is its number of defined levels, while GetOwnedAmount
					// returns its current level.
					return requirementUnit.levels.Count;
				}
				return 0;

			case Type.HERO_EXPERIENCE:
				UserHero heroExpUnit;
				if (Singleton<HeroStore>.Instance.userHeroes.TryGetValue(rewardId, out heroExpUnit) &&
					heroExpUnit != null &&
					heroExpUnit.active) {
					// Without an offset and with a known end, the span is end minus start.
					// Otherwise the range is recomputed for experience minus the offset, and the
					// span is the upper threshold minus the lower, with a missing lower counted as
					// 0. For example, thresholds 800 and 1200 give 400.
					if (offsetAmount == 0 &&
						heroExpUnit.levelExperienceEnd.HasValue) {
						return (int)(heroExpUnit.levelExperienceEnd.Value - heroExpUnit.levelExperienceStart);
					} else {
						HeroLevelRange hlr = heroExpUnit.LevelCurve.GetLevelRangeForExperience(System.Math.Max(0, heroExpUnit.experience - offsetAmount));
						return (int)(
							(hlr.upperLevel != null ? hlr.upperLevel.experienceRequired : -1) -
							(hlr.lowerLevel != null ? hlr.lowerLevel.experienceRequired : 0)
						);
					}
				}
				return 0;

			case Type.HERO_SHARD:
				UserHero heroUnit;
				if (Singleton<HeroStore>.Instance.userHeroes.TryGetValue(rewardId, out heroUnit) &&
					heroUnit != null &&
					heroUnit.active) {
					// The shard cap is the width of the current rank, so start 20 and end 50 give
					// 30. It requires an active hero, and a missing end gives -1.
					if (heroUnit.RankShardsEnd.HasValue) {
						return heroUnit.RankShardsEnd.Value - heroUnit.rankShardsStart;
					}
					return -1;
				}
				return 0;

			case Type.HERO_UNLOCK:
				// The unlock cap is always 1, matching the 0/1 owned amount.
				return 1;

			case Type.CLAN_CHEST_EXPERIENCE:
				ClanChestRewardStats stats = Singleton<ClanRewardStore>.Instance.rewardStats.val;
				// This branch needs levelExperienceEnd to be set, and both values are cast to int
				// before subtracting.
				if (stats != null && stats.levelExperienceEnd != null) {
					return (int)stats.levelExperienceEnd - (int)stats.levelExperienceStart;
				}
				return 0;

			case Type.CLAN_CHEST_KEYS:
				stats = Singleton<ClanRewardStore>.Instance.rewardStats.val;
				if (stats != null) {
					// The keys cap comes from ConfigStore rather than from the stats, which only
					// gate it. With no stats, this branch returns -1, not 0.
					return Singleton<ConfigStore>.Instance.keysForClanChest;
				}
				return -1;

			case Type.CLAN_CHEST:
			case Type.SENDER_AND_CLAN_SHARED_CLAN_CHEST:
			case Type.CLAN_ONLY_SHARED_CLAN_CHEST:
				return -1;

			default:
				return 0;
		}
	}

	/// <summary>
	/// Equipment and requirements report their stored levels, hero experience reports the hero
	/// level, hero shards report the rank, and clan experience reports the clan stats level. Every
	/// other type, clan chests included, gives 0.
	/// </summary>
	public static int GetCurrentLevel(Type rewardType, int rewardId, int offsetAmount = 0) {
		switch (rewardType) {
			case Type.EQUIPMENT:
				UserExperienceUnit equipmentUnit = null;
				if (Singleton<EquipmentStore>.Instance.unitMappedUserEquipment.TryGetValue(rewardId, out equipmentUnit)) {
					return equipmentUnit.level;
				}
				return 0;

			case Type.REQUIREMENT:
				UserRequirement requirementUnit = null;
				if (Singleton<RequirementStore>.Instance.userRequirements.TryGetValue(rewardId, out requirementUnit)) {
					return requirementUnit.level;
				}
				return 0;

			case Type.HERO_EXPERIENCE:
				UserHero heroExpUnit;
				if (Singleton<HeroStore>.Instance.userHeroes.TryGetValue(rewardId, out heroExpUnit) &&
					heroExpUnit != null &&
					heroExpUnit.active) {
					if (offsetAmount == 0) {
						return heroExpUnit.level;
					} else {
						// With an offset, the level is the lowerId of the range that holds
						// experience minus the offset (clamped at 0). This is the level the hero
						// would have with that much less experience.
						HeroLevelRange hlcRange = heroExpUnit.LevelCurve.GetLevelRangeForExperience(System.Math.Max(0, heroExpUnit.experience - offsetAmount));
						return hlcRange.lowerId;
					}
				}
				return 0;

			case Type.HERO_SHARD:
				UserHero heroUnit;
				if (Singleton<HeroStore>.Instance.userHeroes.TryGetValue(rewardId, out heroUnit) &&
					heroUnit != null &&
					heroUnit.active) {
					return heroUnit.heroRank;
				}
				return 0;

			case Type.CLAN_CHEST_EXPERIENCE:
				ClanChestRewardStats stats = Singleton<ClanRewardStore>.Instance.rewardStats.val;
				if (stats != null) {
					return stats.level;
				}
				return 0;

			case Type.CLAN_CHEST:
			case Type.SENDER_AND_CLAN_SHARED_CLAN_CHEST:
			case Type.CLAN_ONLY_SHARED_CLAN_CHEST:
				return 0;

			default:
				return 0;
		}
	}

	/// <summary>
	/// Only equipment and items read a rarity from data. A missed lookup and every unlisted type
	/// share the value 1.
	/// </summary>
	public static int GetRarity(Type rewardType, int rewardId) {
		switch (rewardType) {
			case Type.EQUIPMENT:
				ExperienceUnit equipmentUnit;
				if (Singleton<TechTreeStore>.Instance.techTree.equipment.TryGetValue(rewardId, out equipmentUnit)) {
					return equipmentUnit.rarity;
				}
				return 1;

			case Type.ITEM:
				CounterUnit itemUnit;
				if (Singleton<TechTreeStore>.Instance.techTree.items.TryGetValue(rewardId, out itemUnit)) {
					return itemUnit.rarity;
				}
				return 1;

			case Type.HERO_SHARD:
			case Type.HERO_UNLOCK:
				return 3;

			case Type.JEWEL:
			case Type.CLAN_CHEST_EXPERIENCE:
			case Type.CLAN_CHEST_KEYS:
				return 2;

			default:
				return 1;
		}
	}

	/// <summary>
	/// Produces value text only for items; a missing item or an unhandled type gives an empty
	/// string. Food, energy and token items show DisplayValue as a number, speedups and shields
	/// show it as an abbreviated duration, and relics show their star count.
	/// </summary>
	public static string GetValue(Type rewardType, int rewardId) {
		switch (rewardType) {
			case Type.ITEM:
				CounterUnit itemUnit;
				Singleton<TechTreeStore>.Instance.techTree.items.TryGetValue(rewardId, out itemUnit);
				if (itemUnit == null) {
					return string.Empty;
				}
				switch (itemUnit.type) {
					case CounterUnitType.DragonFood:
					case CounterUnitType.PveEnergy:
					case CounterUnitType.ResourceToken:
					case CounterUnitType.PointsToken:
						InventoryCounterUnit inventoryUnit = itemUnit as InventoryCounterUnit;
						return KrakenUtility.FormatDecimal(inventoryUnit.DisplayValue, true, true);
					case CounterUnitType.SpeedupToken:
					case CounterUnitType.Shield:
						inventoryUnit = itemUnit as InventoryCounterUnit;
						// DisplayValue is read as seconds, so 3600 becomes a one-hour TimeSpan
						// before formatting.
						return KrakenUtility.FormatAbbreviatedTimeSpan(TimeSpan.FromSeconds(inventoryUnit.DisplayValue), true);
					case CounterUnitType.Relic:
						RelicCounterUnit relicUnit = itemUnit as RelicCounterUnit;
						return KrakenUtility.FormatDecimal(relicUnit.stars, false, false);
					default:
						return string.Empty;
				}

			default:
				return string.Empty;
		}
	}

	/// <summary>
	/// Returns the per-type rank from the sortOrderByType table of the RewardDisplayOrder asset.
	/// RewardDescriptionComparer orders by this rank before anything else.
	/// </summary>
	public static int GetRewardTypeSortRank(Type rewardType) {
		return SingletonScriptableObject<RewardDisplayOrder>.Instance.sortOrderByType.GetValueOrDefault(rewardType);
	}

	/// <summary>
	/// Returns the rank within a type, taken from the definition's own sort field: sortType,
	/// sortingOrder or sortRank depending on the type. A missing definition or any other type gives
	/// 0. RewardDescription.realSortOrder falls back to this when no sortOrder is set.
	/// </summary>
	public static int GetSortRank(Type rewardType, int rewardId) {
		switch (rewardType) {
			case Type.ITEM: {
				CounterUnit itemUnit = null;
				Singleton<TechTreeStore>.Instance.techTree.items.TryGetValue(rewardId, out itemUnit);
				return itemUnit != null ? itemUnit.sortType : 0;
			}

			case Type.EQUIPMENT: {
				ExperienceUnit equipUnit = null;
				Singleton<TechTreeStore>.Instance.techTree.equipment.TryGetValue(rewardId, out equipUnit);
				return equipUnit != null ? equipUnit.sortType : 0;
			}

			case Type.CHEST: {
				RewardContainer chestUnit = null;
				Singleton<TechTreeStore>.Instance.techTree.rewardContainers.TryGetValue(rewardId, out chestUnit);
				return chestUnit != null ? chestUnit.sortingOrder : 0;
			}

			case Type.REQUIREMENT: {
				Requirement itemUnit = null;
				Singleton<TechTreeStore>.Instance.techTree.requirements.TryGetValue(rewardId, out itemUnit);
				return itemUnit != null ? itemUnit.sortRank : 0;
			}

			default:
				return 0;
		}
	}

	public static int GetStars(Type rewardType, int rewardId) {
		switch (rewardType) {
			case Type.ITEM:
				CounterUnit itemUnit = null;
				Singleton<TechTreeStore>.Instance.techTree.items.TryGetValue(rewardId, out itemUnit);
				// Only relic items carry stars. Other items, a missing item and all other types
				// give 0.
				if (itemUnit != null && itemUnit is RelicCounterUnit) {
					return (itemUnit as RelicCounterUnit).stars;
				}
				return 0;

			default:
				return 0;
		}
	}

	/// <summary>
	/// Only hero shards have a biome, taken from tier 1 of the hero's tier table. A missing or null
	/// table or tier gives 0.
	/// </summary>
	public static int GetBiome(Type rewardType, int rewardId) {
		switch (rewardType) {
			case Type.HERO_SHARD:
				Dictionary<int, HeroTier> hero_tiers;
				if (Singleton<TechTreeStore>.Instance.techTree.heroTiers.TryGetValue(rewardId, out hero_tiers) && hero_tiers != null) {
					HeroTier tier_1;
					if (hero_tiers.TryGetValue(1, out tier_1) && tier_1 != null) {
						return tier_1.biome;
					}
				}
				return 0;

			default:
				return 0;
		}
	}
}
