/*
 * Applies modifiers stored in units where 10000 means 100%. For example, ApplyBonus(100, bonus:
 * 5000, affix: 10) gives 100 × 1.5 + 10 = 160, or 60 with bonusOnly. A bonus at or below -10000
 * clamps the multiplier to 0. ApplyBoost divides, so a boost of 10000 halves the value.
 */
using UnityEngine;

namespace Kraken.Data
{
	public class AttributeUtility
	{
		public static readonly float DATA_PERCENTAGE_BASE = 10000.0f;
		public static float ApplyBonus(float baseValue, float addition = 0, float bonus = 0, float affix = 0, bool bonusOnly = false)
		{
			float resultingValue = (baseValue + addition) * Mathf.Max(0f, 1 + bonus / DATA_PERCENTAGE_BASE) + affix;

			if(bonusOnly) resultingValue -= baseValue;

			return resultingValue;
		}

		public static float ApplyBoost(float baseValue, float boost = 0, bool boostOnly = false)
		{
			float resultingValue = baseValue / (1 + boost / DATA_PERCENTAGE_BASE);

			if(boostOnly) resultingValue -= baseValue;

			return resultingValue;
		}
	}
}
