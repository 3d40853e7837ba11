/*
 * Holds up to eight prerequisite trees, one per category, covering user requirements, hero levels
 * and defences, land states, troops, quests and clan rank, and checks them against the live game
 * stores. Each AreXMet method parses its tree once into the set of ids it mentions. It then fills
 * a static id-to-value map from the matching store and passes that map to the tree's Eval, and on
 * failure it can write failureMessage. AreMet runs the categories in a fixed order and stops at
 * the first failure, and Merge combines two sets category by category.
 */
using System;
using System.Collections.Generic;
using JALMELIO.Extension;
using JALMELIO.Prerequisite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

[Serializable]
[JsonConverter(typeof(PrerequisiteSetConverter))]
public class PrerequisiteSet
{
    /// <summary>
    /// A null category counts as met; its check returns true without reading any store.
    /// </summary>
    public BasePrerequisite requirements;
    public BasePrerequisite heroLevels;
    public BasePrerequisite heroDefences;
    public BasePrerequisite landStates;
    public BasePrerequisite troopsOwned;
    public BasePrerequisite troopsInjured;
    public BasePrerequisite questsUncollected;
    public BasePrerequisite clanRanks;
    /// <summary>
    /// Written by a failing check when showFailure is true, and cleared only by a fully passing
    /// AreMet, so after a failure it holds the message of the first category that failed.
    /// </summary>
    [NonSerialized]
    public string failureMessage;
    /// <summary>
    /// These failure fields, type, id and value, are filled only by AreRequirementsMet, from the
    /// tech tree requirement that failed.
    /// </summary>
    [NonSerialized]
    public RequirementType failureRequirementType;
    [NonSerialized]
    public int failureRequirementId;
    [NonSerialized]
    public int failureRequirementValue;

    // pre-parsed key sets
    [NonSerialized]
    private HashSet<int> _requirementKeys;
    /// <summary>
    /// Each cache is built by Parse on the first check of its category and never rebuilt, so a tree
    /// assigned or changed after that is still checked against the old id set.
    /// </summary>
    [NonSerialized]
    private HashSet<int> _heroLevelKeys;
    [NonSerialized]
    private HashSet<int> _heroDefenceKeys;
    [NonSerialized]
    private HashSet<int> _landStateKeys;
    [NonSerialized]
    private HashSet<int> _troopsOwnedKeys;
    [NonSerialized]
    private HashSet<int> _troopsInjuredKeys;
    [NonSerialized]
    private HashSet<int> _questsUncollectedKeys;
    [NonSerialized]
    private HashSet<int> _clanRanksKeys;

    /// <summary>
    /// Cleared by PrerequisiteSetConverter when the JSON holds an unknown property; AreMet then
    /// fails at once without setting failureMessage.
    /// </summary>
    public bool compatible = true;

    /// <summary>
    /// Property names as they appear in the JSON; the converter compares names against them
    /// exactly.
    /// </summary>
    [NonSerialized]
    public static readonly HashSet<string> SUPPORTED_PROPERTIES = new HashSet<string>(
        new string[] {
            "requirements",
            "hero_levels",
            "hero_defences",
            "land_states",
            "troops_owned",
            "troops_injured",
            "quests_uncollected",
            "clan_ranks",
        }
    );

    /// <summary>
    /// Static scratch maps from id to current value, one per category and shared by all instances.
    /// Each check clears and refills its map just before Eval, so two checks of the same category
    /// must not run interleaved.
    /// </summary>
    private static Dictionary<int, int> requirementMetValues = new Dictionary<int, int>();
    private static Dictionary<int, int> heroLevelMetValues = new Dictionary<int, int>();
    private static Dictionary<int, int> heroDefencesMetValues = new Dictionary<int, int>();
    private static Dictionary<int, int> landStateMetValues = new Dictionary<int, int>();
    private static Dictionary<int, int> troopsOwnedMetValues = new Dictionary<int, int>();
    private static Dictionary<int, int> troopsInjuredMetValues = new Dictionary<int, int>();
    private static Dictionary<int, int> questsUncollectedMetValues = new Dictionary<int, int>();
    private static Dictionary<int, int> clanRankMetValues = new Dictionary<int, int>();

