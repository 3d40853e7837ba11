/*
 * Defines world PvE data: PveDrop adds a chance, a variance and a killOnly flag to a reward, and
 * WorldPve adds level, defence, hitpoints and max attack ratio to the shared PvE base.
 */
using System;

[Serializable]
public class PveDrop : Reward {
  public int chance;
  public int variance;
  public bool killOnly;
}

[Serializable]
public class WorldPve : AbstractPve
{
  public int level;
  public long defence;
  public long hitpoints;
  public float maxAttackRatio;

  public AttributeType EnergyEfficiencyAttributeType {
    get {
      // isElite comes from the base type and picks the elite energy efficiency attribute.
      return isElite
        ? AttributeType.ATTRIBUTE_PVE_ENERGY_EFFICIENCY_ELITE_PERCENTILE
        : AttributeType.ATTRIBUTE_PVE_ENERGY_EFFICIENCY_PERCENTILE;
    }
  }
}
