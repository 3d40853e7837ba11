/*
 * Shared realm helpers. The file holds the display data for troops and heroes, spawn and facing
 * geometry for the characters on a tile, and a lazily computed table of sprite sorting bands. It
 * also creates characters, picks destinations for marches, decides whether a combat activity is
 * current or next at its site, orders troops, and maps owners to display colours. The sorting
 * getters all call CalculateSortingOrders first, so the bands are filled on first use from the
 * biome enum size.
 */
using JALMELIO;
using JALMELIO.Extension;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Carries the troop id, level, stats and count to RealmTroopController.Setup through its
/// parameters array.
/// </summary>
public class DisplayedTroop {
	public int troopId;
	public int level;
	public TroopStats stats;
	public ulong amount;
}

/// <summary>
/// Carries the hero type and rank to RealmDragonController.Setup, which uses them to look up
/// assets. Its stats name becomes the object name.
/// </summary>
public class DisplayedHero {
	public int heroType;
	public int heroRank;
	public int heroTier;
	public int level;
	public HeroRank stats;
}

public class RealmHelper {
	public enum OwnerColorType {
		CLAN,
		ENEMY,
		OTHER,
		NONE
	}
	
	/// <summary>
	/// The lowest band starts at the minimum value of a signed 16-bit number, and every later band
	/// is laid out upward from it.
	/// </summary>
	public static readonly int BASE_SORTING_ORDER = -32768;
	static bool sortOrdersCalculated = false;
    public static readonly int CHARACTER_COUNT = 3;
    public static readonly float CHARACTER_TOTAL_ANGLE = 120;
    /// <summary>
    /// Values run from 0 to 0.75, in ascending order, one for each character.
    /// </summary>
    public static readonly float[] CHARACTER_NUMBER_THRESHOLDS = new float[] { 0.0f, 0.5f, 0.75f };
    public static readonly float FRONTLINE_SPAWN_DISTANCE = RealmLayoutTileController.TILE_SIZE * 0.15f;
    public static readonly float BACKLINE_SPAWN_DISTANCE = RealmLayoutTileController.TILE_SIZE * 0.10f;
    /// <summary>
    /// These multipliers scale FRONTLINE_SPAWN_DISTANCE in CalculateCharacterPosition, so 1.4 puts
    /// a character 40 percent farther out.
    /// </summary>
    public static readonly float MARCH_DRAGON_DISTANCE_MULTIPLIER = 1.4f;
    public static readonly float PVE_CHARACTER_DISTANCE_MULTIPLIER = 1.4f;
    public static readonly float GATHERING_TROOP_DISTANCE_MULTIPLIER = 1.4f;
    public static readonly float GATHERING_DRAGON_DISTANCE_MULTIPLIER = 2.7f;

    /// <summary>
    /// Attackers gather around the lower centre, with two dragons 0.3 tiles to either side and the
    /// third at the centre. The defensive list mirrors this around the upper centre.
    /// </summary>
    public static readonly Vector2[] OFFENSIVE_DRAGON_POSITIONS = new Vector2[] {
        RealmLayoutTileController.TILE_LOWER_CENTER + Vector2.left * RealmLayoutTileController.TILE_SIZE * 0.3f,
        RealmLayoutTileController.TILE_LOWER_CENTER + Vector2.right * RealmLayoutTileController.TILE_SIZE * 0.3f,
        RealmLayoutTileController.TILE_LOWER_CENTER
    };
    public static readonly Vector2[] DEFENSIVE_DRAGON_POSITIONS = new Vector2[] {
        RealmLayoutTileController.TILE_UPPER_CENTER + Vector2.right * RealmLayoutTileController.TILE_SIZE * 0.3f,
        RealmLayoutTileController.TILE_UPPER_CENTER + Vector2.left * RealmLayoutTileController.TILE_SIZE * 0.3f,
        RealmLayoutTileController.TILE_UPPER_CENTER
    };

    private static Vector2? _realmObjectOffset;
    /// <summary>
    /// Computed once from Screen.height on first read and cached after that. A height of 1200 gives
    /// (0, -200), and later screen resizes do not change it.
    /// </summary>
    public static Vector2 OBJECT_ONSCREEN_OFFSET {
        get {
            if (!_realmObjectOffset.HasValue) {
                _realmObjectOffset = new Vector2(0, -Screen.height / 6f);
            }
            return _realmObjectOffset.Value;
        }
    }

