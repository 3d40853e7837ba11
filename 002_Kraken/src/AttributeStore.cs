/*
 * Keeps the player's numeric game attributes up to date and answers queries over them. Building,
 * requirement and equipment data from the tech tree are each folded into their own per-source
 * dictionary, and MergeAttributes then combines the three into the observable attributes
 * dictionary, adding cumulative keys and taking the maximum of the others. Hero tier, relic and
 * rank data are kept apart in per-hero dictionaries and are only combined when Query runs. Query
 * builds enum names from context, target and modifier strings, reads them from the merged and
 * per-hero dictionaries, and scales hero ability values by a multiplier that
 * HeroAbilityMultiplierCache works out with a nested Query and then caches.
 */
using System.Collections.Generic;
using System;
using JALMELIO.Extension;
using JALMELIO.Observation;
using JALMELIO.Utility;
using UnityEngine;

public class AttributeStore : KrakenBaseStore<AttributeStore> {
    /// <summary>
    /// Every AttributeKey enum value, read once in the constructor; the clean, merge and total
    /// passes loop over this array instead of over dictionary contents.
    /// </summary>
    private AttributeKey[] attributeKeys;

    /// <summary>
    /// User hero keys that already have a per-key observer, so each active hero is subscribed only
    /// once however often OnUserHeroUpdate runs.
    /// </summary>
    private HashSet<int> observedHeroes;

	/// <summary>
	/// Merged result of the three user sources; an indexed key holds a Dictionary&lt;int,
	/// object&gt; of index to value, and any other key holds a boxed float.
	/// </summary>
	public ObservableDictionary<AttributeKey, object> attributes;
	/// <summary>
	/// The three per-source dictionaries have the same shape as attributes and hold every key from
	/// construction on; the handlers reset and refill one of them, then merge.
	/// </summary>
	private Dictionary<AttributeKey, object> userRequirementAttributes;
	private Dictionary<AttributeKey, object> userBuildingAttributes;
	private Dictionary<AttributeKey, object> userEquipmentAttributes;
    /// <summary>
    /// Per-hero dictionaries keyed by heroType, each created on demand and holding only the keys
    /// that the hero's data supplied.
    /// </summary>
    private Dictionary<int, Dictionary<AttributeKey, object>> userHeroAttributes;
    /// <summary>
    /// Global entries are read for every hero stored here during a query, whether or not the hero
    /// is in the query's hero list.
    /// </summary>
    private Dictionary<int, Dictionary<AttributeKey, object>> userHeroGlobalAttributes;
    /// <summary>
    /// Ability entries are scaled by that hero's ability multiplier when read.
    /// </summary>
    private Dictionary<int, Dictionary<AttributeKey, object>> userHeroAbilityAttributes;
    private Dictionary<int, Dictionary<AttributeKey, object>> userHeroGlobalAbilityAttributes;

	/// <summary>
	/// Maps each enum member name to its key; QueryAttribute uses it to resolve names built from
	/// context, target and modifier strings.
	/// </summary>
	public Dictionary<string, AttributeKey> attributeEnumLookup;
	/// <summary>
	/// Maps each database key string to its enum value; indexed keys appear here without their
	/// numeric suffix.
	/// </summary>
	public Dictionary<string, AttributeKey> attributeLookup;

    // used to prevent multiple calculations of hero ability multipliers for the same hero in a single query.
    // we have two dictionaries to track the multipler values:
    // when calculating a query specific to a single hero, we don't want a cross query cache (it would cause
    // issues further down the line, but we still want to prevent specific sub queries caused by related contexts),
    // so the query specific dictionary is used.
    // when performing more generic queries, the cross query dictionary is used to minimize multiplier calculations.
    // to prevent issues where we were not appropriately clearing @workingDictionary in all necessary paths,
    // this has moved to its own class.
    private HeroAbilityMultiplierCache heroAbilityCache = new HeroAbilityMultiplierCache();

    /// <summary>
    /// Scratch buffers keyed by database attribute string, cleared and refilled for each hero by
    /// OnSpecificUserHeroUpdate before being copied into that hero's AttributeKey dictionaries.
    /// </summary>
    private Dictionary<string, float> heroAttributes = new Dictionary<string, float>();
    private Dictionary<string, float> heroGlobalAttributes = new Dictionary<string, float>();
    private Dictionary<string, float> heroAbilityAttributes = new Dictionary<string, float>();
    private Dictionary<string, float> heroGlobalAbilityAttributes = new Dictionary<string, float>();

    /// <summary>
    /// Every key is placed in attributes and in all three source dictionaries before any observer
    /// is registered, so the casts and indexers in CleanAttributes and MergeAttributes always find
    /// an entry.
    /// </summary>
    public AttributeStore() {
        attributeKeys = Enum.GetValues(typeof(AttributeKey)) as AttributeKey[];

        observedHeroes = new HashSet<int>();

		attributes = new ObservableDictionary<AttributeKey, object>(AttributeKeyExtension.GetEqualityComparer());
		userRequirementAttributes = new Dictionary<AttributeKey, object>(AttributeKeyExtension.GetEqualityComparer());
		userBuildingAttributes = new Dictionary<AttributeKey, object>(AttributeKeyExtension.GetEqualityComparer());
		userEquipmentAttributes = new Dictionary<AttributeKey,object>(AttributeKeyExtension.GetEqualityComparer());
		userHeroAttributes = new Dictionary<int, Dictionary<AttributeKey, object>>();
		userHeroGlobalAttributes = new Dictionary<int, Dictionary<AttributeKey, object>>();
        userHeroAbilityAttributes = new Dictionary<int, Dictionary<AttributeKey, object>>();
        userHeroGlobalAbilityAttributes = new Dictionary<int, Dictionary<AttributeKey, object>>();

		attributeLookup = new Dictionary<string, AttributeKey>();
		attributeEnumLookup = new Dictionary<string, AttributeKey>();

		for( int i = 0; i < attributeKeys.Length; ++i ) {
			AttributeKey key = attributeKeys[i];

			// An indexed key starts as an empty index dictionary and a plain key as 0f;
			// CleanAttributes later keeps the same inner dictionary instances and only clears
			// them.
			if( key.IsIndexed() ) { // Set as an indexed attribute
				attributes[key] = new Dictionary<int, object>();
				userRequirementAttributes[key] = new Dictionary<int, object>();
				userBuildingAttributes[key] = new Dictionary<int, object>();
				userEquipmentAttributes[key] = new Dictionary<int, object>();
			} else { // Set as non-indexed attribute
				attributes[key] = 0f;
				userRequirementAttributes[key] = 0f;
				userBuildingAttributes[key] = 0f;
				userEquipmentAttributes[key] = 0f;
			}

			// Initialize lookup dictionary
			attributeLookup.Add( key.GetDatabaseKey(), key );
			// Add throws on a duplicate, so two enum members sharing a database key or name would
			// make construction fail.
			attributeEnumLookup.Add( key.ToString(), key );
		}

		// Observe land updates
		Singleton<LandStore>.Instance.lands.Observe( OnLandsUpdate );
		// These registrations, with the land one above, come last so that any callback they
		// trigger sees fully built dictionaries.
		Singleton<RequirementStore>.Instance.userRequirements.Observe( OnUserRequirementsUpdate );

		Singleton<EquipmentStore>.Instance.equippedEquipment.Observe( OnUserEquipmentUpdate );
        Singleton<HeroStore>.Instance.userHeroes.Observe( OnUserHeroUpdate );
    }

