using System;

/// <summary>
/// A biome together with the art variation used for it, read from a map key such as "forest_2"
/// (biome name, then an optional variation number after "_").
/// </summary>
[Serializable]
public struct RealmMapBiomeVariation
{
	public RealmMapBiome biome;
	public int variation;

	public RealmMapBiomeVariation(RealmMapBiome biome, int variation)
	{
		this.biome = biome;
		this.variation = variation;
	}

	/// <summary>
	/// An empty or unknown biome name gives Unknown; a missing or unreadable variation gives 0.
	/// </summary>
	public static RealmMapBiomeVariation FromKey(string key)
	{
		var result = new RealmMapBiomeVariation(RealmMapBiome.Unknown, 0);
		if (string.IsNullOrEmpty(key))
		{
			return result;
		}

		var parts = key.Split('_');
		RealmMapBiome biome;
		if (Enum.TryParse(parts[0], true, out biome) && Enum.IsDefined(typeof(RealmMapBiome), biome))
		{
			result.biome = biome;
		}

		int variation;
		if (parts.Length > 1 && int.TryParse(parts[1], out variation))
		{
			result.variation = variation;
		}

		return result;
	}

	public override string ToString()
	{
		return variation == 0 ? biome.ToString() : string.Format("{0}_{1}", biome, variation);
	}
}