    /// <summary>
    /// Checks user requirements against the level of each UserRequirement in RequirementStore. Ids
    /// the tree names but the user lacks are left out of the map, so Eval decides how an absent id
    /// counts. On failure the message is the requirement name, then " lvl " and the value Eval
    /// reported, and the failure fields get the requirement's type, its id and that value.
    /// </summary>
    public bool AreRequirementsMet(bool showFailure = true)
    {
        // Eval fills these locals by ref with the failing id and value. They hide the fields of
        // the same name, and only this method copies them into those fields.
        int failureRequirementId = 0;
        int failureRequirementValue = 0;
        if (requirements != null)
        {
            if (_requirementKeys == null)
            {
                _requirementKeys = new HashSet<int>();
                requirements.Parse(ref _requirementKeys);
            }
            requirementMetValues.Clear();
            UserRequirement req = null;
            foreach (int itemId in _requirementKeys)
            {
                if (Singleton<RequirementStore>.
                  Instance.userRequirements.
                  TryGetValue(itemId, out req))
                {
                    requirementMetValues[itemId] = req.level;
                }
            }

            if (!requirements.Eval(requirementMetValues, ref failureRequirementId, ref failureRequirementValue))
            {
                if (showFailure)
                {
                    Requirement requirement;
                    // The failing id is looked up in the tech tree only to build the message; the
                    // method returns false either way.
                    if (Singleton<TechTreeStore>.
                      Instance.techTree.requirements.
                      TryGetValue(failureRequirementId, out requirement))
                    {
                        this.failureMessage = string.Format(
                          "{0} lvl {1}", requirement.name, failureRequirementValue);
                        this.failureRequirementType = requirement.type;
                        this.failureRequirementId = requirement.id;
                        this.failureRequirementValue = failureRequirementValue;
                    }
                    else
                    {
                        this.failureMessage = "Unkown Requirement Failure.";
                    }
                }
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same pattern, using each UserHero's level from HeroStore, keyed by hero id. The failing id
    /// is treated as a hero type, and tier 1 of that type supplies the name in the message.
    /// </summary>
    public bool AreHeroLevelsMet(bool showFailure = true)
    {
        int failureRequirementId = 0;
        int failureRequirementValue = 0;
        if (heroLevels != null)
        {
            if (_heroLevelKeys == null)
            {
                _heroLevelKeys = new HashSet<int>();
                heroLevels.Parse(ref _heroLevelKeys);
            }
            heroLevelMetValues.Clear();
            UserHero req = null;
            foreach (int itemId in _heroLevelKeys)
            {
                if (Singleton<HeroStore>.
                  Instance.userHeroes.
                  TryGetValue(itemId, out req))
                {
                    heroLevelMetValues[itemId] = req.level;
                }
            }
            if (!heroLevels.Eval(heroLevelMetValues, ref failureRequirementId, ref failureRequirementValue))
            {
                if (showFailure)
                {
                    HeroTier requirement = HeroTier.GetHeroTier(failureRequirementId, 1);
                    if (requirement != null)
                    {
                        this.failureMessage = string.Format("{0} lvl {1}", requirement.name, failureRequirementValue);
                    }
                    else
                    {
                        this.failureMessage = "Unkown Hero Level Failure.";
                    }
                }
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same pattern, storing each user hero's defending flag as 1 when set and 0 otherwise.
    /// </summary>
    public bool AreHeroDefencesMet(bool showFailure = true)
    {
        int failureRequirementId = 0;
        int failureRequirementValue = 0;
        if (heroDefences != null)
        {
            if (_heroDefenceKeys == null)
            {
                _heroDefenceKeys = new HashSet<int>();
                heroDefences.Parse(ref _heroDefenceKeys);
            }
            heroDefencesMetValues.Clear();
            UserHero req = null;
            foreach (int itemId in _heroDefenceKeys)
            {
                if (Singleton<HeroStore>.
                  Instance.userHeroes.
                  TryGetValue(itemId, out req))
                {
                    heroDefencesMetValues[itemId] = req.defending ? 1 : 0;
                }
            }
            if (!heroDefences.Eval(heroDefencesMetValues, ref failureRequirementId, ref failureRequirementValue))
            {
                if (showFailure)
                {
                    // The message reuses the hero-level wording with the name of tier 1.
                    HeroTier requirement = HeroTier.GetHeroTier(failureRequirementId, 1);
                    if (requirement != null)
                    {
                        this.failureMessage = string.Format("{0} lvl {1}", requirement.name, failureRequirementValue);
                    }
                    else
                    {
                        this.failureMessage = "Unkown Hero Defences Failure.";
                    }
                }
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same pattern for land states, keyed by land id.
    /// </summary>
    public bool AreLandStatesMet(bool showFailure = true)
    {
        int failureRequirementId = 0;
        int failureRequirementValue = 0;
        if (landStates != null)
        {
            if (_landStateKeys == null)
            {
                _landStateKeys = new HashSet<int>();
                landStates.Parse(ref _landStateKeys);
            }
            landStateMetValues.Clear();
            UserLandState req = null;
            foreach (int itemId in _landStateKeys)
            {
                if (Singleton<LandStore>.
                  Instance.userLandStates.
                  TryGetValue(itemId, out req))
                {
                    // The stored value is the state's numeric value plus buildingLevel plus
                    // landPveIndex, with a missing level or index counting as 0. A state whose
                    // value is 2, with buildingLevel 3 and no landPveIndex, gives 5.
                    landStateMetValues[itemId] = (int)req.state;
                    landStateMetValues[itemId] += req.buildingLevel.GetValueOrDefault(0);
                    landStateMetValues[itemId] += req.landPveIndex.GetValueOrDefault(0);
                }
            }
            if (!landStates.Eval(landStateMetValues, ref failureRequirementId, ref failureRequirementValue))
            {
                if (showFailure)
                {
                    UserLandState requirement = null;
                    if (requirement != null)
                    {
                        this.failureMessage = string.Format("{0} state {1}", requirement.landId, failureRequirementValue);
                    }
                    else
                    {
                        this.failureMessage = "Unkown City Failure.";
                    }
                }
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Checks troop counts from TroopStore.allTroops, keyed by troop id.
    /// </summary>
    public bool AreTroopsOwnedMet(bool showFailure = true)
    {
        int failureRequirementId = 0;
        int failureRequirementValue = 0;
        if (troopsOwned != null)
        {
            if (_troopsOwnedKeys == null)
            {
                _troopsOwnedKeys = new HashSet<int>();
                troopsOwned.Parse(ref _troopsOwnedKeys);
            }
            troopsOwnedMetValues.Clear();
            // Id 0 stands for the total of all troops. When the tree mentions id 0, every troop
            // type is copied and their sum is stored at 0; otherwise only the ids the tree names
            // are looked up.
            if (_troopsOwnedKeys.Contains(0))
            {
                ulong priorSum = 0;
                foreach (KeyValuePair<int, ulong> kvp in Singleton<TroopStore>.Instance.allTroops)
                {
                    // Counts are ulong but the map holds int, so any count at or above
                    // int.MaxValue is stored as int.MaxValue; for example, 3,000,000,000 becomes
                    // 2,147,483,647.
                    troopsOwnedMetValues[kvp.Key] = kvp.Value >= int.MaxValue ? int.MaxValue : (int)kvp.Value;
                    priorSum += kvp.Value;
                }
                // save TOTAL TROOPS OWNED at 0
                troopsOwnedMetValues[0] = priorSum >= int.MaxValue ? int.MaxValue : (int)priorSum;
            }
            else
            {
                ulong residentValue = 0;
                foreach (int itemId in _troopsOwnedKeys)
                {
                    if (Singleton<TroopStore>.
                      Instance.allTroops.
                      TryGetValue(itemId, out residentValue))
                    {
                        troopsOwnedMetValues[itemId] =
                          residentValue >= int.MaxValue ? int.MaxValue : (int)residentValue;
                    }
                }
            }

            if (!troopsOwned.Eval(troopsOwnedMetValues, ref failureRequirementId, ref failureRequirementValue))
            {
                if (showFailure)
                {
                    UserTroops requirement = null;
                    if (requirement != null)
                    {
                        this.failureMessage = string.Format(
                          "Owned {0} of {1}", requirement.amount, failureRequirementValue
                        );
                    }
                    else
                    {
                        this.failureMessage = "Unkown Troop Owned Failure.";
                    }
                }
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same as AreTroopsOwnedMet but over allInjuredTroops, with id 0 again holding the clamped
    /// total.
    /// </summary>
    public bool AreTroopsInjuredMet(bool showFailure = true)
    {
        int failureRequirementId = 0;
        int failureRequirementValue = 0;
        if (troopsInjured != null)
        {
            if (_troopsInjuredKeys == null)
            {
                _troopsInjuredKeys = new HashSet<int>();
                troopsInjured.Parse(ref _troopsInjuredKeys);
            }
            troopsInjuredMetValues.Clear();
            if (_troopsInjuredKeys.Contains(0))
            {
                ulong priorSum = 0;
                foreach (KeyValuePair<int, ulong> kvp in Singleton<TroopStore>.Instance.allInjuredTroops)
                {
                    troopsInjuredMetValues[kvp.Key] = kvp.Value >= int.MaxValue ? int.MaxValue : (int)kvp.Value;
                    priorSum += kvp.Value;
                }
                troopsInjuredMetValues[0] = priorSum >= int.MaxValue ? int.MaxValue : (int)priorSum;
            }
            else
            {
                ulong residentValue = 0;
                foreach (int itemId in _troopsInjuredKeys)
                {
                    if (Singleton<TroopStore>.
                      Instance.allInjuredTroops.
                      TryGetValue(itemId, out residentValue))
                    {
                        troopsInjuredMetValues[itemId] =
                          residentValue >= int.MaxValue ? int.MaxValue : (int)residentValue;
                    }
                }
            }
            if (!troopsInjured.Eval(troopsInjuredMetValues, ref failureRequirementId, ref failureRequirementValue))
            {
                if (showFailure)
                {
                    UserTroops requirement = null;
                    if (requirement != null)
                    {
                        this.failureMessage = string.Format(
                          "Injured {0} of {1}", requirement.amount, failureRequirementValue
                        );
                    }
                    else
                    {
                        this.failureMessage = "Unkown Troop Injured Failure.";
                    }
                }
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Checks the uncollected levels of city quests from QuestStore.cityQuests, keyed by quest id.
    /// </summary>
    public bool AreQuestsUncollectedMet(bool showFailure = true)
    {
        int failureRequirementId = 0;
        int failureRequirementValue = 0;
        if (questsUncollected != null)
        {
            if (_questsUncollectedKeys == null)
            {
                _questsUncollectedKeys = new HashSet<int>();
                questsUncollected.Parse(ref _questsUncollectedKeys);
            }
            // Quests without an uncollected level are stored as 0
            questsUncollectedMetValues.Clear();
            // Every city quest is entered, not only the ids the tree names, and a later quest with
            // the same id overwrites an earlier one.
            foreach (CityQuest req in Singleton<QuestStore>.Instance.cityQuests)
            {
                questsUncollectedMetValues[req.questId] =
                  req.uncollectedLevel.HasValue ? req.uncollectedLevel.Value : 0;
            }

            // Make sure every parsed key has a value
            foreach (int itemId in _questsUncollectedKeys)
            {
                // Unlike the other categories, no parsed id is left absent from the map: ids that
                // QuestStore lacks get 0.
                questsUncollectedMetValues[itemId] =
                  questsUncollectedMetValues.GetValueOrDefault(itemId, 0);
            }
            if (!questsUncollected.Eval(questsUncollectedMetValues, ref failureRequirementId, ref failureRequirementValue))
            {
                if (showFailure)
                {
                    CityQuest requirement = null;
                    if (requirement != null)
                    {
                        this.failureMessage = string.Format(
                          "Uncollected level is {0} instead of {1}",
                          requirement.uncollectedLevel,
                          failureRequirementValue
                        );
                    }
                    else
                    {
                        this.failureMessage = "Unkown Uncollected Quest Failure.";
                    }
                }
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Checks the player's clan role. The role's numeric value is stored at id 0 and every other
    /// parsed id is set to 0, so the role is read only through id 0.
    /// </summary>
    public bool AreClanRanksMet(bool showFailure = true)
    {
        int failureRequirementId = 0;
        int failureRequirementValue = 0;
        if (clanRanks != null)
        {
            if (_clanRanksKeys == null)
            {
                _clanRanksKeys = new HashSet<int>();
                clanRanks.Parse(ref _clanRanksKeys);
            }

            // Stays -1 when groupInfo holds no group, and a PENDING role is counted as MEMBER.
            int rank = -1;
            if (Singleton<GroupStore>.Instance.groupInfo.val != null)
            {
                rank = (int)(Singleton<GroupStore>.
                Instance.groupInfo.val.role != Role.PENDING ?
                  Singleton<GroupStore>.Instance.groupInfo.val.role : Role.MEMBER);
            }

            clanRankMetValues.Clear();
            foreach (int itemId in _clanRanksKeys)
            {
                clanRankMetValues[itemId] = 0;
            }
            // save at 0
            clanRankMetValues[0] = rank;

            if (!clanRanks.Eval(clanRankMetValues, ref failureRequirementId, ref failureRequirementValue))
            {
                if (showFailure)
                {
                    // The message reports the rank computed above, which is -1 when there is no
                    // group.
                    this.failureMessage = string.Format(
                          "player rank is {0} instead of {1}",
                          rank,
                          failureRequirementValue
                        );
                }
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Runs the eight checks in the order below and returns at the first failure, so later
    /// categories go unchecked and failureMessage stays as the failing check set it. An
    /// incompatible set fails before any check runs.
    /// </summary>
    public bool AreMet(bool showFailure = true)
    {
        if (!compatible)
        {
            return false;
        }

        if (!AreRequirementsMet(showFailure))
        {
            return false;
        }

        if (!AreHeroLevelsMet(showFailure))
        {
            return false;
        }

        if (!AreHeroDefencesMet(showFailure))
        {
            return false;
        }

        if (!AreLandStatesMet(showFailure))
        {
            return false;
        }

        if (!AreTroopsOwnedMet(showFailure))
        {
            return false;
        }

        if (!AreTroopsInjuredMet(showFailure))
        {
            return false;
        }

        if (!AreQuestsUncollectedMet(showFailure))
        {
            return false;
        }

        if (!AreClanRanksMet(showFailure))
        {
            return false;
        }

        // We passed all checks
        this.failureMessage = null;
        return true;
    }

    /// <summary>
    /// A null set has no prerequisites and counts as met.
    /// </summary>
    public static bool ArePrerequisitesMet(PrerequisiteSet preReqs, bool showFailure = true)
    {
        return preReqs == null || preReqs.AreMet(showFailure);
    }

    /// <summary>
    /// When one side is null, returns the other argument itself, not a copy. Otherwise each of the
    /// eight categories becomes a new SET prerequisite whose two children are the left and right
    /// trees of that category, and either child may be null. The merged set keeps compatible at its
    /// default of true and starts with empty key caches.
    /// </summary>
    public static PrerequisiteSet Merge(PrerequisiteSet left, PrerequisiteSet right)
    {
        if (left == null)
        {
            return right;
        }

        if (right == null)
        {
            return left;
        }

        PrerequisiteSet merged = new PrerequisiteSet();
        BasePrerequisite requirements = new SetPrerequisite();
        requirements.type = PrerequisiteType.SET;
        ((SetPrerequisite)requirements).prerequisites = new List<BasePrerequisite>() { left.requirements, right.requirements };
        merged.requirements = requirements;

        BasePrerequisite heroLevels = new SetPrerequisite();
        heroLevels.type = PrerequisiteType.SET;
        ((SetPrerequisite)heroLevels).prerequisites = new List<BasePrerequisite>() { left.heroLevels, right.heroLevels };
        merged.heroLevels = heroLevels;

        BasePrerequisite heroDefences = new SetPrerequisite();
        heroDefences.type = PrerequisiteType.SET;
        ((SetPrerequisite)heroDefences).prerequisites = new List<BasePrerequisite>() { left.heroDefences, right.heroDefences };
        merged.heroDefences = heroDefences;

        BasePrerequisite landStates = new SetPrerequisite();
        landStates.type = PrerequisiteType.SET;
        ((SetPrerequisite)landStates).prerequisites = new List<BasePrerequisite>() { left.landStates, right.landStates };
        merged.landStates = landStates;

        BasePrerequisite troopsOwned = new SetPrerequisite();
        troopsOwned.type = PrerequisiteType.SET;
        ((SetPrerequisite)troopsOwned).prerequisites = new List<BasePrerequisite>() { left.troopsOwned, right.troopsOwned };
        merged.troopsOwned = troopsOwned;

        BasePrerequisite troopsInjured = new SetPrerequisite();
        troopsInjured.type = PrerequisiteType.SET;
        ((SetPrerequisite)troopsInjured).prerequisites = new List<BasePrerequisite>() { left.troopsInjured, right.troopsInjured };
        merged.troopsInjured = troopsInjured;

        BasePrerequisite questsUncollected = new SetPrerequisite();
        questsUncollected.type = PrerequisiteType.SET;
        ((SetPrerequisite)questsUncollected).prerequisites = new List<BasePrerequisite>() { left.questsUncollected, right.questsUncollected };
        merged.questsUncollected = questsUncollected;

        BasePrerequisite clanRanks = new SetPrerequisite();
        clanRanks.type = PrerequisiteType.SET;
        ((SetPrerequisite)clanRanks).prerequisites = new List<BasePrerequisite>() { left.clanRanks, right.clanRanks };
        merged.clanRanks = clanRanks;

        return merged;
    }
}