    // Reused lists used by the single context and target query version of query.  They are allocated on demand.
    public static List<AttributeContext> singularContext = new List<AttributeContext>( 1 );
    /// <summary>
    /// Shared across all instances and calls; Query overwrites element 0 on each call that turns
    /// off related contexts or targets. The nested multiplier query relies on the defaults, which
    /// use related values, so it does not touch these lists.
    /// </summary>
    public static List<AttributeTarget> singularTarget = new List<AttributeTarget>( 1 );


    public void OnGameStateUpdate(GameState gameState)
    {
    }

	/// <summary>
	/// Recomputes the building source from every land's building at its current level, then merges
	/// it and drops cached hero multipliers, since they are themselves query results over the
	/// merged values.
	/// </summary>
	public void OnLandsUpdate() {
    	// With no tech tree loaded nothing is reset, so the previous building values stay in
    	// place.
    	if (Singleton<TechTreeStore>.Instance.techTree == null) return;

		// Reset attributes
		CleanAttributes( userBuildingAttributes );

        foreach (var item in Singleton<LandStore>.Instance.lands)
        {
            var land = item.Value;
            UserBuilding userBuilding = land.userBuilding;
			if( userBuilding != null ) {
				// A missing building definition, stats entry for the level, or attributes map is
				// skipped rather than treated as an error.
				var building = Singleton<TechTreeStore>.Instance.techTree.buildings.GetValueOrDefault( userBuilding.levelRegenUnitId );
				if( building != null ) {
					var buildingStats = building.stats.GetValueOrDefault( userBuilding.level );
					if( buildingStats != null ) {
						if(buildingStats.attributes != null) {
							ProcessAttributes( buildingStats.attributes, userBuildingAttributes );
						}
					}
				}
			}
		}

		// Update attributes
		MergeAttributes( userBuildingAttributes );
        heroAbilityCache.Clear();
	}

	/// <summary>
	/// Same reset, fill, merge and cache-clear sequence as OnLandsUpdate, using each user
	/// requirement's level entry in the tech tree.
	/// </summary>
	public void OnUserRequirementsUpdate() {
    	if (Singleton<TechTreeStore>.Instance.techTree == null) return;

		// Reset attributes
		CleanAttributes( userRequirementAttributes );

		foreach( KeyValuePair<int, UserRequirement> entry in Singleton<RequirementStore>.Instance.userRequirements ) {
			UserRequirement userRequirement = entry.Value;
			Requirement requirement = null;
			RequirementLevel requirementLevel = null;
			if( Singleton<TechTreeStore>.Instance.techTree.requirements.TryGetValue( userRequirement.requirementId, out requirement ) &&
				requirement != null ) {
				if( requirement.levels.TryGetValue( userRequirement.level, out requirementLevel ) &&
					requirementLevel != null ) {
					if(requirementLevel.attributes != null) {
						ProcessAttributes( requirementLevel.attributes, userRequirementAttributes );
					}
				}
			}
		}

		// Update attributes
		MergeAttributes( userRequirementAttributes );
        heroAbilityCache.Clear();
	}

	/// <summary>
	/// Flat attributes and level-based curve values of each equipped item go into the same source
	/// dictionary, so the cumulative and maximum rules apply across both.
	/// </summary>
	public void OnUserEquipmentUpdate() {
    	if (Singleton<TechTreeStore>.Instance.techTree == null) return;

		// Reset attributes
		CleanAttributes( userEquipmentAttributes );

		foreach( KeyValuePair<ExperienceUnitSlot, UserExperienceUnit> kp in Singleton<EquipmentStore>.Instance.equippedEquipment ) {
			if( kp.Value != null ) {
				ExperienceUnit experienceUnit = kp.Value.ExperienceUnit;
				if( experienceUnit != null ) {
					if( experienceUnit.attributes != null ) {
						ProcessAttributes( experienceUnit.attributes, userEquipmentAttributes );
					}
					if( experienceUnit.attributeCurves != null ) {
						ProcessAttributeCurves( experienceUnit.attributeCurves, kp.Value.level, userEquipmentAttributes );
					}
				}
			}
		}

		// Update attributes
		MergeAttributes( userEquipmentAttributes );
        heroAbilityCache.Clear();
	}


    /// <summary>
    /// Subscribes to each active hero not seen before and runs its attribute calculation at once
    /// with no old value, which skips the unchanged-value shortcut in OnSpecificUserHeroUpdate.
    /// </summary>
    public void OnUserHeroUpdate()
    {
		foreach( KeyValuePair<int, UserHero> kp in Singleton<HeroStore>.Instance.userHeroes ) {
			if( kp.Value.active ) {
				if( !observedHeroes.Contains( kp.Key ) ) {
					Singleton<HeroStore>.Instance.userHeroes.ObserveKey( kp.Key, OnSpecificUserHeroUpdate );
					OnSpecificUserHeroUpdate( null, kp.Value );
					observedHeroes.Add( kp.Key );
				}
			}
		}
        heroAbilityCache.Clear();
    }

