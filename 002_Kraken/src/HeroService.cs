using System;
using System.Collections.Generic;
using JALMELIO.Observation;
using JALMELIO.Utility;
using Kraken.Utility;
using Newtonsoft.Json.Linq;
using UnityEngine;

/***
 * Utility class to simplify the process of checking on and updating the states of heroes.
 */
public class HeroService : AbstractPointsService
{
    /// <summary>
    /// Attribute keys for march bonuses, one for each rock, paper or scissors march type.
    /// </summary>
    public const string MARCH_ROCK_BONUS_ATTRIBUTE = "march_rock_bonus";
    public const string MARCH_PAPER_BONUS_ATTRIBUTE = "march_paper_bonus";
    public const string MARCH_SCISSORS_BONUS_ATTRIBUTE = "march_scissors_bonus";


    /// <summary>
    /// Cache key for DetermineHeroAttributes. Every field that affects the computed stats must be
    /// part of both Equals and GetHashCode, or different heroes would share one cached result.
    /// </summary>
    private struct HeroAttributeQueryData
    {
        private int heroType;
        private int heroTier;
        private int heroRank;
        private int heroLevel;
        private int relicsFilled;
        private bool includeAbilities;

        public HeroAttributeQueryData(int heroType, int heroTier, int heroRank, int heroLevel, int relicsFilled, bool includeAbilities)
        {
            this.heroType = heroType;
            this.heroTier = heroTier;
            this.heroRank = heroRank;
            this.heroLevel = heroLevel;
            this.relicsFilled = relicsFilled;
            this.includeAbilities = includeAbilities;
        }

        public static IEqualityComparer<HeroAttributeQueryData> GetEqualityComparer()
        {
            return new EqualityComparer();
        }

        private class EqualityComparer : IEqualityComparer<HeroAttributeQueryData>
        {
            public EqualityComparer() { }

            public bool Equals(HeroAttributeQueryData x, HeroAttributeQueryData y)
            {
                return x.heroType == y.heroType && x.heroTier == y.heroTier && x.heroRank == y.heroRank &&  x.heroLevel == y.heroLevel
                    && x.relicsFilled == y.relicsFilled && x.includeAbilities == y.includeAbilities;
            }

            /// <summary>
            /// This is the usual 17/23 hash combine. Int arithmetic is unchecked by default, so
            /// overflow wraps around instead of throwing.
            /// </summary>
            public int GetHashCode(HeroAttributeQueryData obj)
            {
                int hash = 17;
                hash = hash * 23 + obj.heroType.GetHashCode();
                hash = hash * 23 + obj.heroTier.GetHashCode();
                hash = hash * 23 + obj.heroRank.GetHashCode();
                hash = hash * 23 + obj.heroLevel.GetHashCode();
                hash = hash * 23 + obj.relicsFilled.GetHashCode();
                hash = hash * 23 + obj.includeAbilities.GetHashCode();

                return hash;
            }
        }
    }

    /// <summary>
    /// Memoizes attribute results for each full combination of type, tier, rank, level, relic mask
    /// and ability flag. Nothing shown here ever clears it, so it keeps returning earlier results
    /// even if the tech tree data changes during the session.
    /// </summary>
    private static Dictionary<HeroAttributeQueryData, Dictionary<string, float>> cachedHeroAttributes = new Dictionary<HeroAttributeQueryData, Dictionary<string, float>>(HeroAttributeQueryData.GetEqualityComparer());

    /***
     * Query methods
     */

    /***
     * Convenience method to see if hero mechanics have been unlocked.
     * @return True if unlocked, false otherwise
     */
    public static bool HeroUnfolded()
    {
        return UnfoldingService.IsUnfolded(UnfoldingStep.HERO);
    }

    /***
     * Convenience method to find a valid hero diner location and give the player a link to it.
     */
    public static void HeroBuildingLink()
    {
        int heroDinerLocation = -1;
        AccessibleTechTree techtree = TechTreeStore.Instance.techTree;
        // Scans every land, and the last hero building found wins. If none is found the location
        // stays -1, and the null controller check below turns that into a no-op.
        foreach (KeyValuePair<int, Land> kvp in LandStore.Instance.lands)
        {
            Land land = kvp.Value;

            if (land.userBuilding != null)
            {
                // This assumes every built building's level id is present in the tech tree. The
                // indexer throws if it is not.
                Building landBuilding = techtree.buildings[land.userBuilding.levelRegenUnitId];
                if (landBuilding.type == (int)BuildingType.HERO_BUILDING)
                {
                    heroDinerLocation = kvp.Key;
                }
            }
        }

        CityLayoutLandController heroDinerController = CityLayoutController.Instance.GetLandController(heroDinerLocation);
        if (heroDinerController != null)
        {
            // Screens are hidden before the land click so the hero building's view opens on an
            // uncovered city layout.
            KrakenScreenController.Instance.HideAll();
            CityLayoutController.Instance.OnLandClicked(heroDinerLocation);
        }
    }

    /***
     * Convenience method to launch the dragon dialog
     */
    public static void HeroDialogLink()
    {
        ICollection<UserHero> heroes = HeroStore.Instance.userHeroes.Values;
        if (heroes.Count == 0)
        {
            Logging.LogError("No user heroes available. Cannot launch DragonSpireDialogController.");
            return;
        }

        UserHero activeHero = null;
        foreach (UserHero hero in heroes)
        {
            if (hero.active)
            {
                activeHero = hero;
                break;
            }
        }

        // If no hero is active, this falls back to the first hero in dictionary enumeration order.
        // The empty case has already returned above.
        if (activeHero == null)
        {
            foreach (UserHero hero in heroes)
            {
                activeHero = hero;
                break;
            }
        }
        
        KrakenScreenController.Instance.ShowDialog<DragonSpireDialogController>(activeHero);
    }

