/*
 * Holds one rank of one hero type as loaded from the tech tree, and answers queries against the
 * shared rank and ability tables in TechTreeStore. Instance members resolve this rank's ability
 * ids to ability objects. They also test whether any of those abilities carries an attribute key
 * built from a query of attribute, context, modifiers and targets. Static helpers look ranks up in
 * the heroRanks map, keyed by hero type and then rank number. They find a rank by number, the
 * shards a rank needs, or the pair of ranks a shard count falls between. A missing hero type or
 * rank gives null or an empty range.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class HeroRank
{
    public int heroType;
    public int heroRank;
    public string name;
    public string description;
    public string displayedAsset;
    public int costTime;
    public int costRes1;
    public int costRes2;
    public int costRes3;
    public int costRes4;
    public int costPoints;
    public int shardsRequired; // number of shards required to reach this rank

    public bool active;
    /// <summary>
    /// Ability ids for this rank; Abilities resolves them, in this order, against
    /// techTree.heroAbilities.
    /// </summary>
    public List<int> abilities;

    /// <summary>
    /// Builds a fresh array on every read, one slot per id in abilities, in the same order. An id
    /// missing from techTree.heroAbilities leaves null in its slot, because TryGetValue sets
    /// ability back to null on a miss. The private setter does nothing, so the array is never
    /// stored.
    /// </summary>
    public HeroAbility[] Abilities
    {
        get
        {
            HeroAbility[] list = new HeroAbility[abilities.Count];
            for (int i = 0; i < abilities.Count; i++)
            {
                HeroAbility ability = null;
                Singleton<TechTreeStore>.
                  Instance.techTree.heroAbilities.
                  TryGetValue(abilities[i], out ability);
                list[i] = ability;
            }

            return list;
        }

        private set { }
    }

    /// <summary>
    /// Scratch list of query suffixes, reused across HasMatchingAbility calls. It is not
    /// serialized, so it starts null after loading and is created on first use.
    /// </summary>
    [NonSerialized]
    private List<string> matchingAbilityQueryStrings;

    /// <summary>
    /// Scratch set of full lowercase keys built by HasMatchingAbility; as a set, it stores a key
    /// made by two different paths only once.
    /// </summary>
    [NonSerialized]
    private HashSet<string> matchingAbilityKeys;

    /// <summary>
    /// Creates the two scratch collections on first use and empties them otherwise, so keys from an
    /// earlier query never carry into the next one.
    /// </summary>
    private void InitMatchingAbilityDataStructure()
    {
        if (matchingAbilityQueryStrings == null)
        {
            matchingAbilityQueryStrings = new List<string>(3);
        }
        else
        {
            matchingAbilityQueryStrings.Clear();
        }

        if (matchingAbilityKeys == null)
        {
            matchingAbilityKeys = new HashSet<string>();
        }
        else
        {
            matchingAbilityKeys.Clear();
        }
    }
    /// <summary>
    /// Empties the scratch collections after a query without allocating; collections that are still
    /// null are left as they are.
    /// </summary>
    private void ClearMatchingAbilityDataStructure()
    {
        if (matchingAbilityQueryStrings != null)
        {
            matchingAbilityQueryStrings.Clear();
        }

        if (matchingAbilityKeys != null)
        {
            matchingAbilityKeys.Clear();
        }
    }

    /// <summary>
    /// Returns whether or not this level of hero shard has any abilities
    /// </summary>
    /// <param name="attribute"> Attribute type</param>
    /// <param name="context"> increments to match for additional specificity</param>
    /// <param name="modifiers"> types of modification to factor in, to matching the query
    /// to the modifiers of the affixed ability attribute key</param>
    /// <param name="target">targeting of ability usage to match</param>
    /// <returns>bool, if there is a match</returns>
    public bool HasMatchingAbility(AttributeType attribute, AttributeContext context = AttributeContext.NONE, AttributeModifier modifiers = AttributeModifier.ALL, AttributeTarget target = AttributeTarget.GENERAL, IndexedAttributeTarget[] indexedTargets = null)
    {
        // Must run first, because the loops below only add to the scratch collections and never
        // remove from them.
        InitMatchingAbilityDataStructure();
        // GetConnectedValues expands the single context and target into lists of related values,
        // and every pairing of a context with a target is tried below.
        List<AttributeContext> contextValues = context.GetConnectedValues();
        List<AttributeTarget> targetValues = target.GetConnectedValues();

        // Each of the ADDITION, BONUS and AFFIX flags set in modifiers adds its own suffix form of
        // the attribute; BOOST is checked separately and can add a fourth.
        if (AttributeModifierExtension.HasFlag(modifiers, AttributeModifier.ADDITION) || AttributeModifierExtension.HasFlag(modifiers, AttributeModifier.BONUS) || AttributeModifierExtension.HasFlag(modifiers, AttributeModifier.AFFIX))
        {
            if (AttributeModifierExtension.HasFlag(modifiers, AttributeModifier.ADDITION))
            {
                matchingAbilityQueryStrings.Add(attribute.GetAdditionAttributeString());
            }
            if (AttributeModifierExtension.HasFlag(modifiers, AttributeModifier.BONUS))
            {
                matchingAbilityQueryStrings.Add(attribute.GetBonusAttributeString());
            }
            if (AttributeModifierExtension.HasFlag(modifiers, AttributeModifier.AFFIX))
            {
                matchingAbilityQueryStrings.Add(attribute.GetAffixAttributeString());
            }
        }
        // Always add boost if only looking for a boost
        if (AttributeModifierExtension.HasFlag(modifiers, AttributeModifier.BOOST))
        {
            // no need to preface, as it is a boost itself, wrapping around these attributes
            matchingAbilityQueryStrings.Add(attribute.GetBoostAttributeString());
        }
        // A key is the context string, then the target string, then the query suffix, lowercased.
        // With context C, target T and suffix Q the key is the lowercase of CTQ, and an indexed
        // target T with index 2 gives CTQ_2.
        foreach (string queryString in matchingAbilityQueryStrings)
        {
            // The context count is read once into i before the loop starts.
            for (int i = contextValues.Count, c = 0; c < i; c++)
            {
                string contextString = contextValues[c].
                  GetStringValue();

                // The is-string test is false for null, so a context or target without a string
                // value adds no key.
                if (contextString is string)
                {
                    for (int j = 0; j < targetValues.Count; j++)
                    {
                        string targetString = targetValues[j].
                          GetStringValue();

                        if (targetString is string)
                        {
                            string key =
                              contextString
                              + targetString
                              + queryString;

                            matchingAbilityKeys.Add(key.ToLower());
                        }
                    }

                    // Indexed targets are added for each context on top of the plain connected
                    // targets, not in place of them.
                    if (indexedTargets != null)
                    {
                        for (int k = 0; k < indexedTargets.Length; k++)
                        {
                            var indexedTarget = indexedTargets[k];
                            string targetString = indexedTarget.target.
                              GetStringValue();

                            if (targetString is string)
                            {
                                string key =
                                    contextString
                                    + targetString
                                    + queryString
                                    + "_"
                                    + indexedTarget.index.ToString();

                                matchingAbilityKeys.Add(key.ToLower());
                            }
                        }
                    }
                }

            }
        }

        bool hasAttribute = false;
        // Reads the property once, since each read builds a new array; this local hides the field
        // holding the list of ability ids.
        var abilities = Abilities;
        // A null entry from Abilities, meaning an unknown ability id, is skipped.
        foreach (var ability in abilities)
        {
            if (ability == null)
            {
                continue;
            }
            // Ability attribute keys are compared exactly as stored, while the query keys were
            // lowercased, so only attribute keys stored in lowercase can match.
            foreach (var abilityAttributeKey in ability.attributes.Keys)
            {
                if (matchingAbilityKeys.Contains(abilityAttributeKey))
                {
                    hasAttribute = true;
                    // The break leaves only the key loop; the outer loop still visits the
                    // remaining abilities, but the result cannot change back to false.
                    break;
                }
            }
        }

        // Emptied before returning, so the scratch collections hold nothing between calls.
        ClearMatchingAbilityDataStructure();

        return hasAttribute;
    }

    /// <summary>
    /// Finds the first rank, counting up from 1, whose shardsRequired is above shards, and returns
    /// it as the upper end, with the previous rank found as the lower end. Example: ranks 1, 2 and
    /// 3 require 0, 10 and 30 shards, and shards is 15. Ranks 1 and 2 are passed and remembered,
    /// then rank 3 gives 15 &lt; 30, so the result is (3, rank 3, 2, rank 2). Shards at or above
    /// every rank's requirement, or an unknown hero type, give HeroRankRange.Empty().
    /// </summary>
    public static HeroRankRange GetRankRangeForShards(int heroType, int shards)
    {
        Dictionary<int, HeroRank> rankToValueMap;

        if (!Singleton<TechTreeStore>.
          Instance.techTree.heroRanks.
          TryGetValue(heroType, out rankToValueMap))
        {
            return HeroRankRange.Empty();
        }
        else
        {
            HeroRank lastRankObject = null;
            // Walks ranks 1..highest rank number, skipping any gaps in the numbering.
            int rankNum = 0;
            // The highest key sets the loop bound, so the walk does not depend on the order in
            // which the dictionary returns its keys.
            foreach (int key in rankToValueMap.Keys)
            {
                rankNum = Math.Max(rankNum, key);
            }
            for (int i = 1; i <= rankNum; i++)
            {
                HeroRank rankObject;
                if (rankToValueMap.TryGetValue(i, out rankObject)
                        // should always be true, but the data file may contain gaps
                  && rankObject != null
                  && shards < rankObject.shardsRequired)
                {
                    // lowerId is always i - 1, even when that rank number is a gap. lowerRank is
                    // then the last rank found below i, or null when i is the first rank present.
                    return new HeroRankRange(i, rankObject, i - 1, lastRankObject);
                }
                else if (rankObject != null)
                {
                    // A rank whose requirement is already reached becomes the candidate lower end;
                    // for a gap, TryGetValue leaves rankObject null, so nothing is recorded.
                    lastRankObject = rankObject;
                }
            }
        }

        return HeroRankRange.Empty();
    }

    /// <summary>
    /// Returns the shardsRequired of rank heroRank + 1, or null when that rank is absent, as at the
    /// top rank. With ranks needing 0, 10 and 30 shards, rank 2 gives 30.
    /// </summary>
    public static int? GetMaxShardsForRank(int heroType, int heroRank)
    {
        int? next = HeroRank.GetShardsRequiredForRank(heroType, heroRank + 1);

        if (next.HasValue)
        {
            return next;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the amount of shards to reach the provided rank, or null if rank is not
    /// in 'db'
    /// </summary>
    /// <param name="heroType"></param>
    /// <param name="heroRank"></param>
    /// <returns></returns>
    public static int? GetShardsRequiredForRank(int heroType, int heroRank)
    {
        Dictionary<int, HeroRank> rankToValueMap;

        // Two-level lookup, first by hero type and then by rank number; a missing or null entry at
        // either level gives null.
        if (!Singleton<TechTreeStore>.
          Instance.techTree.heroRanks.
          TryGetValue(heroType, out rankToValueMap) || rankToValueMap == null)
        {
            return null;
        }

        HeroRank rankObject;
        if (!rankToValueMap.
            TryGetValue(heroRank, out rankObject) || rankObject == null)
        {
            return null;
        }

        return rankObject.shardsRequired;
    }

    /// <summary>
    /// Returns HeroRank object or null if not in data
    /// </summary>
    /// <param name="heroType">headtype</param>
    /// <param name="heroRank">rank</param>
    /// <returns></returns>
    public static HeroRank GetHeroRank(int heroType, int heroRank)
    {
        Dictionary<int, HeroRank> rankToValueMap;

        // Same two-level lookup as GetShardsRequiredForRank, but it returns the rank object
        // itself.
        if (!Singleton<TechTreeStore>.
          Instance.techTree.heroRanks.
          TryGetValue(heroType, out rankToValueMap) || rankToValueMap == null)
        {
            return null;
        }

        HeroRank rankObject;
        if (!rankToValueMap.
            TryGetValue(heroRank, out rankObject) || rankObject == null)
        {
            return null;
        }

        return rankObject;
    }
}
