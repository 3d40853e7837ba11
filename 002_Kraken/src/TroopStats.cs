/*
 * Holds a troop's display text and base combat values, and adds up ability values from a
 * string-keyed map. GetAbility builds a suffix from the attribute and modifier, sums the values
 * stored under each connected context name plus that suffix, then adds a biome entry when a biome
 * is given. HasAbility is true when the affix or the bonus total is above zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TroopStats
{
	public string name;
	public string description;
	public string displayedAsset;

	public long attack;
	public long defence;
	public float load;
	public float marchSpeed;

	public Dictionary<string, object> abilities;

	private float GetContextAbility(string suffix, AttributeContext context)
	{
		float total = 0;
		if (abilities != null)
		{
			var contexts = context.GetConnectedValues();
			foreach (var con in contexts)
			{
				// Example: a context value "Land" with suffix "attack_bonus" reads the key
				// "landattack_bonus"; a missing key adds nothing and a null map gives 0.
				var key = con.GetStringValue().ToLower() + suffix;
				object value = 0f;
				if (abilities.TryGetValue(key, out value))
				{
					total += (long)value;
				}
			}
		}
		return total;
	}

	private float GetBiomeAbility(string suffix, int biome)
	{
		float total = 0;
		if (abilities != null)
		{
			// Example: biome 3 with suffix "attack_bonus" reads "biome3_attack_bonus"; unlike the
			// context keys, an underscore joins the parts.
			var key = "biome" + biome + "_" + suffix;
			object value = 0f;
			if (abilities.TryGetValue(key, out value))
			{
				total += (long)value;
			}
		}
		return total;
	}

	public bool HasAbility(AttributeType attribute, AttributeContext context, int? biome)
	{
		return GetAbility(attribute, context, AttributeModifier.AFFIX, biome) > 0f || GetAbility(attribute, context, AttributeModifier.BONUS, biome) > 0f;
	}

	public float GetAbility(AttributeType attribute, AttributeContext context, AttributeModifier modifier, int? biome)
	{
		string suffix = string.Empty;

		if (attribute == AttributeType.ATTACK)
		{
			suffix = "attack";
		}
		else if (attribute == AttributeType.DEFENCE)
		{
			suffix = "defence";
		}
		else if (attribute == AttributeType.LOAD)
		{
			suffix = "load";
		}
		else if (attribute == AttributeType.MARCH_SPEED)
		{
			suffix = "march_speed";
		}

		// Other modifiers leave the bare attribute suffix, and an attribute outside the four
		// checked above leaves the suffix empty.
		if (modifier == AttributeModifier.AFFIX)
		{
			suffix += "_affix";
		}

		if (modifier == AttributeModifier.BONUS)
		{
			suffix += "_bonus";
		}

		var ability = GetContextAbility(suffix, context);

		if (biome != null)
		{
			ability += GetBiomeAbility(suffix, biome.GetValueOrDefault());
		}
		return ability;
	}
}