    /***
     * Convenience method to determine if a hero can tier up.
     * @return True if available, false otherwise
     */
    public static bool HeroTierTimerAvailable()
    {
        // Tier-up counts as available only when no rank or tier timer is running at all, because
        // both kinds of upgrade share one progress slot.
        return !HeroStore.Instance.IsProgressTimerRunning() && HeroStore.Instance.GetTierCapableHeroType() > 0;
    }

    /***
     * Convenience method to determine if a hero can rank up.
     * @return True if available, false otherwise
     */
    public static bool HeroRankTimerAvailable()
    { 
        return !HeroStore.Instance.IsProgressTimerRunning() && HeroStore.Instance.GetRankCapableHeroType() > 0;
    }

    /***
     * Detect if any hero requires action.
     * @return True if any hero requires action, false otherwise.
     */
    public static bool DragonUpdateAvailable()
    {
        // Any of hatch, rank-up, tier-up or relic availability counts as an action. Each of the
        // store getters returns a positive hero type when that action applies.
        return HeroStore.Instance.GetHatchCapableHeroType() > 0 || HeroRankTimerAvailable() || HeroTierTimerAvailable() ||
               HeroStore.Instance.GetRelicAvailableHeroType() > 0;
    }

    /***
     * Determine the hero attributes based of the tier/rank/level/relics perspective
     * @param heroType The hero whose attributes to determine
     * @param heroTier The current tier of the hero in question
     * @param heroRank The current rank of the hero in question
     * @param heroLevel The current level of the hero in question
     * @param relicsFilled Bit mask of filled relics, hight bit equals hight relic slot
     * @param includeAbilities Specify whether to include rank specific abilities 
     * @return Dictionary of attribute type to value
     */
    public static Dictionary<string, float> DetermineHeroAttributes(int heroType, int heroTier, int heroRank, int heroLevel, int relicsFilled, bool includeAbilities = false)
    {
        var queryData = new HeroService.HeroAttributeQueryData(heroType, heroTier, heroRank, heroLevel, relicsFilled, includeAbilities);

        Dictionary<string, float> attributes;

        if (!cachedHeroAttributes.TryGetValue(queryData, out attributes))
        {
            attributes = new Dictionary<string, float>();
            Dictionary<int, HeroTier> heroTiers;
            HeroTier theHeroTier;
            // If the type or tier is missing from the tech tree, no tier attributes or relic
            // bonuses are added. Rank abilities can still be added below.
            if (TechTreeStore.Instance.techTree.heroTiers.TryGetValue(heroType, out heroTiers) && heroTiers != null && heroTiers.TryGetValue(heroTier, out theHeroTier) && theHeroTier != null)
            {
                foreach (KeyValuePair<string, HeroTierLevelAttribute> attributeCurve in theHeroTier.attributeCurves)
                {
                    // The flat addition is always applied. The curve value for heroLevel is added
                    // only when the curve exists and has an entry for that exact level, so a level
                    // with no entry adds nothing from the curve.
                    float attributeValue = attributeCurve.Value.addition;
                    float prior = 0;
                    AttributeCurve curve;
                    float curveValue;
                    if (attributeCurve.Value.attributeCurveId.HasValue && TechTreeStore.Instance.techTree.attributeCurves.TryGetValue(attributeCurve.Value.attributeCurveId.Value, out curve)
                        && curve != null && curve.levels.TryGetValue(heroLevel, out curveValue))
                    {
                        attributeValue += curveValue;
                    }
                    
                    // Attributes are summed, not overwritten. The same key coming from tier
                    // curves, relics and abilities adds up into one total.
                    if (attributes.TryGetValue(attributeCurve.Key, out prior))
                    {
                        attributes[attributeCurve.Key] = prior + attributeValue;
                    }
                    else
                    {
                        attributes[attributeCurve.Key] = attributeValue;
                    }
                }

                foreach (KeyValuePair<int, HeroTierRelicSlot> relic in theHeroTier.relicSlots)
                {
                    //determine if the relic is filled
                    if ((1 << relic.Key-1 & relicsFilled) > 0)
                    {
                        foreach (KeyValuePair<string, HeroTierRelicSlotAttribute> attribute in relic.Value.relicAttributes)
                        {
                            float prior = 0;
                            if (attributes.TryGetValue(attribute.Key, out prior))
                            {
                                attributes[attribute.Key] = prior + attribute.Value.value;
                            }
                            else
                            {
                                attributes[attribute.Key] = attribute.Value.value;
                            }
                        }
                    }
                }
            }
            Dictionary<int, HeroRank> heroRanks;
            HeroRank theHeroRank;
            // Rank abilities are added only when includeAbilities is set. The tier and relic
            // totals above do not depend on rank, but rank is still part of the cache key.
            if (includeAbilities && TechTreeStore.Instance.techTree.heroRanks.TryGetValue(heroType, out heroRanks) && heroRanks != null && heroRanks.TryGetValue(heroRank, out theHeroRank) && theHeroRank != null)
            {
                HeroAbility[] abilities = theHeroRank.Abilities;
                for (int j = 0; j < abilities.Length; j++)
                {
                    // Null ability entries are skipped so that partly filled ability arrays do not
                    // throw.
                    if (abilities[j] == null)
                    {
                        continue;
                    }

                    foreach (KeyValuePair<string, float> attribute in abilities[j].attributes)
                    {
                        float prior = 0;
                        if (attributes.TryGetValue(attribute.Key, out prior))
                        {
                            attributes[attribute.Key] = prior + attribute.Value;
                        }
                        else
                        {
                            attributes[attribute.Key] = attribute.Value;
                        }
                    }
                }
            }

            // Stores the result even when no tier or rank data was found, so an unknown
            // combination is cached as an empty dictionary and is not looked up again.
            cachedHeroAttributes[queryData] = attributes;
        }

        // Callers receive the cached dictionary instance itself, not a copy. Anything a caller
        // writes into it changes the result every later caller gets for the same key.
        return attributes;
    }