	static int terrainSortingOrder;
	static int terrainElevationSortingOrder;
	static int decalSortingOrder;
	static int propSortingOrder;
	static int indicatorSortingOrder;
	static int objectBaseSortingOrder;
	static int siteSortingOrder;
	static int marchSortingOrder;
	static int activitySortingOrder;
	/// <summary>
	/// Each band starts one past the previous band's start plus that band's step. With a biome
	/// value N of 5, for example: terrain is -32768, elevation -32762, decal -32756, prop -32740,
	/// indicator -32724, object base -32713, site -32702, march -32691 and activity -32680. Terrain
	/// and elevation steps of N leave room for one offset per biome value, and decal and prop steps
	/// of 3N leave room for their scaled offsets.
	/// </summary>
	static void CalculateSortingOrders() {
		if (!sortOrdersCalculated) {
			int biomeCount = RealmMapBiomeExtensions.GetLargestEnumValue();
			int terrainOrderStepSize = biomeCount;
			int terrainElevationOrderStepSize = biomeCount;
			int decalOrderStepSize = 3 * biomeCount;
			int propOrderStepSize = 3 * biomeCount;

			int maxDecalOrder = 10;
			int maxPropOrder = 10;
			int maxIndicatorOrder = 10;
			int maxMarchOrder = 10;

			terrainSortingOrder = BASE_SORTING_ORDER;
			terrainElevationSortingOrder = terrainSortingOrder + terrainOrderStepSize + 1;
			decalSortingOrder = terrainElevationSortingOrder + terrainElevationOrderStepSize + 1;
			propSortingOrder = decalSortingOrder + decalOrderStepSize + 1;
			indicatorSortingOrder = propSortingOrder + propOrderStepSize + 1;
			objectBaseSortingOrder = indicatorSortingOrder + maxIndicatorOrder + 1;
			siteSortingOrder = objectBaseSortingOrder + maxDecalOrder + 1;
			marchSortingOrder = siteSortingOrder + maxPropOrder + 1;
			activitySortingOrder = marchSortingOrder + maxMarchOrder + 1;
			sortOrdersCalculated = true;
		}
	}

    public static int GetTerrainSortingOrder(RealmMapBiome biome) {
        CalculateSortingOrders();
        // Adds the biome's integer value, which stays inside the band while it is no more than the
        // enum's largest value.
        return terrainSortingOrder + (int)biome;
    }

    public static int GetTerrainElevationSortingOrder(RealmMapBiome biome) {
        CalculateSortingOrders();
        return terrainElevationSortingOrder + (int)biome;
    }

    public static int GetDecalSortingOrder(RealmLayoutElement[] elements, int index) {
        CalculateSortingOrders();
        // index must be a valid index into elements. The offset is (1 + sortOrderAdjustment) times
        // the biome value: biome 2 with an adjustment of 1 gives decal start plus 4, and biome 0
        // always lands on the band start.
        int adjustment = 1 + elements[index].sortOrderAdjustment;
        int biomeOrderCount = (int)elements[index].biome;
        return decalSortingOrder + (adjustment * biomeOrderCount);
    }

    public static int GetPropSortingOrder(RealmLayoutElement[] elements, int index) {
        CalculateSortingOrders();
        int adjustment = 1 + elements[index].sortOrderAdjustment;
        int biomeOrderCount = (int)elements[index].biome;
        return propSortingOrder + (adjustment * biomeOrderCount);
    }

    public static int GetIndicatorSortingOrder() {
        CalculateSortingOrders();
        return indicatorSortingOrder;
    }

    public static int GetObjectBaseSortingOrder() {
        CalculateSortingOrders();
        return objectBaseSortingOrder;
    }

    public static int GetSiteSortingOrder() {
        CalculateSortingOrders();
        return siteSortingOrder;
    }

    public static int GetMarchSortingOrder() {
        CalculateSortingOrders();
        return marchSortingOrder;
    }

    public static int GetActivitySortingOrder() {
        CalculateSortingOrders();
        return activitySortingOrder;
    }

