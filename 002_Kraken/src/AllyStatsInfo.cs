/// <summary>
/// The player's ally totals as the server sends them under "ally_stats_info": count and cost, the
/// resource bonus the allies give (against AttributeUtility.DATA_PERCENTAGE_BASE) and their summed
/// attack bonus per biome (1 to 8).
/// </summary>
public class AllyStatsInfo : BaseAllyStatsInfo
{
	public int resourceBonus;

	public int biome1AttackMultiplier;
	public int biome2AttackMultiplier;
	public int biome3AttackMultiplier;
	public int biome4AttackMultiplier;
	public int biome5AttackMultiplier;
	public int biome6AttackMultiplier;
	public int biome7AttackMultiplier;
	public int biome8AttackMultiplier;

	/// <summary>
	/// The attack bonus for a biome id; 0 outside 1 to 8.
	/// </summary>
	public int GetAttackMultiplier(int biome)
	{
		switch (biome)
		{
			case 1: return biome1AttackMultiplier;
			case 2: return biome2AttackMultiplier;
			case 3: return biome3AttackMultiplier;
			case 4: return biome4AttackMultiplier;
			case 5: return biome5AttackMultiplier;
			case 6: return biome6AttackMultiplier;
			case 7: return biome7AttackMultiplier;
			case 8: return biome8AttackMultiplier;
			default: return 0;
		}
	}

	public override bool Equals(object obj)
	{
		var other = obj as AllyStatsInfo;
		if (other == null || !base.Equals(obj))
		{
			return false;
		}
		if (resourceBonus != other.resourceBonus)
		{
			return false;
		}
		for (int biome = 1; biome <= 8; biome++)
		{
			if (GetAttackMultiplier(biome) != other.GetAttackMultiplier(biome))
			{
				return false;
			}
		}
		return true;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode() ^ resourceBonus.GetHashCode();
	}
}