    /***
     * Establish the herotier based on the hero type and tier
     * @param heroType The type of hero in question
     * @param heroTier The tier of the hero in question
     * @return The hero tier of the specified type and tier
     */
    public static HeroTier GetHeroTier(int heroType, int heroTier)
    {
        Dictionary<int, HeroTier> heroTiers = null;
        if (!TechTreeStore.Instance.techTree.heroTiers.TryGetValue(heroType, out heroTiers) || heroTiers == null)
        {
            return null;
        }

        HeroTier tier = null;
        if (!heroTiers.TryGetValue(heroTier, out tier) || tier == null)
        {
            return null;
        }

        return tier;
    }

    /***
     * Determine the biome of the hero from its first tier.
     * @param heroType the hero to be examined.
     */
    public static int GetHeroBiome(int heroType)
    {
        // Biome is always read from tier 1. Heroes without a tier 1 report UNKNOWN.
        HeroTier tier = GetHeroTier(heroType, 1);
        if (tier != null)
        {
            return tier.biome;
        }

        return (int)BuildingBiomeType.UNKNOWN;
    }

    /***
     * Apply hero food to a dragon
     * @param requestingController The requesting controller
     * @param heroType The hero type to feed
     * @param dragonFoodAmount The amount of dragon food to feed per food type
     * @param onComplete The optional completion callback
     * @param onFailure The optional failure callback
     */
    public static void FeedHero(GameObject requestingController, int heroType, Dictionary<DragonFoodCounterUnit, int> dragonFoodAmount, ObserverCallback onComplete = null, Action<JObject, string> onFailure = null)
    {
        UserHero hero;
        if (!HeroStore.Instance.userHeroes.TryGetValue(heroType, out hero) || hero == null || !hero.active)
        {
            KrakenScreenController.Instance.ShowAlertModal("Cannot feed hero", string.Format("Unowned Hero Type {0}", heroType));
            return;
        }

        var amount = new Dictionary<int, int>();
        
        // Validation stops at the first item type the player lacks enough of, so nothing is sent
        // if any single entry fails. Zero counts pass the check but are left out of the request.
        foreach (KeyValuePair<DragonFoodCounterUnit, int> kvp in dragonFoodAmount)
        {
            int counterUnitId = kvp.Key.id;
            int count = kvp.Value;

            UserCounterUnit userItem;
            // Unlike the single-item overload below, this one does not check item type or hero
            // validity. It relies on the DragonFoodCounterUnit keys already being food.
            if (!ItemStore.Instance.userItems.TryGetValue(counterUnitId, out userItem) ||
                userItem.count < count)
            {
                KrakenScreenController.Instance.ShowAlertModal("Cannot feed hero",
                    string.Format("Not enough items of type {0} : {1}", counterUnitId, count));
                return;
            }
            
            if (count > 0)
            {
                amount.Add(counterUnitId, count);
            }
        }

        // Rejects a request where every count was zero or the map was empty, so a feed call is
        // never sent with nothing in it.
        if (amount.Count == 0)
        {
            KrakenScreenController.Instance.ShowAlertModal("Cannot feed hero",
                "No food selected to feed the dragon");
            return;
        }
        
        SendFeedHeroCall(requestingController, heroType, amount, onComplete, onFailure);
    }

    /***
     * Helper method to sending feed hero call.
     * @param requestingController The requesting controller
     * @param heroType The hero type to feed
     * @param counterUnitAmountMap The amounts of dragon food to feed
     * @param onComplete The optional completion callback
     * @param onFailure The optional failure callback
     */
    public static void SendFeedHeroCall(GameObject requestingController, int heroType, Dictionary<int, int> counterUnitAmountMap, ObserverCallback onComplete = null, Action<JObject, string> onFailure = null)
    {
        ActivityIndicatorController.StartActivityIndicator(requestingController);

        HeroManager.FeedHero(
            heroType,
            counterUnitAmountMap,
            itemData =>
            {
                ActivityIndicatorController.StopActivityIndicator(requestingController);
                if (onComplete != null)
                {
                    onComplete();
                }
            },
            KrakenUtility.GetDefaultFailureCallback(requestingController, onFailure), true);
    }

    /***
     * Apply hero food to a dragon
     * @param requestingController The requesting controller
     * @param heroType The hero type to feed
     * @param counterUnitId The item being feed to the hero
     * @param amount The amount of hero food to feed
     */
    public static void FeedHero(GameObject requestingController, int heroType, int counterUnitId, int amount)
    {
        UserHero hero;
        if (!HeroStore.Instance.userHeroes.TryGetValue(heroType, out hero) || hero == null || !hero.active)
        {
            KrakenScreenController.Instance.ShowAlertModal("Cannot feed hero", string.Format("Unowned Hero Type {0}", heroType));
            return;
        }

        CounterUnit counterUnit;
        // Beyond being owned, the item must exist in the tech tree as dragon food, and the cast
        // below must also pass ValidForHero for this hero.
        if (!TechTreeStore.Instance.techTree.items.TryGetValue(counterUnitId, out counterUnit) || counterUnit.type != CounterUnitType.DragonFood)
        {
            Logging.LogError("HeroService: Item of type {0} not found in tech tree or not correct type.", counterUnitId);
            KrakenUtility.PromptToRestartGame("item_missing_" + counterUnitId,
                string.Format("Could not find information about this item ({0}). Please restart the game!", counterUnitId), "Cannot feed hero");
            return;
        }

        DragonFoodCounterUnit dragonConsumable = counterUnit as DragonFoodCounterUnit;
        if (dragonConsumable == null || !dragonConsumable.ValidForHero(heroType))
        {
            Logging.LogError("HeroService: Item of type {0} not valid for hero {1}.", counterUnitId, heroType);
            KrakenUtility.PromptToRestartGame("hero_food_invalid_" + counterUnitId,
                string.Format("This item ({0}) cannot be feed to this dragon ({1}). Please restart the game!", counterUnitId, heroType), "Cannot feed hero");
            return;
        }

        UserCounterUnit userItem;
        if (!ItemStore.Instance.userItems.TryGetValue(counterUnitId, out userItem) || userItem.count < amount)
        {
            KrakenScreenController.Instance.ShowAlertModal("Cannot feed hero", string.Format("Not enough items of type {0} : {1}", counterUnitId, amount));
            return;
        }

        SendFeedHeroCall(requestingController, heroType, counterUnitId, amount);
    }