    /// <summary>
    /// Picks one of the four scratch buffers from the two flags, then adds into it for cumulative
    /// keys or keeps the larger value otherwise. Because a missing entry reads as 0, a negative
    /// value for a non-cumulative key with no earlier entry leaves that entry at 0.
    /// </summary>
    private void AddAttributeToHeroDictionaries( bool isGlobal, bool isAbility, string attribute, float attributeValue )
    {
        Dictionary<string, float> dict = null;

        if( ( !isAbility ) && ( !isGlobal ) )
        {
            dict = heroAttributes;
        }
        if( ( !isAbility ) && isGlobal )
        {
            dict = heroGlobalAttributes;
        }
        if( isAbility && ( !isGlobal ) )
        {
            dict = heroAbilityAttributes;
        }
        if( isAbility && isGlobal )
        {
            dict = heroGlobalAbilityAttributes;
        }

        if( AttributeKeyExtension.IsCumulative( Singleton<AttributeStore>.Instance.GetAttributeKey( attribute ) ) )
        {
            // add
            dict[attribute] = dict.GetValueOrDefault( attribute ) + attributeValue;
        }
        else
        {
            // max
            dict[attribute] = Mathf.Max( dict.GetValueOrDefault( attribute ), attributeValue );
        }
    }

    /// <summary>
    /// Returns the hero's dictionary from baseDictionary emptied, creating and storing a new one if
    /// absent or null, so a recalculation replaces the hero's earlier values instead of adding to
    /// them.
    /// </summary>
    private Dictionary<AttributeKey, object> GetSpecificHeroAttributeDictionary( Dictionary<int, Dictionary<AttributeKey, object>> baseDictionary, int heroType )
    {
        Dictionary<AttributeKey, object> heroAttribDict = null;
        if( ( !baseDictionary.TryGetValue( heroType, out heroAttribDict ) ) || ( heroAttribDict == null ) )
        {
            heroAttribDict = new Dictionary<AttributeKey, object>( AttributeKeyExtension.GetEqualityComparer());
            baseDictionary[heroType] = heroAttribDict;
        }
        else
        {
            heroAttribDict.Clear();
        }
        return heroAttribDict;
    }

    /// <summary>
    /// Rebuilds the four per-hero dictionaries for newHeroValue.heroType from its tier curves,
    /// filled relic slots and rank abilities. Values are first gathered by database string in the
    /// scratch buffers, then converted to AttributeKey entries by ProcessAttributes.
    /// </summary>
    public void OnSpecificUserHeroUpdate( UserHero oldHeroValue, UserHero newHeroValue )
    {
        if( Singleton<TechTreeStore>.Instance.techTree == null ) return;
        if( newHeroValue == null ) return;
        // When rank, tier, level and relicsFilled are all unchanged, the stored values would come
        // out the same, so the recalculation is skipped.
        if( oldHeroValue != null && oldHeroValue.heroRank == newHeroValue.heroRank && oldHeroValue.heroTier == newHeroValue.heroTier && oldHeroValue.level == newHeroValue.level && oldHeroValue.relicsFilled == newHeroValue.relicsFilled )
        {
            return;
        }

        heroAttributes.Clear();
        heroGlobalAttributes.Clear();
        heroAbilityAttributes.Clear();
        heroGlobalAbilityAttributes.Clear();

        HeroTier heroTier = newHeroValue.HeroTier;
        if( heroTier != null )
        {
            foreach( KeyValuePair<string, HeroTierLevelAttribute> keyValue in heroTier.attributeCurves )
            {
                // The tier value is the fixed addition plus, when a curve id is set and that curve
                // has an entry for the hero's level, the curve value; for example addition 5 and a
                // curve value of 3 give 8.
                float attributeValue = keyValue.Value.addition;
                AttributeCurve curve = null;
                float curveValue = 0f;
                if( keyValue.Value.attributeCurveId != null && Singleton<TechTreeStore>.Instance.techTree.attributeCurves.TryGetValue( keyValue.Value.attributeCurveId.Value, out curve ) && curve != null && curve.levels.TryGetValue( newHeroValue.level, out curveValue ) )
                {
                    attributeValue += curveValue;
                }
                AddAttributeToHeroDictionaries( keyValue.Value.isGlobal, false, keyValue.Key, attributeValue );
            }

            foreach( KeyValuePair<int, HeroTierRelicSlot> keyValue in heroTier.relicSlots )
            {
                // Relic slot key k is filled when bit k-1 of relicsFilled is set; for slot 3 the
                // mask is 1 << 2 = 4, and relicsFilled 5 (binary 101) gives 5 & 4 = 4, so the slot
                // counts.
                if( ( ( 1 << ( keyValue.Key - 1 ) ) & newHeroValue.relicsFilled ) > 0 )
                {
                    foreach( KeyValuePair<string, HeroTierRelicSlotAttribute> keyValue2 in keyValue.Value.relicAttributes )
                    {
                        AddAttributeToHeroDictionaries( keyValue2.Value.isGlobal, false, keyValue2.Key, keyValue2.Value.value );
                    }
                }
            }
        }

        HeroRank heroRank = newHeroValue.HeroRank;
        if( heroRank != null )
        {
            // Only rank abilities choose the ability buffers; tier and relic attributes are always
            // passed with isAbility false.
            HeroAbility[] abilities = heroRank.Abilities;
            for( int i = 0; i < abilities.Length; i++ )
            {
                if( abilities[i] != null )
                {
                    foreach( KeyValuePair<string, float> keyValue in abilities[i].attributes )
                    {
                        AddAttributeToHeroDictionaries( abilities[i].isGlobal, abilities[i].isAbility, keyValue.Key, keyValue.Value );
                    }
                }
            }
        }

        // Each scratch buffer fills the matching per-hero dictionary keyed by heroType, so two
        // user heroes with the same heroType would replace each other's entries.
        ProcessAttributes( heroAttributes, GetSpecificHeroAttributeDictionary( userHeroAttributes, newHeroValue.heroType ) );
        ProcessAttributes( heroGlobalAttributes, GetSpecificHeroAttributeDictionary( userHeroGlobalAttributes, newHeroValue.heroType ) );
        ProcessAttributes( heroAbilityAttributes, GetSpecificHeroAttributeDictionary( userHeroAbilityAttributes, newHeroValue.heroType ) );
        ProcessAttributes( heroGlobalAbilityAttributes, GetSpecificHeroAttributeDictionary( userHeroGlobalAbilityAttributes, newHeroValue.heroType ) );
    }

