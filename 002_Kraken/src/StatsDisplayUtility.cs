/*
 * Turns attribute dictionaries into AttributeStatDatum entries on a StatsDisplay. When no key
 * filter is given, both methods collect every key that has a nonzero value in either dictionary,
 * using one shared static set. Neither method calls OnDataSetChanged, so the caller must refresh
 * the display afterward.
 */
using System.Collections.Generic;
using JALMELIO.Extension;
using UnityEngine;

public class StatsDisplayUtility
{
    /// <summary>
    /// Shared scratch set used by both methods and cleared before each filter is built.
    /// </summary>
    private static HashSet<string> keyFilterHash = new HashSet<string>();

    //Display List of Global Attribute (ex. Warrior_Attack)
    public static void DisplayGlobalAttributes(StatsDisplay statsDisplay, Dictionary<string, float> currentStats, Dictionary<string, float> targetStats, List<string> keyFilter = null)
    {
        if (keyFilter == null)
        {
            keyFilterHash.Clear();

            if (currentStats != null)
            {
                foreach (var kv in currentStats)
				{
					if(kv.Value != 0.0f)
	                    keyFilterHash.Add(kv.Key);
				}
            }

            if (targetStats != null)
            {
                foreach (var kv in targetStats)
				{
					if(kv.Value != 0.0f)
	                    keyFilterHash.Add(kv.Key);
				}
            }

            keyFilter = new List<string>(keyFilterHash);
        }


        int count = keyFilter.Count;
        for (int x = 0; x < count; x++)
        {
            string key = keyFilter[x];

            // The global version shows the store's current value against a projected one: the
            // store value minus currentStats plus targetStats. Example: store 50, current 10 and
            // target 15 give 50 and 55.
            float v = Singleton<AttributeStore>.Instance.GetValueForDatabaseKey(key);
            float c = (Singleton<AttributeStore>.Instance.GetValueForDatabaseKey(key) - currentStats.GetValueOrDefault(key) + targetStats.GetValueOrDefault(key));

            statsDisplay.AddData(key, new AttributeStatDatum(key, v, c));
        }
    }

    //Display List of Attribute (ex. Warrior_Attack)
    public static void DisplayAttributes(StatsDisplay statsDisplay, Dictionary<string, float> currentStats, Dictionary<string, float> targetStats, List<string> keyFilter = null)
    {
        if (keyFilter == null)
        {
            keyFilterHash.Clear();

            if (currentStats != null)
            {
                foreach (var kv in currentStats)
                {
					if (kv.Value != 0.0f)
						keyFilterHash.Add(kv.Key);
				}
            }

            if (targetStats != null)
            {
                foreach (var kv in targetStats)
				{
					if (kv.Value != 0.0f)
	                    keyFilterHash.Add(kv.Key);
				}
            }

            keyFilter = new List<string>(keyFilterHash);
        }

        foreach (string k in keyFilter)
        {
            // Here the two dictionaries are shown directly, and a missing key reads as the
            // default.
            statsDisplay.AddData(k, new AttributeStatDatum(k, currentStats.GetValueOrDefault(k), targetStats.GetValueOrDefault(k)));
        }
    }
}
