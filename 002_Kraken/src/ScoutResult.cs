/*
 * Holds the outcome of scouting a site: the target, its stats, and its troop and hero lists. Troop
 * totals and sorting are computed lazily on first read and then cached in private fields, so the
 * lists should be complete before any of those properties is read. ScoutResultShallow carries only
 * the identifying part.
 */
using System;
using System.Collections.Generic;

public class ScoutResult
{
    public int scoutInstanceId;
    public SiteType targetType;
    public int targetId;
    public string targetName;
    public int? targetGroupId;
    public string targetGroupName;
    public int x;
    public int y;

    public ulong power;
    public ulong attack;
    public ulong defence;
    public float rock;
    public float paper;
    public float scissors;
    public int allyCount;
    public int heroAttackMultiplier;
    public int allyAttackMultiplier;

    public int res1;
    public int res2;
    public int res3;
    public int res4;

    public List<ScoutTroop> troops;
    public List<ScoutHero> heroes;

    public bool viewed;
    public int timestamp;

    /// <summary>
    /// -1 marks the total as not yet computed. After the first read the value is kept even if
    /// troops changes.
    /// </summary>
    long _targetTroopTotal = -1;
    long _reinforcerTroopTotal = -1;

    bool sorted = false;

    public long targetTroopTotal
    {
        get
        {
            if (_targetTroopTotal < 0)
            {
                _targetTroopTotal = 0;
                foreach (ScoutTroop troop in troops)
                {
                    _targetTroopTotal += troop.amount;
                }
            }
            return _targetTroopTotal;
        }
    }

    public long reinforcerTroopTotal
    {
        get
        {
            // Always zero, so totalCount equals the target's own troop total.
            return 0;
        }
    }

    public long totalCount
    {
        get
        {
            return targetTroopTotal;
        }
    }
    
    public List<ScoutTroop> sortedTroops
    {
        get
        {
            // Either sorted property sorts both lists in place, once, on first use.
            if (!sorted)
            {
                Sort();
            }
            return troops;
        }
    }

    public List<ScoutHero> sortedHeroes
    {
        get
        {
            if (!sorted)
            {
                Sort();
            }
            return heroes;
        }
    }

    /// <summary>
    /// Troops go by amount descending, with equal amounts ordered by troopId ascending; heroes go
    /// by level descending. Example: amounts 5 (id 3), 9 (id 1), 5 (id 2) sort as 9, then ids 2 and
    /// 3.
    /// </summary>
    private void Sort()
    {
        Comparison<ScoutTroop> ttc = delegate(ScoutTroop t1, ScoutTroop t2) {
            if (t1.amount == t2.amount)
            {
                return t1.troopId.CompareTo(t2.troopId);
            }
            else
            {
                return -t1.amount.CompareTo(t2.amount);
            }
        };
        troops.Sort(ttc);

        Comparison<ScoutHero> hs = delegate(ScoutHero h1, ScoutHero h2) {
            return -h1.level.CompareTo(h2.level);
        };
        heroes.Sort(hs);
        sorted = true;
    }

    public bool hasDefence
    {
        // True when the target has at least one troop.
        get { return targetTroopTotal > 0; }
    }
}

public class ScoutTroop
{
    public int troopId;
    public int level;
    public long amount;
    public long garrisonedAmount;

    public long attack;
    public long defence;
    public long load;

    public TroopItem AsTroopItem()
    {
        return new TroopItem(troopId, level, (ulong) amount);
    }

    public float AttackStats
    {
        // Per-unit value computed in double arithmetic; an amount of zero yields infinity or NaN
        // rather than an exception.
        get { return (float) (attack * 1.0 / amount); }
    }

    public float DefenceStats
    {
        get { return (float) (defence * 1.0 / amount); }
    }

    public float LoadStats
    {
        get { return (float) (load * 1.0 / amount); }
    }
}

public class ScoutHero
{
    public int heroType;
    public int heroTier;
    public int heroRank;
    public int level;
    public bool inCity;
    public bool defending;

    public HeroItem AsHeroItem()
    {
        return new HeroItem(heroType, heroTier, heroRank, level);
    }
}

public class ScoutResultShallow
{
    public int scoutInstanceId;
    public SiteType targetType;
    public int targetId;
    public string targetName;
    public int? targetGroupId;
    public string targetGroupName;
    public int x;
    public int y;
}