    /***
     * Helper method to sending feed hero call.
     * @param requestingController The requesting controller
     * @param heroType The hero type to feed
     * @param counterUnitId The item being feed to the hero
     * @param amount The amount of hero food to feed
     */
    public static void SendFeedHeroCall(GameObject requestingController, int heroType, int counterUnitId, int amount)
    {
        ActivityIndicatorController.StartActivityIndicator(requestingController);

        HeroManager.FeedHero(heroType, counterUnitId, amount, KrakenUtility.GetDefaultSuccessCallback(requestingController), KrakenUtility.GetDefaultFailureCallback(requestingController));
    }


    /***
     * Action methods
     */

    /***
     * Equip a relic in the specified hero's relic slot and apply the results to the hero.
     * @param requestingController The requesting controller
     * @param heroType The hero type to equip
     * @param slotId The slot id that relic will be equiped in
     * @param onComplete The optional completion callback
     */
    public static void EquipRelicInSlot(GameObject requestingController, int heroType, int slotId, ObserverCallback onComplete = null)
    {
        UserHero hero;
        if (!HeroStore.Instance.userHeroes.TryGetValue(heroType, out hero) || hero == null || !hero.active)
        {
            KrakenScreenController.Instance.ShowAlertModal("Cannot equip relic", string.Format("Unowned Hero Type {0}", heroType));
            return;
        }

        if (hero.HeroTier == null)
        {
            Logging.LogError("HeroService: Hero tier {0} on hero {1} not found.", hero.heroTier, heroType);
            KrakenUtility.PromptToRestartGame(string.Format("hero_tier_missing_{0}_{1}", heroType, hero.heroTier),
                string.Format("Could not find information about hero tier {0} for hero type {1}. Please restart the game!", hero.heroTier, heroType), "Cannot equip relic");
            return;
        }

        HeroTierRelicSlot relicSlot = null;
        if (!hero.HeroTier.relicSlots.TryGetValue(slotId, out relicSlot) || relicSlot == null)
        {
            Logging.LogError("HeroService: Hero relic slot {0} for tier {1} on hero {2} not found.", slotId, hero.heroTier, heroType);
            KrakenUtility.PromptToRestartGame(string.Format("hero_relic_slot_missing_{0}_{1}_{2}", heroType, hero.heroTier, slotId),
                string.Format("Could not find information about hero relic slot {0} for hero tier {1} on hero type {2}. Please restart the game!", slotId, hero.heroTier, heroType), "Cannot equip relic");
            return;
        }

        // Relic slots are gated by hero level, not rank or tier.
        if (hero.level < relicSlot.levelRequired)
        {
            KrakenScreenController.Instance.ShowAlertModal("Cannot equip relic", string.Format("Dragon level too low! {0} : {1} : {2}", heroType, hero.heroTier, slotId));
            return;
        }

        UserCounterUnit userItem;
        // Equipping uses up one of the slot's fixed relic id. The slot decides which relic goes
        // in, not the caller.
        if (!ItemStore.Instance.userItems.TryGetValue(relicSlot.relicId, out userItem) || userItem == null || userItem.count < 1)
        {
            KrakenScreenController.Instance.ShowAlertModal("Cannot equip relic", string.Format("Cannot equip relic {3} in slot {0} : {1} : {2}, you don't have enough!", heroType, hero.heroTier, relicSlot, relicSlot.relicId));
            return;
        }
        
        SendHeroEquipCall(requestingController, heroType, slotId, relicSlot.relicId, onComplete);
    }

    /***
     * Helper method to equip a hero with a relic.
     * @param requestingController The requesting controller
     * @param heroType The hero type requesting the equip
     * @param slotId The slot to equip the hero relic into 
     * @param relicId The relic being inserted
     * @param onComplete The optional completion callback
     */
    private static void SendHeroEquipCall(GameObject requestingController, int heroType, int slotId, int relicId, ObserverCallback onComplete = null)
    {
        ActivityIndicatorController.StartActivityIndicator(requestingController);

        HeroManager.EquipHero(heroType, slotId, relicId,
            equipData =>
            {
                ActivityIndicatorController.StopActivityIndicator(requestingController);
                AudioController.Instance.PlayInterfaceHeroRelicEquipCompleted();
                if (onComplete != null)
                {
                    onComplete();
                }
            },
            KrakenUtility.GetDefaultFailureCallback(requestingController));
    }


    /***
     * Craft a hero relic combining some number of a item into another item
     * @param requestingController Controller issuing the craft request 
     * @param relicId The resulting relic being crafted
     * @param recipe The recipe to use
     * @param recipeCount The number of relics to craft
     * @param onComplete The optional completion callback
     */
    public static void CraftRelic(GameObject requestingController, int relicId, CounterUnitConversion recipe, int recipeCount = 1, ObserverCallback onComplete = null)
    {
        // Craftability is checked before the recipe's null check, so a non-craftable relic prompts
        // a restart even if the recipe is also missing.
        if (!ItemStore.Instance.IsCraftable(relicId, recipeCount))
        {
            Logging.LogError("HeroService: Relic {0} is not craftable.", relicId);
            KrakenUtility.PromptToRestartGame(string.Format("hero_relic_not_craftable_{0}", relicId),
                string.Format("Relic {0} is not craftable. Please restart the game!", relicId), "Cannot craft relic");
            return;
        }

        if (recipe == null)
        {
            Logging.LogError("HeroService: Invalid recipe {0}.");
            KrakenUtility.PromptToRestartGame("hero_invalid_recipe",
                string.Format("Missing some information to craft this relic. Please restart the game!"), "Cannot craft relic");
            return;
        }
        
        // The recipe is checked against the player's item counts, scaled by recipeCount, before
        // any server call is made.
        if (!recipe.IsSatisfied(ItemStore.Instance.userItems.BackingDictionary(), null, recipeCount, false))
        {
            KrakenScreenController.Instance.ShowAlertModal("Cannot craft relic", string.Format("Recipe requirements not met. (Relic ID: {0}, Recipe ID: {1}, Amount: {2})", relicId, recipe.id, recipeCount));
            return;
        }

        SendCraftRelicCall(requestingController, relicId, recipe.id, recipeCount, onComplete);
    }