	/// <summary>
	/// Returns one source dictionary to its starting state before it is rebuilt; without this,
	/// ProcessAttributes would keep adding on top of the previous totals.
	/// </summary>
	private void CleanAttributes( Dictionary<AttributeKey, object>userAttributes ) {
		for( int i = 0; i < attributeKeys.Length; ++i ) {
			AttributeKey key = attributeKeys[i];

			if( key.IsIndexed() ) {
				((Dictionary<int, object>)userAttributes[key]).Clear();
			} else {
				userAttributes[key] = 0;
			}
		}
	}

	/// <summary>
	/// Converts database-keyed values into attributesDictionary. A key that names a non-indexed
	/// attribute is added for cumulative keys or maxed otherwise. Any other key is split at its
	/// last underscore, so "PER_REGION_POSITION_3" gives name "PER_REGION_POSITION" and index 3,
	/// and the value goes into that index of the inner dictionary with the same add or max rule.
	/// </summary>
	private void ProcessAttributes(Dictionary<string, float> techTreeAttributes, Dictionary<AttributeKey, object> attributesDictionary)
	{
        foreach ( KeyValuePair<string, float> keyValue in techTreeAttributes ) {
			AttributeKey attributeKey;
			// A key missing from the store, or matching an indexed attribute without a suffix,
			// falls through to the suffix parsing.
			if( attributeLookup.TryGetValue( keyValue.Key, out attributeKey ) && !attributeKey.IsIndexed() ) { // Found key
				if( attributeKey.IsCumulative() ) {
					attributesDictionary[attributeKey] = Convert.ToSingle( attributesDictionary.GetValueOrDefault( attributeKey, 0f ) ) + keyValue.Value;
				} else {
					attributesDictionary[attributeKey] = Mathf.Max( Convert.ToSingle( attributesDictionary.GetValueOrDefault( attributeKey, 0f ) ), keyValue.Value );
				}
			} else { // Look for indexable attributes
				int argumentIndex = keyValue.Key.LastIndexOf( '_' );
				if( argumentIndex < 0 ) {
					continue;
				}

				string key = keyValue.Key.Substring( 0, argumentIndex );
				string argument = keyValue.Key.Substring( argumentIndex + 1 );

				int index = 0;
				// Keys with no underscore or with a non-numeric suffix are silently ignored.
				if( !int.TryParse( argument, out index ) ) {
					continue;
				}

				if( attributeLookup.TryGetValue( key, out attributeKey ) ) {
					// Get the inner dictionary and prepare if not existing
                    object testdict = null;
                    Dictionary<int, object> dict;
					// Per-hero dictionaries start empty, so the inner index dictionary is created
					// here on first use.
					if( !attributesDictionary.TryGetValue( attributeKey, out testdict ) || testdict == null ) {
						dict = new Dictionary<int, object>();
						attributesDictionary[attributeKey] = dict;
					} else {
						dict = testdict as Dictionary<int, object>;
					}

					// Apply regular logic to inner dictionary
					float oldValue = Convert.ToSingle( dict.GetValueOrDefault( index, 0f ) );
					// A missing index reads as 0, so the first non-cumulative value is compared
					// against 0.
					if( attributeKey.IsCumulative() ) {
						dict[index] = oldValue + keyValue.Value;
					} else {
						dict[index] = Mathf.Max( oldValue, keyValue.Value );
					}
				}
			}
		}
	}

    /// <summary>
    /// Reads each curve's value at the given level into a temporary map and passes it to
    /// ProcessAttributes; a missing curve id or level is logged and only that attribute is skipped.
    /// </summary>
    private void ProcessAttributeCurves( Dictionary<string, int> attributeCurves, int level, Dictionary<AttributeKey, object> attributesDictionary ) {
		Dictionary<string, float> techTreeAttributes = new Dictionary<string, float>();
		foreach( KeyValuePair<string, int> kp in attributeCurves ) {
			AttributeCurve curve = null;
			if( !Singleton<TechTreeStore>.Instance.techTree.attributeCurves.TryGetValue( kp.Value, out curve ) ) {
				Logging.LogError( "AttributeStore: Missing AttributeCurve id: {0}", kp.Value );
				continue;
			}

			float value = 0.0f;
			if( !curve.levels.TryGetValue( level, out value ) ) {
				Logging.LogError( "AttributeStore: Missing AttributeCurve id: {0} level {1}", kp.Value, level );
				continue;
			}

			techTreeAttributes[kp.Key] = value;
		}
		ProcessAttributes( techTreeAttributes, attributesDictionary );
	}

