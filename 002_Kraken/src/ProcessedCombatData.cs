/*
 * Turns one Combat record into summary data for a report seen by the user whose id is given. The
 * constructor seeds the four resource tallies and then runs ProcessCombat once. ProcessCombat
 * feeds each participant through ProcessParticipant to fill the attacker or defender side
 * collection, then builds and orders the timeline. Finally it splits loot into the viewer's gains
 * or the defending city's losses. The fields are readonly references whose contents are filled
 * only during construction.
 */
using System.Collections.Generic;
using JALMELIO.Extension;
using UnityEngine;

public class ProcessedCombatData
{
    public readonly CombatSideCollection attacker;
    public readonly CombatSideCollection defender;
    public readonly List<CombatTimelineEvent> timelineEvents;
    public readonly Dictionary<ResourceType, int> defenderResources;
    public readonly Dictionary<ResourceType, int> defenderDestroyedResources;
    public readonly Dictionary<ResourceType, int> userResources;
    public readonly Dictionary<ResourceType, int> userAllyBonusResources;
    public readonly List<CombatLoot> userRewards;
    /// <summary>
    /// Survived troops summed over both sides, keyed by troop key; ProcessParticipant adds to it.
    /// </summary>
    public readonly Dictionary<int, long> allCurrentTroops;

    /// <summary>
    /// The side the viewing user fought on. It is set during ProcessCombat, where a matching
    /// participant overrides the attacker or defender id check.
    /// </summary>
    public CombatSide userSide { get; private set; }

    public ProcessedCombatData(Combat combat, int userId)
    {
        attacker = new CombatSideCollection();
        defender = new CombatSideCollection();
        timelineEvents = new List<CombatTimelineEvent>();
        // Seeded with zero for the four resource types so the loot step can use += and -= on them
        // directly. Loot reward ids must map to one of these four types, since compound assignment
        // on a missing key throws.
        defenderResources = new Dictionary<ResourceType, int>(new ResourceTypeEqualityComparer())
        {
            {ResourceType.GOLD, 0},
            {ResourceType.FOOD, 0},
            {ResourceType.STONE, 0},
            {ResourceType.VILLAGER, 0}
        };

        defenderDestroyedResources = new Dictionary<ResourceType, int>(new ResourceTypeEqualityComparer())
        {
            {ResourceType.GOLD, 0},
            {ResourceType.FOOD, 0},
            {ResourceType.STONE, 0},
            {ResourceType.VILLAGER, 0}
        };

        userResources = new Dictionary<ResourceType, int>(new ResourceTypeEqualityComparer())
        {
            {ResourceType.GOLD, 0},
            {ResourceType.FOOD, 0},
            {ResourceType.STONE, 0},
            {ResourceType.VILLAGER, 0}
        };

        userAllyBonusResources = new Dictionary<ResourceType, int>(new ResourceTypeEqualityComparer())
        {
            {ResourceType.GOLD, 0},
            {ResourceType.FOOD, 0},
            {ResourceType.STONE, 0},
            {ResourceType.VILLAGER, 0}
        };

        userRewards = new List<CombatLoot>();
        allCurrentTroops = new Dictionary<int, long>();

        // Runs after every collection above exists, because processing writes into all of them.
        ProcessCombat(combat, userId);
    }