    /// <summary>
    /// A non-null hero always wins, and troop is only used when hero is null. Setup runs before the
    /// character is moved into container. The local position is then set directly, so the world
    /// position kept by SetParent is overwritten.
    /// </summary>
    public static RealmCharacterController CreateCharacter(GameObject characterParent, Transform container, DisplayedTroop troop, DisplayedHero hero, CombatSide side, Vector2 position) {
        RealmCharacterController character = null;
        if (hero != null) {
            RealmDragonController dragonController = SingletonBehaviour<RealmController>.Instance.InstantiateRealmDragon();
            dragonController.Setup(characterParent, RealmCharacterType.Dragon, side, hero);
            character = dragonController;
        }
        else {
            RealmTroopController troopController = SingletonBehaviour<RealmController>.Instance.InstantiateRealmTroop();
            troopController.Setup(characterParent, RealmCharacterType.Troop, side, troop);
            character = troopController;
        }
		character.transform.SetParent(container, true);
		character.transform.localPosition = position;

		return character;
    }

    public static Vector2 CalculateCharacterDestinationPosition(March march, RealmCharacterController character, float angle, bool offensiveToTent) {
        Vector2 destinationPosition = Vector2.zero;
        // A returning march always heads to the upper centre, whatever its type.
        if (!march.returning) {
            switch (march.marchType) {
                case MarchType.USER_OFFENSIVE_STATIC: {
                    if (offensiveToTent) {
                        // Offensive marches bound for a tent use the stored position of their
                        // target combat activity, or the lower centre if none is recorded.
                        RealmKey activityKey = RealmObject.GetObjectKey((int)MapType.COMBAT, (int)march.targetActivityId);
                        destinationPosition = Singleton<RealmStore>.Instance.activityPositions.GetValueOrDefault(activityKey, RealmLayoutTileController.TILE_LOWER_CENTER);
                    } else if (character.character == RealmCharacterType.Dragon) {
                        destinationPosition = CalculateCharacterPosition(RealmLayoutTileController.TILE_BOTTOM, RealmLayoutTileController.TILE_UPPER_CENTER, angle, MARCH_DRAGON_DISTANCE_MULTIPLIER, true);
                    } else {
                        destinationPosition = CalculateCharacterPosition(RealmLayoutTileController.TILE_BOTTOM, RealmLayoutTileController.TILE_UPPER_CENTER, angle, 1.0f, true);
                    }
                    break;
                }
                case MarchType.USER_DEFENSIVE: {
                    destinationPosition = RealmLayoutTileController.TILE_UPPER_CENTER;
                    break;
                }
                case MarchType.USER_GATHERING: {
                    if (character.character == RealmCharacterType.Dragon) {
                        destinationPosition = CalculateCharacterPosition(RealmLayoutTileController.TILE_BOTTOM, RealmLayoutTileController.TILE_UPPER_CENTER, angle, MARCH_DRAGON_DISTANCE_MULTIPLIER, true);
                    } else {
                        // Gathering troops are not placed on the circle, so they spread along a
                        // horizontal line. Gathering dragons stay on the circle at 1.4 times the
                        // distance.
                        destinationPosition = CalculateCharacterPosition(RealmLayoutTileController.TILE_BOTTOM, RealmLayoutTileController.TILE_UPPER_CENTER, angle, 1.0f, false);
                    }
                    break;
                }
                case MarchType.USER_SCOUTING: {
                    destinationPosition = RealmLayoutTileController.TILE_TOP;
                    break;
                }
                case MarchType.USER_CASTING: {
                    destinationPosition = RealmLayoutTileController.TILE_TOP_LEFT;
                    break;
                }
                default: {
                    destinationPosition = RealmLayoutTileController.TILE_LOWER_CENTER;
                    break;
                }
            }
        } else {
            destinationPosition = RealmLayoutTileController.TILE_UPPER_CENTER;
        }
        return destinationPosition;
    }

    /// <summary>
    /// Rotates the unit direction from self toward other by angle degrees about Z and steps
    /// FRONTLINE_SPAWN_DISTANCE times the multiplier along it. With onCircumference false, the
    /// distance is divided by the direction's vertical size so every angle ends at the same height.
    /// For example, straight up rotated by 60 gives (-0.866, 0.5), the distance doubles, and the
    /// vertical offset stays at one distance.
    /// </summary>
    public static Vector2 CalculateCharacterPosition(Vector2 selfPosition, Vector2 otherPosition, float angle, float distanceMultiplier = 1.0f, bool onCircumference = false) {
        float finalSpawnDistance = FRONTLINE_SPAWN_DISTANCE * distanceMultiplier;
        Vector2 direction = Quaternion.Euler(0, 0, angle) * (otherPosition - selfPosition).normalized;
        if (!onCircumference) {
            float verticalMagnitude = Mathf.Abs(direction.y);
            // The 0.0001 threshold avoids dividing by zero when the rotated direction is almost
            // horizontal.
            finalSpawnDistance = verticalMagnitude > 0.0001f ? finalSpawnDistance / verticalMagnitude : finalSpawnDistance;
        }
        return selfPosition + direction * finalSpawnDistance;
    }