	/// <summary>
	/// Recombines all three sources, not just userAttributes, for every key. Cumulative keys add,
	/// for example building 2, requirement 3 and equipment 0 give 5, while other keys take the
	/// largest, 3. Writes happen only where the value changed.
	/// </summary>
	private void MergeAttributes( Dictionary<AttributeKey, object> userAttributes ) {
		bool shouldNotifyObservers = false;
		for( int i = 0; i < attributeKeys.Length; ++i ) {
			AttributeKey attributeKey = attributeKeys[i];
			if( !attributeKey.IsIndexed() ) {
			  float newValue;
			  float buildingValue = Convert.ToSingle( userBuildingAttributes[attributeKey] );
			  float requirementValue = Convert.ToSingle( userRequirementAttributes[attributeKey] );
			  float equipmentValue = Convert.ToSingle( userEquipmentAttributes[attributeKey] );
			  if( attributeKey.IsCumulative() ) {
			    newValue = buildingValue + requirementValue + equipmentValue;
			  } else {
			    newValue = Mathf.Max( buildingValue, requirementValue, equipmentValue );
			  }
			  if( newValue != Convert.ToSingle( attributes [attributeKey] ) ) {
			    attributes [attributeKey] = newValue;
			    shouldNotifyObservers = true;
			  }
			} else {
				// Indexes are gathered from the source just updated and from the current merged
				// values. Indexes from the other sources were merged earlier, so they appear in
				// the merged keys, and indexes the updated source no longer has are recomputed,
				// usually to a lower value.
				HashSet<int> indexes = new HashSet<int>( ((Dictionary<int, object>) userAttributes [attributeKey]).Keys );

				indexes.UnionWith( ((Dictionary<int, object>) attributes [attributeKey]).Keys );
				foreach ( int index in indexes ) {
					Dictionary<int, object> dst = (Dictionary<int, object>) attributes [attributeKey];
					Dictionary<int, object> buildingDict = (Dictionary<int, object>) userBuildingAttributes [attributeKey];
					Dictionary<int, object> requirementDict = (Dictionary<int, object>) userRequirementAttributes [attributeKey];
					Dictionary<int, object> equipmentDict = (Dictionary<int, object>) userEquipmentAttributes [attributeKey];
					float buildingValue = Convert.ToSingle( buildingDict.GetValueOrDefault( index, 0f ) );
					float requirementValue = Convert.ToSingle( requirementDict.GetValueOrDefault( index, 0f ) );
					float equipmentValue = Convert.ToSingle( equipmentDict.GetValueOrDefault( index, 0f ) );
					float oldValue = Convert.ToSingle( dst.GetValueOrDefault( index, 0f ) );
					float newValue;
					if( attributeKey.IsCumulative() ) {
						newValue = buildingValue + requirementValue + equipmentValue;
					} else {
						newValue = Mathf.Max( buildingValue, requirementValue, equipmentValue );
					}
					// Index entries that change are written and reported to key observers with old
					// and new values; entries that drop to 0 stay in the dictionary as 0 and are
					// not removed.
					if( oldValue != newValue ) {
						shouldNotifyObservers = true;
						dst[index] = newValue;
                        // notify individual dictionary stuff
						attributes.NotifyKeyObservers( attributeKey, oldValue, newValue );
					}
				}
			}
		}

		// Whole-dictionary observers are notified at most once per merge, however many keys
		// changed.
		if( shouldNotifyObservers ) {
			attributes.NotifyObservers();
		}
    }

    /// <summary>
    /// Tries the exact database key first. Failing that, it tries the part before the last
    /// underscore, accepted only if that names an indexed key, so "PER_REGION_POSITION_0" resolves
    /// through "PER_REGION_POSITION". Anything else gives UNKNOWN.
    /// </summary>
    public AttributeKey GetAttributeKey(string databaseKey) {
        AttributeKey key = AttributeKey.UNKNOWN;
		if ( attributeLookup.TryGetValue( databaseKey, out key) )
        {
			return key;
		}

		// Indexable attributes have a '_' in their attributes string and wont be found by the lookup dictionary without an index.
		// Extract the name before the '_' and find instead.
		if ( databaseKey.LastIndexOf( '_' ) > 0 ) {
			string nextTestKey = databaseKey.Substring(0, databaseKey.LastIndexOf( '_' ));
			if ( attributeLookup.TryGetValue( nextTestKey, out key ) && key.IsIndexed() ) {
				return key;
			}
		}
		return AttributeKey.UNKNOWN;
    }

    /// <summary>
    /// Reads only the merged source values, not hero values. For an indexed key the numeric suffix
    /// picks the entry, and a missing entry gives 0. When scaled, the stored value is divided by
    /// the key's scale, so a stored 1500 with scale 100 returns 15.
    /// </summary>
    public float GetValueForDatabaseKey(string databaseKey, bool scaled = true)
    {

        AttributeKey key = GetAttributeKey(databaseKey);
		float result = 0;

        // Read attribute from database
        if (key.IsIndexed()) {
            // Convert.ToInt32 throws if the text after the last underscore is not a number.
            int argument = ParseAttributeArgument(databaseKey);
            Dictionary<int, object> dict = (Dictionary<int, object>)attributes[key];
		    result = Convert.ToSingle( dict.GetValueOrDefault( argument, 0f ) );
		} else {
		    result = Convert.ToSingle( attributes.GetValueOrDefault( key, 0f ) );
		}

		// Return appropriate value
		if ( scaled ) {
            result /= key.GetScale();
		}

        return result;
    }

    public float GetValueForAttributeKey(AttributeKey attributeKey, bool scaled = true)
    {
        // Goes through the database string so both paths share the same lookup and scaling.
        return GetValueForDatabaseKey(attributeKey.GetDatabaseKey(), scaled);
    }

	/// <summary>
	/// Takes everything after the last underscore; with no underscore, LastIndexOf gives -1 and the
	/// whole string is parsed.
	/// </summary>
	public int ParseAttributeArgument(string key) {
		return Convert.ToInt32(key.Substring( key.LastIndexOf( '_' ) + 1));
	}

	// Helper that combines all the pieces together without caching the base and
	// modifier queries used (single run of this can still cache the queries that
	// would be repeated during its run).
	public float QuerySingleIndexed(AttributeType attribute,
														float baseValue = 0.0f,
														AttributeContext context = AttributeContext.NONE,
														AttributeTarget target = AttributeTarget.GENERAL,
														AttributeModifier modifiers = AttributeModifier.ALL,
														AttributeTarget indexedTarget = AttributeTarget.GENERAL,
														int index = 0,
														List<int> heroTypes = null,
														bool useRelatedContexts = true,
														bool useRelatedTargets = true,
														bool ceilDivisorResult = true) {
		// A GENERAL indexedTarget means no indexed lookup at all, and index is then ignored.
		IndexedAttributeTarget[] indexedTargets = null;
		if ( indexedTarget != AttributeTarget.GENERAL ) {
			indexedTargets = new IndexedAttributeTarget[] { new IndexedAttributeTarget() { target = indexedTarget, index = index } };
		}

		return Query( attribute, baseValue, context, target, modifiers, heroTypes, indexedTargets, useRelatedContexts, useRelatedTargets, ceilDivisorResult );
	}