    private void ProcessCombat(Combat combat, int userId)
    {
        // First guess at the user's side from the combat header, made only when the attacker is a
        // user city; the participant loop below can replace it.
        if (combat.attackerType == SiteType.USER_CITY)
        {
            if (combat.attackerId == userId)
            {
                userSide = CombatSide.ATTACKER;
            }
            else if (combat.defenderId == userId)
            {
                userSide = CombatSide.DEFENDER;
            }
        }

        // Each participant is added into its side's collections, then its engage and withdraw
        // times, when present, become timeline events. Any side other than ATTACKER is treated as
        // defender.
        foreach (var participant in combat.participants)
        {
            if (participant.side == CombatSide.ATTACKER)
            {
                ProcessParticipant(combat.attackerType, combat.attackerId, combat.startTime, attacker, participant, userId);
                attacker.participants.Add(participant);
            }
            else
            {
                ProcessParticipant(combat.defenderType, combat.defenderId, combat.startTime, defender, participant, userId);
                defender.participants.Add(participant);
            }
            if (participant.engageTime != null)
            {
                timelineEvents.Add(new CombatTimelineEvent(CombatTimelineEvent.Type.ENGAGE, participant, participant.engageTime.Value));
            }
            if (participant.withdrawTime != null)
            {
                timelineEvents.Add(new CombatTimelineEvent(CombatTimelineEvent.Type.WITHDRAW, participant, participant.withdrawTime.Value));
            }

            // A participant owned by the user's city sets userSide outright; if several match, the
            // last one in the list wins.
            if (participant.ownerType == SiteType.USER_CITY && participant.ownerId == userId)
            {
                userSide = participant.side;
            }
        }

        // If no initiator participant is found due to error on cloud, create a placeholder one.
        var pseudoInitiatorAttacker = attacker.initiatorParticipant;
        if (pseudoInitiatorAttacker == null)
        {
            pseudoInitiatorAttacker = new CombatParticipant();
            pseudoInitiatorAttacker.ownerType = combat.attackerType;
            pseudoInitiatorAttacker.ownerId = combat.attackerId;
            pseudoInitiatorAttacker.ownerName = combat.attackerName;
            pseudoInitiatorAttacker.ownerGroupId = combat.attackerGroupId;
            pseudoInitiatorAttacker.ownerGroupName = combat.attackerGroupName;
            pseudoInitiatorAttacker.side = CombatSide.ATTACKER;
        }

        var pseudoInitiatorDefender = defender.initiatorParticipant;
        if (pseudoInitiatorDefender == null)
        {
            pseudoInitiatorDefender = new CombatParticipant();
            pseudoInitiatorDefender.ownerType = combat.defenderType;
            pseudoInitiatorDefender.ownerId = combat.defenderId;
            pseudoInitiatorDefender.ownerName = combat.defenderName;
            pseudoInitiatorDefender.ownerGroupId = combat.defenderGroupId;
            pseudoInitiatorDefender.ownerGroupName = combat.defenderGroupName;
            pseudoInitiatorDefender.side = CombatSide.DEFENDER;
        }

        // Orders by timestamp. Ties on the same side go by owner name, and ties across sides put
        // the attacker first. Example: two events at the same time from defender B and attacker A
        // sort as A, then B.
        timelineEvents.Sort(
            (CombatTimelineEvent e1, CombatTimelineEvent e2) =>
            {
                if (e1.timestamp < e2.timestamp)
                {
                    return -1;
                }
                if (e1.timestamp > e2.timestamp)
                {
                    return 1;
                }
                if (e1.participant.side == e2.participant.side)
                {
                    return e1.participant.ownerName.CompareTo(e2.participant.ownerName);
                }
                if (e1.participant.side == CombatSide.ATTACKER)
                {
                    return -1;
                }
                return 1;
            });

        // Appended after the sort so the closing events always end the list. RESULT is credited to
        // the winning side's initiator, then a REVIVE follows for each side with garrisoned
        // troops, attacker before defender.
        timelineEvents.Add(new CombatTimelineEvent(CombatTimelineEvent.Type.RESULT, combat.attackerSuccess ? pseudoInitiatorAttacker : pseudoInitiatorDefender, combat.endTime));
        if (attacker.all.troopGarrisonedCount > 0) 
        {
            timelineEvents.Add(new CombatTimelineEvent(CombatTimelineEvent.Type.REVIVE, pseudoInitiatorAttacker, combat.endTime));
        }
        if (defender.all.troopGarrisonedCount > 0)
        {
            timelineEvents.Add(new CombatTimelineEvent(CombatTimelineEvent.Type.REVIVE, pseudoInitiatorDefender, combat.endTime));
        }


        // Sort participants based on location in timeline
        attacker.SortParticipants();
        defender.SortParticipants();

        // Calculate loot
        if (combat.loots != null)
        {
            // Loot lists are keyed by owner id. Losses are recorded for the defending user city
            // and gains for the viewing user; keys matching neither are skipped. When the viewer
            // is the defending city, only the loss branch runs.
            foreach (KeyValuePair<int, List<CombatLoot>> kvp in combat.loots)
            {
                if (combat.defenderType == SiteType.USER_CITY && combat.defenderId == kvp.Key)
                {
                    foreach (var loot in kvp.Value)
                    {
                        if (loot.rewardType == Reward.Type.RESOURCE)
                        {
                            // Losses are stored as negative totals; for example, 300 gold taken
                            // leaves defenderResources[GOLD] at -300.
                            defenderResources[(ResourceType) loot.rewardId] -= loot.amount;
                        }
                        else if (loot.rewardType == Reward.Type.UNLOOTABLE_RESOURCES) 
                        {
                            // Unlootable resources go to the destroyed tally instead, also as
                            // negatives.
                            defenderDestroyedResources[(ResourceType) loot.rewardId] -= loot.amount;
                        }
                    }
                }
                else if (kvp.Key == userId)
                {
                    // Ally resource bonus of the attacker side's viewing target, scaled by the
                    // data percentage base. It is read from the attacker side whichever side the
                    // user is on.
                    var bonusPercentage = attacker.viewingTarget.allyResourceBonus / AttributeUtility.DATA_PERCENTAGE_BASE;

                    foreach (var loot in kvp.Value)
                    {
                        if (loot.rewardType == Reward.Type.RESOURCE)
                        {
                            int boostedAmount = loot.amount;

                            // this must match CombatCalculator RewardController
                            if (combat.IsWorldPve)
                            {
                                // For world PvE the received amount is taken to include the ally
                                // bonus, so that bonus is divided back out and the result floored.
                                // Example: 1200 food with a bonus of 0.2 gives 1200 / 1.2 = 1000
                                // here, and the remaining 200 goes to the ally-bonus tally.
                                boostedAmount = Mathf.FloorToInt(boostedAmount / (1f + bonusPercentage));
                            }

                            userResources[(ResourceType) loot.rewardId] += boostedAmount;
                            // Outside world PvE the two amounts are equal, so the ally-bonus tally
                            // gains zero.
                            userAllyBonusResources[(ResourceType) loot.rewardId] += (loot.amount - boostedAmount);
                        }
                        else
                        {
                            // Any other reward type is kept as a whole item in userRewards rather
                            // than summed.
                            userRewards.Add(loot.Clone() as CombatLoot);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds one participant's numbers into its side's collections. A participant owned by the
    /// side's own owner goes into the initiator group. It becomes the side's initiatorParticipant
    /// only if it engaged at the combat start time; everyone else is a reinforcer. The all
    /// collection gets the same totals, and viewingTarget does too when the participant is the
    /// viewing user's city.
    /// </summary>
    private void ProcessParticipant(SiteType ownerType, int ownerId, int? startTime, CombatSideCollection sideCollection, CombatParticipant participant, int userId)
    {
        CombatParticipantCollection participantGroup = null;
        if (participant.ownerType == ownerType && participant.ownerId == ownerId)
        {
            if (participant.engageTime != null && participant.engageTime == startTime)
            {
                sideCollection.initiatorParticipant = participant;
            }
            participantGroup = sideCollection.initiator;
        }
        else
        {
            participantGroup = sideCollection.reinforcers;
        }

        var updateCollections = new List<CombatParticipantCollection> { participantGroup, sideCollection.all };
        if (participant.ownerType == SiteType.USER_CITY && participant.ownerId == userId)
        {
            updateCollections.Add(sideCollection.viewingTarget);
            // The label becomes "My Army" only when the owner id equals UserStore's game user id;
            // otherwise the owner's own name is kept.
            var ownerName = participant.ownerId == UserStore.Instance.gameUser.userId ? "My Army" : participant.ownerName;
            sideCollection.viewingTarget.ownerName = ownerName;
        }

        // Survivors count as withdrawn only when the participant has a withdraw time; otherwise
        // withdrew adds zero.
        long withdrewCount = participant.withdrawTime == null ? 0 : participant.troopSurvivedCount;

        foreach (var collection in updateCollections)
        {
            collection.troopSurvivedCount += participant.troopSurvivedCount;
            collection.troopInjuredCount += participant.troopInjuredCount;
            collection.troopKilledCount += participant.troopKilledCount;
            collection.troopGarrisonedCount += participant.troopGarrisonedCount;
            collection.troopWithdrewCount += withdrewCount;
            collection.participants.Add(participant);
        }

        if (participant.heroes != null)
        {
            foreach (var collection in updateCollections)
            {
                collection.heroCount += participant.heroes.Count;
            }
        }

        foreach (var collection in updateCollections)
        {
            collection.attackBase += participant.attackBase;
            collection.attackTotal += participant.attackTotal;
            collection.attackLoss += participant.attackLoss;

            // These statistics from the cloud will be updated for each combat turn
            // therefore we only need to read it once when the participant is initiating.
            if (participant.action == CombatAction.INITIATE)
            {
                collection.allyCount += participant.allyCount;
                collection.allyResourceBonus += participant.allyResourceBonus;
                collection.heroAttackMultiplier += participant.heroAttackMultiplier;
                collection.allyAttackMultiplier += participant.allyAttackMultiplier;
            }
        }

        // Each troop kind is split into four states. Survived is recorded net of garrisoned
        // because garrisoned troops have their own state; for example, 50 survived with 20
        // garrisoned gives SURVIVED 30 and GARRISONED 20.
        foreach (var key in participant.troops.Keys)
        {
            foreach (var collection in updateCollections)
            {
                collection.AddTroop(TroopState.INJURED, key, participant.troops[key].level, participant.troops[key].injuredAmount);
                collection.AddTroop(TroopState.KILLED, key, participant.troops[key].level, participant.troops[key].killedAmount);
                collection.AddTroop(TroopState.GARRISONED, key, participant.troops[key].level, participant.troops[key].garrisonedAmount);
                collection.AddTroop(TroopState.SURVIVED, key, participant.troops[key].level, participant.troops[key].survivedAmount - participant.troops[key].garrisonedAmount);
            }

            // Current troop totals use the full survived amount, garrisoned included, and
            // accumulate across participants; a kind with no survivors adds nothing.
            if (participant.troops[key].survivedAmount > 0)
            {
                sideCollection.currentTroops[key] = sideCollection.currentTroops.GetValueOrDefault(key, 0L) + participant.troops[key].survivedAmount;
                allCurrentTroops[key] = allCurrentTroops.GetValueOrDefault(key, 0L) + participant.troops[key].survivedAmount;
            }
        }
    }
}
