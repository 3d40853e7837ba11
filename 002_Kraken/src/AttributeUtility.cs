/// <summary>
/// The attribute arithmetic as the game's global code names it; the maths lives in
/// Kraken.Data.AttributeUtility.
/// </summary>
public static class AttributeUtility
{
	public static readonly float DATA_PERCENTAGE_BASE = Kraken.Data.AttributeUtility.DATA_PERCENTAGE_BASE;

	public static float ApplyBonus(float baseValue, float addition = 0, float bonus = 0, float affix = 0, bool bonusOnly = false)
	{
		return Kraken.Data.AttributeUtility.ApplyBonus(baseValue, addition, bonus, affix, bonusOnly);
	}

	public static float ApplyBoost(float baseValue, float boost = 0, bool boostOnly = false)
	{
		return Kraken.Data.AttributeUtility.ApplyBoost(baseValue, boost, boostOnly);
	}
}