	public float Query(AttributeType attribute,
							float baseValue = 0.0f,
							AttributeContext context = AttributeContext.NONE,
							AttributeTarget target = AttributeTarget.GENERAL,
							AttributeModifier modifiers = AttributeModifier.ALL,
							List<int> heroTypes = null,
							IndexedAttributeTarget[] indexedTargets = null,
							bool useRelatedContexts = true,
							bool useRelatedTargets = true,
							bool ceilDivisorResult = true) {
		// Works out the final value of an attribute from baseValue. First the addition, bonus and
		// affix sums are combined into it by AttributeUtility.ApplyBonus, then the boost sum by
		// ApplyBoost. Each sum comes from QueryHelper over every context, target and hero type in
		// play.
		List<AttributeContext> contexts;
		if ( useRelatedContexts ) {
			contexts = context.GetConnectedValues();
		} else {
			if ( singularContext.Count == 0 ) {
				singularContext.Add( AttributeContext.NONE );
			}
			singularContext[0] = context;
			contexts = singularContext;
		}
		List<AttributeTarget> targets;
		if ( useRelatedTargets ) {
			targets = target.GetConnectedValues();
		} else {
			if ( singularTarget.Count == 0 ) {
				singularTarget.Add( target );
			}
			singularTarget[0] = target;
			targets = singularTarget;
		}
        // A null heroTypes becomes the owned hero types and also selects which multiplier cache
        // this query fills.
        heroTypes = heroAbilityCache.SetupQueryHeroTypes(heroTypes);

		float result = baseValue;
		// The bonus group is applied before the boost, so the boost works on the already bonused
		// value.
		if ( modifiers.HasFlag( AttributeModifier.ADDITION ) || modifiers.HasFlag( AttributeModifier.BONUS ) || modifiers.HasFlag( AttributeModifier.AFFIX ) ) {
			float additionValue = 0.0f;
			float bonusValue = 0.0f;
			float affixValue = 0.0f;
			if ( modifiers.HasFlag( AttributeModifier.ADDITION ) ) {
				additionValue = QueryHelper( attribute.GetAdditionAttributeString(), contexts, targets, indexedTargets, heroTypes );
			}
			if ( modifiers.HasFlag( AttributeModifier.BONUS ) ) {
				bonusValue = QueryHelper( attribute.GetBonusAttributeString(), contexts, targets, indexedTargets, heroTypes );
			}
			if ( modifiers.HasFlag( AttributeModifier.AFFIX ) ) {
				affixValue = QueryHelper( attribute.GetAffixAttributeString(), contexts, targets, indexedTargets, heroTypes );
			}
			result = AttributeUtility.ApplyBonus( result, additionValue, bonusValue, affixValue );
		}
		if ( modifiers.HasFlag( AttributeModifier.BOOST ) ) {
			float boostValue = QueryHelper( attribute.GetBoostAttributeString(), contexts, targets, indexedTargets, heroTypes );
			result = AttributeUtility.ApplyBoost( result, boostValue );
			// Rounding up happens only when a positive boost was applied, for example 12.3 becomes
			// 13; with no boost or a zero boost the value stays fractional.
			if ( ceilDivisorResult && boostValue > 0.0f ) {
				result = Mathf.Ceil( result );
			}
		}
		return result;
	}

    /// <summary>
    /// Builds the enum name by joining the context string, target string and modifier key with no
    /// separator added, and returns result unchanged if no such member exists. The value is then
    /// added from the merged dictionary, each listed hero's own and ability entries, and every
    /// stored hero's global and global ability entries.
    /// </summary>
    private float QueryAttribute(float result, string key, string context, AttributeTarget target, int index,
                                    List<int> heroTypes, float targetMultiplier = 1f)
    {
		string targetString = target.GetStringValue();
		// A target with no string value contributes nothing.
		if ( targetString != null ) {
			string fullAttributeKey = context + targetString + key;
			AttributeKey attributeKey;
			if (attributeEnumLookup.TryGetValue(fullAttributeKey, out attributeKey))
            {
                // Hero type 0 is passed for merged, personal and global values, so
                // GetHeroAbilityMultiplier returns 0 for them without a lookup.
                result = ReadAttributeDictionary(attributes.BackingDictionary(), attributeKey, result, index, 0, targetMultiplier);

                int heroCount = heroTypes.Count;
                Dictionary<AttributeKey, object> tempDict = null;
                for (int heroNum = 0; heroNum < heroCount; heroNum++)
                {
                    if (userHeroAttributes.TryGetValue(heroTypes[heroNum], out tempDict))
                    {
                        if (tempDict != null)
                        {
                            result = ReadAttributeDictionary(tempDict, attributeKey, result, index, 0, targetMultiplier);
                        }
                    }
                    if (userHeroAbilityAttributes.TryGetValue(heroTypes[heroNum], out tempDict))
                    {
                        if (tempDict != null)
                        {
                            // Ability entries are read with their hero's type, so they are scaled
                            // by that hero's ability multiplier.
                            result = ReadAttributeDictionary(tempDict, attributeKey, result, index, heroTypes[heroNum], targetMultiplier);
                        }
                    }
                }

                foreach (KeyValuePair<int, Dictionary<AttributeKey, object>> keyValue in userHeroGlobalAttributes)
                {
                    result = ReadAttributeDictionary(keyValue.Value, attributeKey, result, index, 0, targetMultiplier);
                }

                foreach (KeyValuePair<int, Dictionary<AttributeKey, object>> keyValue in userHeroGlobalAbilityAttributes)
                {
                    result = ReadAttributeDictionary(keyValue.Value, attributeKey, result, index, keyValue.Key, targetMultiplier);
                }
			}
		}
        return result;
    }

    /// <summary>
    /// Sums one modifier key over every context and target pair, then over each indexed target with
    /// its optional multiplier, which defaults to 1. Plain targets always read index 0.
    /// </summary>
    private float QueryHelper(string key, List<AttributeContext> contexts, List<AttributeTarget> targets, IndexedAttributeTarget[] indexedTargets, List<int> heroTypes) {
        float result = 0;
		// For each context, look at attributes using each relevant target.
		for ( int j = contexts.Count, i = 0; i < j; ++i ) {
			string context = contexts[i].GetStringValue();
			if ( context != null ) {
				for ( int k = 0; k < targets.Count; ++k ) {
					result = QueryAttribute( result, key, context, targets[k], 0, heroTypes );
				}

				// Handle Indexed Targets
				if ( indexedTargets != null ) {
					for ( int k = 0; k < indexedTargets.Length; ++k ) {
						var indexedTarget = indexedTargets[k];
						float multiplier = indexedTarget.multiplier != null ? (float)indexedTarget.multiplier : 1f;
						result = QueryAttribute( result, key, context, indexedTarget.target, indexedTarget.index, heroTypes, multiplier );
					}
				}
			}
		}
		return result;
    }

