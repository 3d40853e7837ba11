using System;
using System.Collections.Generic;

/// <summary>
/// Lookups that give a fallback instead of throwing for a missing key, usable from every file (the
/// class is in the global namespace, so its methods are found before imported ones such as the
/// core library's).
/// </summary>
public static class DictionaryExtension
{
    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
    {
        return GetValueOrDefault(dictionary, key, default(TValue));
    }

    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
    {
        TValue value;
        if (dictionary != null && key != null && dictionary.TryGetValue(key, out value))
        {
            return value;
        }
        return defaultValue;
    }

    /// <summary>
    /// The value of the key, or null (default) when the key is absent; with logMissing an absent
    /// key is logged as a warning.
    /// </summary>
    public static TValue GetValueOrNull<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, bool logMissing = false)
    {
        TValue value;
        if (dictionary != null && key != null && dictionary.TryGetValue(key, out value))
        {
            return value;
        }
        if (logMissing)
        {
            JALMELIO.Utility.Logging.LogWarning("No {0} for key {1}", typeof(TValue).Name, key);
        }
        return default(TValue);
    }

    /// <summary>
    /// As GetValueOrNull, for tables of objects.
    /// </summary>
    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, bool logMissing) where TValue : class
    {
        return GetValueOrNull(dictionary, key, logMissing);
    }

    /// <summary>
    /// Copies every pair of other into dictionary, overwriting equal keys. A null other changes
    /// nothing.
    /// </summary>
    public static void Merge<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> other)
    {
        if (other == null)
        {
            return;
        }
        foreach (var pair in other)
        {
            dictionary[pair.Key] = pair.Value;
        }
    }

    /// <summary>
    /// The pairs as a new list, in the dictionary's enumeration order.
    /// </summary>
    public static List<KeyValuePair<TKey, TValue>> ToList<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
    {
        return new List<KeyValuePair<TKey, TValue>>(dictionary);
    }

    /// <summary>
    /// Removes every pair the predicate matches and returns the removed pairs.
    /// </summary>
    public static List<KeyValuePair<TKey, TValue>> Remove<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> predicate)
    {
        var removed = new List<KeyValuePair<TKey, TValue>>();
        foreach (var pair in dictionary)
        {
            if (predicate(pair))
            {
                removed.Add(pair);
            }
        }
        foreach (var pair in removed)
        {
            dictionary.Remove(pair.Key);
        }
        return removed;
    }
}