    /// <summary>
    /// Spreads CHARACTER_TOTAL_ANGLE evenly and orders the results outermost first, alternating
    /// sides. For 3 the step is 60 and the start is -60, giving [60, -60, 0]. For 4 the step is 40,
    /// giving [60, -60, 20, -20]. A count of 1 gives [0], and zero or a negative count returns
    /// null.
    /// </summary>
    public static float[] CalculateCharacterAngles(int characterTotal) {
        if (characterTotal <= 0) {
            return null;
        }

        float characterAngleStep = 0.0f;
        if (characterTotal > 1) {
            characterAngleStep = CHARACTER_TOTAL_ANGLE / (characterTotal - 1);
        }

        float[] characterAngles = new float[characterTotal];
        float angleStart = -(characterTotal - 1) / 2.0f * characterAngleStep;
        int characterMiddle = characterAngles.Length;
        for (int index = 0, length = characterAngles.Length; index < length; index++) {
            // Even indexes count down from the top slot and odd indexes count up from slot 0.
            int reversedMultiplier = index % 2 == 0 ? characterMiddle - (index / 2) - 1 : index / 2;
            characterAngles[index] = angleStart + (characterAngleStep * reversedMultiplier);
        }
        return characterAngles;
    }

    public static bool IsCombatActivityCurrentOrNext(Activity activity) {
        // A null activity counts as current.
        if (activity == null) {
            return true;
        }

        if (activity.activityType != ActivityType.COMBAT) {
            return false;
        }

        System.DateTime serverTime = Singleton<TimeSyncStore>.Instance.CurrentServerTime;
        // A combat activity whose end time has not yet passed is current.
        if (activity.endTime != null && activity.EndDateTime.Value >= serverTime) {
            return true;
        }

        // A scheduled activity is next unless another combat activity at the same site is still
        // running, or is scheduled earlier and its start has not yet passed. An activity that has
        // neither time set is not current.
        if (activity.scheduledTime != null) {
            Dictionary<RealmKey, Activity> activities;
            if (Singleton<RealmStore>.Instance.activitiesBySite.TryGetValue(activity.siteKey, out activities) && activities != null) {
                foreach (Activity otherActivity in activities.Values) {
                    if (otherActivity.activityType != ActivityType.COMBAT) {
                        continue;
                    }

                    if (otherActivity.endTime != null && otherActivity.EndDateTime.Value >= serverTime) {
                        return false;
                    }
                    if (otherActivity.scheduledTime != null &&
                        otherActivity.ScheduledDateTime.Value >= serverTime &&
                        otherActivity.scheduledTime.Value < activity.scheduledTime.Value) {
                        return false;
                    }
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sorts null entries last and the rest by descending troopId. Ids 3 and 7 give 3.CompareTo(7)
    /// = -1, which is negated to 1, so 7 comes first.
    /// </summary>
    public static int CompareTroops(DisplayedTroop t1, DisplayedTroop t2) {
		if (t1 == null && t2 == null) {
			return 0;
		}
		if (t1 == null) {
			return 1;
		}
		if (t2 == null) {
			return -1;
		}

		return -t1.troopId.CompareTo(t2.troopId);
	}

	/// <summary>
	/// The branches are checked in order: PvE is always ENEMY, a shared group is CLAN, and any
	/// other group is ENEMY. With no group, only the current user's own objects are CLAN. Every
	/// branch assigns a value, so NONE is never returned.
	/// </summary>
	public static OwnerColorType GetOwnerColorType(int? ownerUserId, int? ownerGroupId, bool isPve = false) {
		OwnerColorType color = OwnerColorType.NONE;

		int? groupId = Singleton<GroupStore>.Instance.groupId;
		if (isPve) {
			color = OwnerColorType.ENEMY;
		} else if (ownerGroupId.HasValue && groupId.HasValue && ownerGroupId == groupId) {
			color = OwnerColorType.CLAN;
		} else if (ownerGroupId.HasValue) {
			color = OwnerColorType.ENEMY;
		} else {
			color = (ownerUserId.HasValue && ownerUserId == UserStore.Instance.gameUser.userId && ownerUserId.HasValue) ?
				OwnerColorType.CLAN : OwnerColorType.ENEMY;
		}

		return color;
	}

}
