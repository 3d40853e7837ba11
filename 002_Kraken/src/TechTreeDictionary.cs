using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A view of one tech tree table keyed by id. It wraps the table without copying it, so it always
/// shows the current tech tree; a table converts to it implicitly.
/// </summary>
public class TechTreeDictionary<TKey, TValue> : IDictionary<TKey, TValue>
{
	readonly IDictionary<TKey, TValue> table;

	/// <summary>
	/// A view of the given table; null gives an empty one.
	/// </summary>
	public TechTreeDictionary(IDictionary<TKey, TValue> table)
	{
		this.table = table ?? new Dictionary<TKey, TValue>();
	}

	public static implicit operator TechTreeDictionary<TKey, TValue>(Dictionary<TKey, TValue> table)
	{
		return table == null ? null : new TechTreeDictionary<TKey, TValue>(table);
	}

	public TValue this[TKey key]
	{
		get { return table[key]; }
		set { table[key] = value; }
	}

	public ICollection<TKey> Keys
	{
		get { return table.Keys; }
	}

	public ICollection<TValue> Values
	{
		get { return table.Values; }
	}

	public int Count
	{
		get { return table.Count; }
	}

	public bool IsReadOnly
	{
		get { return table.IsReadOnly; }
	}

	public void Add(TKey key, TValue value)
	{
		table.Add(key, value);
	}

	public void Add(KeyValuePair<TKey, TValue> item)
	{
		table.Add(item);
	}

	public void Clear()
	{
		table.Clear();
	}

	public bool Contains(KeyValuePair<TKey, TValue> item)
	{
		return table.Contains(item);
	}

	public bool ContainsKey(TKey key)
	{
		return table.ContainsKey(key);
	}

	public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
	{
		table.CopyTo(array, arrayIndex);
	}

	public bool Remove(TKey key)
	{
		return table.Remove(key);
	}

	public bool Remove(KeyValuePair<TKey, TValue> item)
	{
		return table.Remove(item);
	}

	public bool TryGetValue(TKey key, out TValue value)
	{
		return table.TryGetValue(key, out value);
	}

	public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
	{
		return table.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return table.GetEnumerator();
	}
}