	/// <summary>
	/// Folds one dictionary's value for the attribute into result. The stored value is divided by
	/// the key's scale, then passed to ApplyBonus with the hero ability multiplier as the bonus
	/// term. Cumulative keys add it times targetMultiplier; other keys keep the larger of result
	/// and the value, without targetMultiplier.
	/// </summary>
	private float ReadAttributeDictionary( Dictionary<AttributeKey, object> attributeDictionary, AttributeKey attribute, float result, int index, int heroType, float targetMultiplier ) {
		object obj;
		if ( attributeDictionary.TryGetValue( attribute, out obj ) ) {
			float dictionaryValue = 0.0f;
			// The multiplier is fetched before the entry is checked, so a hero that is not cached
			// yet triggers the nested multiplier query even when this dictionary lacks the index.
			float heroAbilityMultiplier = heroAbilityCache.GetHeroAbilityMultiplier(heroType);
			Dictionary<int, object> dict;
			object dictValue;
			float multiplier;

            if ( attribute.IsIndexed() ) {
				dict = (Dictionary<int, object>)obj;
                // A missing or null index entry leaves result unchanged.
                if ( dict.TryGetValue( index, out dictValue ) && dictValue != null ) {
                    multiplier = heroAbilityMultiplier;
                    dictionaryValue = AttributeUtility.ApplyBonus(Convert.ToSingle( dictValue ) / attribute.GetScale(), 0, multiplier);
					if( attribute.IsCumulative() ) {
						result += dictionaryValue * targetMultiplier;
					} else {
						result = Mathf.Max( result, dictionaryValue );
					}
				}
			} else {
                multiplier = heroAbilityMultiplier;
                dictionaryValue = AttributeUtility.ApplyBonus(Convert.ToSingle( obj ) / attribute.GetScale(), 0, multiplier);
				if( attribute.IsCumulative() ) {
					result += dictionaryValue * targetMultiplier;
				} else {
					result = Mathf.Max( result, dictionaryValue );
				}
			}
		}
		return result;
	}

	// Returns all non-zero equipment attributes. Indexed attributes become entries
	// like "PER_REGION_POSITION_0".
	public Dictionary<string, float> GetHeroEquipmentValues() {
		// Values are the raw stored numbers, not divided by scale, and only the equipment source
		// is read, not the merged totals.
		Dictionary<string, float> result = new Dictionary<string, float>();
		foreach( KeyValuePair<AttributeKey, object> kp in userEquipmentAttributes ) {
			if( kp.Key.IsIndexed() ) {
				Dictionary<int, object> values = kp.Value as Dictionary<int, object>;
				if( values != null ) {
					foreach( KeyValuePair<int, object> kp2 in values ) {
						string key = string.Format( "{0}_{1}", kp.Key.GetDatabaseKey(), kp2.Key);
						float value = Convert.ToSingle( kp2.Value );
						if( value != 0 ) {
							result.Add( key, value );
						}
					}
				}
			} else {
				float value = Convert.ToSingle( kp.Value );
				if( value != 0 ) {
					result.Add( kp.Key.GetDatabaseKey(), value );
				}
			}
		}
		return result;
	}


	/// <summary>
	/// One instance is reused: each GetTotalAttributes call clears and refills it, so a dictionary
	/// returned earlier changes under the caller.
	/// </summary>
	private Dictionary<string, float> totalAttributes = new Dictionary<string, float>();
    // pretty inefficient, but should be run infrequently
    public Dictionary<string, float> GetTotalAttributes()
    {
        // First pass gives every non-indexed key an entry even when it is 0 or missing, and adds
        // only non-zero index entries. The second pass then writes every merged value over it,
        // zeros included. The last pass adds each hero's own attributes, but not global or ability
        // ones. All values are unscaled.
        totalAttributes.Clear();
		// first look at permanent attributes
		foreach( AttributeKey key in attributeKeys ) {
			object attributeValue;
			if( attributes.TryGetValue( key, out attributeValue ) && attributeValue != null ) {
				if( key.IsIndexed() ) {
					Dictionary<int, object> values = attributeValue as Dictionary<int, object>;
					if( values != null ) {
						foreach( KeyValuePair<int, object> kp2 in values ) {
							string valKey = string.Format( "{0}_{1}", key.GetDatabaseKey(), kp2.Key);
							float value = Convert.ToSingle( kp2.Value );
							if( value != 0 ) {
								// Add is safe after the Clear above because each key and index
								// pair is formatted once in this pass.
								totalAttributes.Add( valKey, value );
							}
						}
					}

				} else {
					float v = Convert.ToSingle( attributeValue );
					if( v != 0 ) {
						totalAttributes[key.GetDatabaseKey()] = v;
					}
				}
			} else if(!key.IsIndexed()) {
				totalAttributes[key.GetDatabaseKey()] = 0;
			}
		}

		// then override them with real values
		foreach( KeyValuePair<AttributeKey, object> kp in attributes ) {
			if( kp.Key.IsIndexed() ) {
				Dictionary<int, object> values = kp.Value as Dictionary<int, object>;
				if( values != null ) {
                    foreach (KeyValuePair<int, object> kp2 in values)
                    {
                        string key = string.Format("{0}_{1}", kp.Key.GetDatabaseKey(), kp2.Key);
                        float value = Convert.ToSingle(kp2.Value);
                        totalAttributes[key] = value;
                    }
				}
			} else {
				float value = Convert.ToSingle( kp.Value );
				totalAttributes[kp.Key.GetDatabaseKey()] = value;
			}
		}

		// then incorporate hero attributes
		foreach( KeyValuePair<int, Dictionary<AttributeKey, object>> kp in userHeroAttributes ) {
			foreach( KeyValuePair<AttributeKey, object> kp2 in kp.Value ) {
				if( kp2.Key.IsIndexed() ) {
					Dictionary<int, object> values = kp2.Value as Dictionary<int, object>;
					if( values != null ) {
                        foreach (KeyValuePair<int, object> kp3 in values)
                        {
                            string key = string.Format("{0}_{1}", kp2.Key.GetDatabaseKey(), kp3.Key);
                            // Index entries from several heroes, and from the merged values, add
                            // up under the same formatted key.
                            float tmp = totalAttributes.GetValueOrDefault(key, 0f);
                            tmp += Convert.ToSingle(kp3.Value);
                            totalAttributes[key] = tmp;
                        }
					}
				} else {
					float tmp = totalAttributes.GetValueOrDefault( kp2.Key.GetDatabaseKey() );
					tmp += Convert.ToSingle( kp2.Value );
					totalAttributes[kp2.Key.GetDatabaseKey()] = tmp;
				}
			}
		}
        
        return totalAttributes;
    }