    /***
     * Helper method to craft a hero relic
     * @param requestingController Controller issuing the craft request 
     * @param relicId The resulting relic being crafted
     * @param recipeId The id of the recipe to use.
     * @param recipeCount The number of relics to craft
     * @param onComplete The optional completion callback
     */
    private static void SendCraftRelicCall(GameObject requestingController, int relicId, int recipeId, int recipeCount, ObserverCallback onComplete = null)
    {
        ActivityIndicatorController.StartActivityIndicator(requestingController);
        ItemManager.CraftRelic(relicId, recipeId, recipeCount, false,
            itemData =>
            {
                ActivityIndicatorController.StopActivityIndicator(requestingController);
                if (onComplete != null)
                {
                    onComplete();
                }
            },
            KrakenUtility.GetDefaultFailureCallback(requestingController));
    }

    /***
     * Spend points to tier up a hero.
     * @param requestingController The requesting controller
     * @param heroType The hero type to tier up
     * @param expectedTier The expected tier to confirm the request
     * @param onSuccess The optional success callback
     */
    public static void HeroTierStart(GameObject requestingController, int heroType, int expectedTier, ObserverCallback onSuccess = null)
    {
        HeroTier nextTier;

        UserHero userHero;
        if (!HeroStore.Instance.userHeroes.TryGetValue(heroType, out userHero) || userHero == null || !userHero.active)
        {
            KrakenScreenController.Instance.ShowAlertModal("Cannot tier up", string.Format("Unowned Hero Type {0}", heroType));
            return;
        }

        // expectedTier must be exactly one above the current tier. This rejects stale or doubled
        // requests, for example tapping twice after a tier-up has already gone through.
        if (userHero.heroTier + 1 != expectedTier)
        {
            KrakenScreenController.Instance.ShowAlertModal("Cannot tier up", string.Format("Incorrect Tier Requested {0} : {1}", heroType, expectedTier));
            return;
        }

        Dictionary<int, HeroTier> heroTiers;
        if (!TechTreeStore.Instance.techTree.heroTiers.TryGetValue(heroType, out heroTiers) || heroTiers == null)
        {
            Logging.LogError("HeroService: Unknown hero type {0}.", heroType);
            KrakenUtility.PromptToRestartGame(string.Format("hero_tier_missing_{0}", heroType),
                string.Format("Unknown hero type {0}. Please restart the game!", heroType), "Cannot tier up");
            return;
        }

        if (!heroTiers.TryGetValue(expectedTier, out nextTier) || nextTier == null)
        {
            Logging.LogError("HeroService: Unknown hero type {0} tier {1}.", heroType, expectedTier);
            KrakenUtility.PromptToRestartGame(string.Format("hero_tier_missing_{0}_{1}", heroType, expectedTier),
                string.Format("Unknown hero tier {0} for hero type {1}. Please restart the game!", expectedTier, heroType), "Cannot tier up");
            return;
        }

        // CanTierUp covers the relic requirement. It runs only after the target tier is confirmed
        // to exist in the tech tree.
        if (!userHero.CanTierUp())
        {
            KrakenScreenController.Instance.ShowAlertModal("Cannot tier up", string.Format("Missing required relics {0}", heroType));
            return;
        }

        // Deferred so it can either run straight away or be passed as the continuation after the
        // running timer is sped up.
        OperationContinueCallback startTierUp = delegate()
        {
            AttributeStore attributeStore = AttributeStore.Instance;
            // Each raw cost is passed through the HERO_PROGRESS_COST attribute, so player bonuses
            // can change it. The costs are read at the time of confirmation, not when the method
            // is first called.
            float goldCost = attributeStore.Query(AttributeType.HERO_PROGRESS_COST, nextTier.costRes1);
            float foodCost = attributeStore.Query(AttributeType.HERO_PROGRESS_COST, nextTier.costRes2);
            float ironCost = attributeStore.Query(AttributeType.HERO_PROGRESS_COST, nextTier.costRes3);
            float gemCost = attributeStore.Query(AttributeType.HERO_PROGRESS_COST, nextTier.costRes4);
 
            //confirm resource cost
            AbstractPointsService.ConfirmResources(requestingController, goldCost, foodCost, ironCost, gemCost, delegate()
            {
                //confirm point cost
                AbstractPointsService.ConfirmPoints(requestingController, nextTier.costPoints, "Buy", string.Format("Complete {0} purchase?", nextTier.name),
                    delegate()
                    {
                        SendHeroTierCall(requestingController, heroType, expectedTier, true, onSuccess);
                    });
            });
        };

        // Only one hero progress timer may run at a time. If one is running, the player is offered
        // a speedup first, and the tier-up continues after that.
        if (!HeroStore.Instance.IsProgressTimerRunning())
        {
            startTierUp();
        }
        else
        {
            // The tier timer is checked before the rank timer, and a positive hero type means that
            // timer exists. If neither is found while the progress timer reports running, only an
            // alert is shown.
            int heroTierType = HeroStore.Instance.GetTierTimerHeroType();
            if (heroTierType > 0)
            {
                HeroTierTimerTracker tracker = (HeroTierTimerTracker) SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.HERO_TIER, heroTierType);
                // The boolean picks the tier-speedup store flow. In that flow one branch opens the
                // token inventory and the other buys with points, and only the points branch
                // carries startTierUp forward.
                StoreService.SpeedupStoreLink(tracker, true, delegate()
                {
                    InventoryService.HeroTierUpSpeedupLink(tracker);
                }, delegate()
                {
                    HeroTierSpeedup(requestingController, tracker, startTierUp);
                });
            }
            else
            {
                int heroRankType = HeroStore.Instance.GetRankTimerHeroType();
                if (heroRankType > 0)
                {
                    HeroRankTimerTracker tracker = (HeroRankTimerTracker)SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.HERO_RANK, heroRankType);
                    StoreService.SpeedupStoreLink(tracker, false, delegate()
                    {
                         HeroRankSpeedup(requestingController, tracker, startTierUp);
                    }, delegate()
                    {
                        HeroRankSpeedup(requestingController, tracker, startTierUp);
                    });
                }
                else
                {
                    KrakenScreenController.Instance.ShowAlertModal("Cannot rank up", "Another dragon is already powering up!");
                }
            }
        }
    }

    /***
     * Helper method to start sending a dragon tier-up request.
     * @param requestingController The requesting controller
     * @param heroType The hero type to tier up
     * @param expectedTier The expected tier to confirm the request
     * @param usePoints Specifies whether tier-up will be paid in points
     * @param onSuccess The optional success callback
     */
    private static void SendHeroTierCall(GameObject requestingController, int heroType, int expectedTier, bool usePoints, ObserverCallback onSuccess = null)
    {
        ActivityIndicatorController.StartActivityIndicator(requestingController);

        //need to sync created resources to ensure any accrued progress is correct
        SingletonBehaviour<ResourceUpdateController>.Instance.SyncCreatedResources(data =>
        {
            HeroManager.TierHero(heroType, expectedTier, usePoints, purchaseData =>
            {
                ActivityIndicatorController.StopActivityIndicator(requestingController);
                if (onSuccess != null)
                {
                    onSuccess();
                }
            }, KrakenUtility.GetDefaultFailureCallback(requestingController));
        }, KrakenUtility.GetDefaultFailureCallback(requestingController));
    }

    /***
     * Buy the given type of tier-up speedup for a hero.
     * @param requestingController
     * @param tracker The hero tier timer tracker to buy the speedup for
     * @param continueCallback Optional callback for indicating whether to continue the speedup operation
     */
    public static void HeroTierSpeedup(GameObject requestingController, HeroTierTimerTracker tracker, OperationContinueCallback continueCallback = null)
    {
        // The tracker model is cast to HeroTierTimer. The hero is looked up from the timer's own
        // heroType, not from the caller.
        HeroTierTimer tierTimer = (HeroTierTimer)tracker.Model;
        UserHero userHero;
        if (tierTimer != null && HeroStore.Instance.userHeroes.TryGetValue(tierTimer.heroType, out userHero) && userHero != null)
        {
            // The label uses the rank name even for a tier speedup, and falls back to a fixed
            // string when rank data is missing.
            string heroType = userHero.HeroRank != null ? userHero.HeroRank.name : "Unknown Hero";
            string message = string.Format("Finish ranking up {0} tier {1}", heroType, tierTimer.expectedValue);
            
            OperationContinueCallback purchaseTierSpeedup = delegate()
            {
                // Toast blocks for HeroTieredUp are opened before the purchase, and the same types
                // are passed to both the success and failure callbacks so they can close them.
                ToastType[] toastTypes = new ToastType[] { ToastType.HeroTieredUp };
                BeginToastBlocks(toastTypes);

                HeroManager.BuyTierSpeedup(tierTimer.heroType, tierTimer.expectedValue,
                    PointsOperationSuccessRemoteCallback(requestingController, continueCallback, "hero_tier", toastTypes), OperationFailureRemoteCallback(requestingController, null, toastTypes));
            };

            ConfirmPoints(requestingController, tracker.GetSpeedupCost(), "Speed Up", message, purchaseTierSpeedup);
        }
        else
        {
            KrakenScreenController.Instance.ShowAlertModal("Missing Hero or Timer", "The hero rank timer or hero you are speeding up is missing!");
        }
    }

    /***
     * Buy the given type of tier-up speedup for a hero using tokens.
     * @param requestingController
     * @param tracker The hero tier timer tracker to buy the speedup for
     * @param itemId The item id of the tokens to use
     * @param amount The amount of tokens to use
     * @param continueCallback Optional callback for indicating whether to continue the speedup operation
     */
    public static void HeroTierSpeedupToken(GameObject requestingController, HeroTierTimerTracker tracker, int itemId, int amount, OperationContinueCallback continueCallback = null)
    {
        // A timer that is already cleaned has nothing left to speed up, so the request is skipped
        // silently, without the indicator or toast blocks.
        if (tracker.State != TimerState.STATE_CLEANED)
        {
            ActivityIndicatorController.StartActivityIndicator(requestingController);
            ToastType[] toastTypes = new ToastType[] { ToastType.HeroTieredUp };
            BeginToastBlocks(toastTypes);

            HeroManager.SpeedupTierUpWithTokens(tracker.Model.heroType, tracker.Model.expectedValue, itemId, amount,
                PointsOperationSuccessRemoteCallback(requestingController, continueCallback, "hero_tier", toastTypes), OperationFailureRemoteCallback(requestingController, null, toastTypes));
        }
    }

    /***
     * Spend some number of shards to hatch a heroType
     * @param requestingController The requesting controller
     * @param heroType The hero type to hatch
     * @param onComplete The optional completion callback
     * @param onFailure The optional failure callback
     */
    public static void HeroHireStart(GameObject requestingController, int heroType, ObserverCallback onComplete = null, Action<JObject, string> onFailure = null)
    {
        // Every local validation failure shows an alert and also reports to onFailure with null
        // data, so callers can tell that the hatch did not start.
        Action<string, string> displayPopupError = delegate(string title, string errorMessage)
        {
            KrakenScreenController.Instance.ShowAlertModal(title, errorMessage);
            if (onFailure != null)
            {
                onFailure(null, errorMessage);
            }
        };

        UserHero theHero;
        if (!HeroStore.Instance.userHeroes.TryGetValue(heroType, out theHero) || theHero == null)
        {
            displayPopupError("Cannot Hatch", string.Format("Unknown Hero Type {0}", heroType));
            return;
        }

        if (theHero.active)
        {
            displayPopupError("Cannot Hatch", string.Format("Dragon is already hatched! {0}", heroType));
            return;
        }

        // A hatchable hero must still hold the default state: not hired, no tier, and the base
        // level. Any progress data means it was already hatched.
        if (theHero.heroRank != (int)BaseHeroRankType.NOT_HIRED || theHero.heroTier != (int)BaseHeroTierType.NONE || theHero.level != (int)BaseHeroLevelType.TIER_ONE)
        {
            displayPopupError("Cannot Hatch", string.Format("Dragon already has rank/tier/level data {0} : {1}/{2}/{3}", heroType, theHero.heroRank, theHero.heroTier, theHero.level));
            return;
        }

        Dictionary<int, HeroRank> allHeroRanksForType;
        if (!TechTreeStore.Instance.techTree.heroRanks.TryGetValue(heroType, out allHeroRanksForType) || allHeroRanksForType == null)
        {
            Logging.LogError("HeroService: Unknown hero type {0}.", heroType);
            string message = string.Format("Unknown hero type {0}. Please restart the game!", heroType);
            // The onFailure callback runs from the restart prompt's callback, so it fires after
            // that prompt is handled rather than straight away.
            KrakenUtility.PromptToRestartGame(string.Format("hero_rank_missing_{0}", heroType), message, "Cannot Hatch", delegate()
            {
                if (onFailure != null)
                {
                    onFailure(null, message);
                }
            });
            return;
        }

        HeroRank nextRankDetails;
        // The shard requirement for hatching comes from the rank ONE entry of this hero type.
        if (!allHeroRanksForType.TryGetValue((int)BaseHeroRankType.ONE, out nextRankDetails) || nextRankDetails == null)
        {
            Logging.LogError("HeroService: Unknown hero type {0} hero rank {1}.", heroType, (int)BaseHeroRankType.ONE);
            string message = string.Format("Unknown hero type {0} rank {1}. Please restart the game!", heroType, (int)BaseHeroRankType.ONE);
            KrakenUtility.PromptToRestartGame(string.Format("hero_rank_missing_{0}_{1}", heroType, (int)BaseHeroRankType.ONE), message, "Cannot Hatch", delegate()
            {
                if (onFailure != null)
                {
                    onFailure(null, message);
                }
            });
            return;
        }

        if (theHero.shards < nextRankDetails.shardsRequired)
        {
            displayPopupError("Cannot Hatch", string.Format("Not enough Shards to Hatch! {0} : {1}", heroType, theHero.shards));
            return;
        }

        SendHeroHireCall(requestingController, heroType, onComplete, onFailure);
    }

    /***
     * Helper method to request hatching a hero.
     * @param requestingController The requesting controller
     * @param heroType The hero type to hatch
     * @param onComplete The optional completion callback
     * @param onFailure The optional failure callback
     */
    public static void SendHeroHireCall(GameObject requestingController, int heroType, ObserverCallback onComplete = null, Action<JObject, string> onFailure = null)
    {
        ActivityIndicatorController.StartActivityIndicator(requestingController);

        HeroManager.HireHero(heroType, 
            KrakenUtility.GetDefaultSuccessCallback(requestingController, delegate(JObject data)
            {
                AudioController.Instance.PlayInterfaceHeroHireStarted();

                if (onComplete != null)
                {
                    onComplete();
                }
            }), KrakenUtility.GetDefaultFailureCallback(requestingController, onFailure), true);
    }

    /***
     * Spend points to rank up a hero.
     * @param requestingController The requesting controller
     * @param heroType The hero type to rank up
     * @param expectedRank The expected rank to confirm the request
     */
    public static void HeroRankStart(GameObject requestingController, int heroType, int expectedRank)
    {
        HeroRank nextRank;

        UserHero userHero;
        if (!HeroStore.Instance.userHeroes.TryGetValue(heroType, out userHero) || userHero == null || !userHero.active)
        {
            KrakenScreenController.Instance.ShowAlertModal("Cannot rank up", string.Format("Unknown Hero Type {0}", heroType));
            return;
        }

        // expectedRank must be exactly the current rank plus one, which guards against duplicate
        // or stale rank-up requests.
        if (userHero.heroRank + 1 != expectedRank)
        {
            KrakenScreenController.Instance.ShowAlertModal("Cannot rank up", string.Format("Incorrect Rank Requested {0} : {1}", heroType, expectedRank));
            return;
        }

        Dictionary<int, HeroRank> allHeroRanksForType;
        if (!TechTreeStore.Instance.techTree.heroRanks.TryGetValue(heroType, out allHeroRanksForType) || allHeroRanksForType == null)
        {
            Logging.LogError("HeroService: Unknown hero type {0}.", heroType);
            KrakenUtility.PromptToRestartGame(string.Format("hero_rank_missing_{0}", heroType),
                string.Format("Unknown hero type {0}. Please restart the game!", heroType), "Whoops!");
            return;
        }

        if (!allHeroRanksForType.TryGetValue(expectedRank, out nextRank) || nextRank == null)
        {
            KrakenScreenController.Instance.ShowAlertModal("Cannot rank up", string.Format("Missing hero rank model {0} : {1}", heroType, expectedRank));
            Logging.LogError("HeroService: Unknown hero type {0} hero rank {1}.", heroType, expectedRank);
            KrakenUtility.PromptToRestartGame(string.Format("hero_rank_missing_{0}_{1}", heroType, expectedRank),
                string.Format("Unknown hero type {0} rank {1}. Please restart the game!", heroType, expectedRank), "Whoops!");
            return;
        }

        // CanRankUp governs the shard requirement. It is checked only after the rank model has
        // been confirmed to exist.
        if (!userHero.CanRankUp())
        {
            KrakenScreenController.Instance.ShowAlertModal("Cannot rank up", string.Format("Not enough Shards {0}", heroType));
            return;
        }

        // This mirrors the tier-up flow: costs are adjusted by the HERO_PROGRESS_COST attribute,
        // then resources and points are confirmed in order before the request is sent.
        OperationContinueCallback startRankUp = delegate()
        {
            AttributeStore attributeStore = AttributeStore.Instance;
            float goldCost = attributeStore.Query(AttributeType.HERO_PROGRESS_COST, nextRank.costRes1);
            float foodCost = attributeStore.Query(AttributeType.HERO_PROGRESS_COST, nextRank.costRes2);
            float ironCost = attributeStore.Query(AttributeType.HERO_PROGRESS_COST, nextRank.costRes3);
            float gemCost = attributeStore.Query(AttributeType.HERO_PROGRESS_COST, nextRank.costRes4);
            
            //confirm resource cost
            ConfirmResources(requestingController, goldCost, foodCost, ironCost, gemCost, delegate()
            {
                //confirm point cost
                ConfirmPoints(requestingController, nextRank.costPoints, "Buy", string.Format("Complete {0} purchase?", nextRank.name),
                    delegate()
                    {
                        SendHeroRankCall(requestingController, heroType, expectedRank, true);
                    });
            });
        };

   
        // This shares the single progress slot with tier-up. A running tier or rank timer must be
        // sped up before a rank-up can start.
        if (!HeroStore.Instance.IsProgressTimerRunning())
        {
            startRankUp();
        }
        else
        {
            int heroTierType = HeroStore.Instance.GetTierTimerHeroType();
            if (heroTierType > 0)
            {
                HeroTierTimerTracker tracker = (HeroTierTimerTracker) SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.HERO_TIER, heroTierType);
                StoreService.SpeedupStoreLink(tracker, true, delegate()
                {
                    InventoryService.HeroTierUpSpeedupLink(tracker);
                }, delegate()
                {
                    HeroTierSpeedup(requestingController, tracker, startRankUp);
                });
            }
            else
            {
                int heroRankType = HeroStore.Instance.GetRankTimerHeroType();
                if (heroRankType > 0)
                {
                    HeroRankTimerTracker tracker = (HeroRankTimerTracker)SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.HERO_RANK, heroRankType);
                    StoreService.SpeedupStoreLink(tracker, false, delegate()
                    {
                        HeroRankSpeedup(requestingController, tracker, startRankUp);
                    }, delegate()
                    {
                        HeroRankSpeedup(requestingController, tracker, startRankUp);
                    });
                }
                else
                {
                    KrakenScreenController.Instance.ShowAlertModal("Cannot rank up", "Another dragon is already powering up!");
                }
            }
        }   
    }

    /***
     * Helper method to start sending a dragon rank-up request.
     * @param requestingController The requesting controller
     * @param heroType The hero type to rank up
     * @param expectedRank The expected rank to confirm the request
     * @param usePoints Specifies whether rank-up will be paid in points
     */
    private static void SendHeroRankCall(GameObject requestingController, int heroType, int expectedRank, bool usePoints)
    {
        ActivityIndicatorController.StartActivityIndicator(requestingController);

        //need to sync created resources to ensure any accrued progress is correct
        SingletonBehaviour<ResourceUpdateController>.Instance.SyncCreatedResources(
            data =>
            {
                HeroManager.RankHero(heroType, expectedRank, usePoints,
                    rankData =>
                    {
                        ActivityIndicatorController.StopActivityIndicator(requestingController);
                    }, KrakenUtility.GetDefaultFailureCallback(requestingController));
            }, KrakenUtility.GetDefaultFailureCallback(requestingController));
    }

    /***
     * Buy the given type of rank-up speedup for a hero.
     * @param requestingController
     * @param tracker The hero rank timer tracker to buy the speedup for
     * @param continueCallback Optional callback for indicating whether to continue the speedup operation
     */
    public static void HeroRankSpeedup(GameObject requestingController, HeroRankTimerTracker tracker, OperationContinueCallback continueCallback = null)
    {
        HeroRankTimer rankTimer = (HeroRankTimer) tracker.Model;
        UserHero userHero = null;
        if (rankTimer != null && HeroStore.Instance.userHeroes.TryGetValue(rankTimer.heroType, out userHero) && userHero != null)
        {
            string heroType = userHero.HeroRank != null ? userHero.HeroRank.name : "Unknown Hero";
            string message = string.Format("Finish ranking up {0} rank {1}", heroType, rankTimer.expectedValue);
            
            OperationContinueCallback purchaseRankSpeedup = delegate()
            {
                // The rank speedup uses the default failure callback and no toast blocks, unlike
                // the tier speedup.
                HeroManager.BuyRankSpeedup(rankTimer.heroType, rankTimer.expectedValue,
                    PointsOperationSuccessRemoteCallback(requestingController, continueCallback, "hero_rank"),
                    KrakenUtility.GetDefaultFailureCallback(requestingController));
            };

            // The speedup price comes from the tracker at confirmation time, so it reflects the
            // time remaining then.
            ConfirmPoints(requestingController, tracker.GetSpeedupCost(), "Speed Up", message, purchaseRankSpeedup);
        }
        else
        {
            KrakenScreenController.Instance.ShowAlertModal("Missing Hero Rank Timer", "The hero rank timer you are speeding up is missing!");
        }
    }
}