	/// <summary>
	/// Builds the enum name from the troop's numeric type and formation, so type 2 and formation 1
	/// give "TROOP_TYPE2_FORMATION1". Enum.Parse throws when no such member exists.
	/// </summary>
	public AttributeTarget GetAttributeTarget( Troop troop ) {
		return (AttributeTarget)Enum.Parse( typeof( AttributeTarget ), string.Format( "TROOP_TYPE{0}_FORMATION{1}", (int)troop.type, (int)troop.formation ) );
	}

    public AttributeType ParseAttributeType(string str, int insert1 = 0, int insert2 = 0)
    {
        // str is a format string whose {0} and {1} receive insert1 and insert2 before the name is
        // parsed; it throws if the result names no AttributeType.
        return (AttributeType)Enum.Parse(typeof(AttributeType), string.Format(str, insert1, insert2));
    }

    // Tightly integrated with AttributeStore, but keeping members out to keep the bloat down there a little.
    private class HeroAbilityMultiplierCache {

        // A different cache is used for queries not for a specific hero as otherwise we'll get culling issues
        // and some heroes not being set right when we switch them into play.
        private Dictionary<int, float> querySpecificHeroAbilityMultiplierCache = new Dictionary<int, float>();
        /// <summary>
        /// Both caches are emptied together by Clear, which each source-update handler calls after
        /// merging.
        /// </summary>
        private Dictionary<int, float> crossQueryHeroAbilityMultiplierCache = new Dictionary<int, float>();

        // we cache these here so we can use them as queries occur.
        private Dictionary<int, IndexedAttributeTarget[]> cachedHeroBiomeLookups = new Dictionary<int, IndexedAttributeTarget[]>();

        // working places that may need to be altered between query-calls on the pointed to data store (so we don't
        // need to allocate a new:
        private Dictionary<int, float> workingDictionary;
        /// <summary>
        /// Copy of the current query's hero types; GetHeroAbilityMultiplier removes and re-adds
        /// entries in it during the nested query.
        /// </summary>
        private List<int> queryHeroTypes = new List<int>();
        /// <summary>
        /// Set while a nested multiplier query runs, so any multiplier requested inside that query
        /// comes back as 0 instead of starting another nested query.
        /// </summary>
        private bool runningHeroQuery = false;

        public void Clear() {
            crossQueryHeroAbilityMultiplierCache.Clear();
            querySpecificHeroAbilityMultiplierCache.Clear();
        }

        // might return a different list than passed in.
        public List<int> SetupQueryHeroTypes(List<int> heroTypes) {
            // Returns the caller's list, or the owned list for null, while filling queryHeroTypes
            // with a copy. The outer QueryAttribute loop therefore runs over a list that the
            // remove and add in GetHeroAbilityMultiplier never touch. When the nested query passes
            // queryHeroTypes itself, the copy is skipped.
            if (heroTypes == null) {
                workingDictionary = crossQueryHeroAbilityMultiplierCache;
                heroTypes = Singleton<HeroStore>.Instance.ownedHeroTypes;
            }
            else {
                workingDictionary = querySpecificHeroAbilityMultiplierCache;
            }

            if (heroTypes == queryHeroTypes) {
                return heroTypes;
            }
            queryHeroTypes.Clear();

            int heroTypeCount = heroTypes.Count;
            for (int i = 0; i < heroTypeCount; i++) {
                queryHeroTypes.Add(heroTypes[i]);
            }
            return heroTypes;
        }

        /// <summary>
        /// Returns 0 for hero type 0 or during a nested query. Otherwise it returns the cached
        /// value or runs a HERO_ABILITY_MULTIPLIER query with the hero removed from the hero list
        /// and its biome as an indexed target. The nested Query switches workingDictionary to the
        /// query-specific cache, so the outer dictionary is saved and restored and the result is
        /// stored there. The hero is then appended back at the end of queryHeroTypes.
        /// </summary>
        public float GetHeroAbilityMultiplier(int heroType) {
            float heroAbilityMultiplier = 0f;

            // protection against recursion
            if (!runningHeroQuery && (heroType > 0) && (!workingDictionary.TryGetValue(heroType, out heroAbilityMultiplier))) {
                runningHeroQuery = true;

                queryHeroTypes.Remove(heroType);
                Dictionary<int, float> outerDictionary = workingDictionary;
                heroAbilityMultiplier = Singleton<AttributeStore>.Instance.Query(
                    AttributeType.HERO_ABILITY_MULTIPLIER,
                    0f,
                    AttributeContext.NONE,
                    AttributeTarget.GENERAL,
                    AttributeModifier.ALL,
                    queryHeroTypes,
                    GetHeroIndexLookup(heroType));
                workingDictionary = outerDictionary;
                queryHeroTypes.Add(heroType);
                runningHeroQuery = false;

                workingDictionary[heroType] = heroAbilityMultiplier;
            }
            return heroAbilityMultiplier;
        }

        /// <summary>
        /// Builds each hero type's single PER_HERO_BIOME indexed target, with the biome from
        /// HeroService as index, once, then reuses the same array for later multiplier queries.
        /// </summary>
        private IndexedAttributeTarget[] GetHeroIndexLookup(int heroType) {
            IndexedAttributeTarget[] indexes;
            if (!cachedHeroBiomeLookups.TryGetValue(heroType, out indexes)) {
                indexes = new IndexedAttributeTarget[] { new IndexedAttributeTarget() { target = AttributeTarget.PER_HERO_BIOME, index = HeroService.GetHeroBiome(heroType) } };
                cachedHeroBiomeLookups[heroType] = indexes;
            }
            return indexes;
        }

    }


}
