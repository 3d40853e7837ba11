/*
 * Feeds stat entries to a CollectionView. Callers add or remove named data, then OnDataSetChanged
 * builds the sorted, filtered display list that the data-source methods read by index. Adding data
 * under a name that already exists cleans the old entry and replaces it. Clean and SetStyle empty
 * everything and refresh the view, but AddData and RemoveData do not refresh on their own.
 */
using System.Collections.Generic;
using UnityEngine;
using JALMELIO.UI;
using JALMELIO.Extension;

public class StatsDisplay : MonoBehaviour, ICollectionViewDataSource
{
	public string overrideText = "MAX";

	[Header("Essential Components")]
	public CollectionView collectionView;

	[Header("Display Style")]
	public DisplayStyle style;
    public bool displayDifference;
    public bool displaySign;
	public bool displayZeroDifferenceAttributes = true;
    public bool displayCategories;
    public bool displayZeroValueAttributes;

	/// <summary>
	/// statData holds the entries by name. statList is the derived display order, with category
	/// headers inserted.
	/// </summary>
	Dictionary<string, IStatDatum> statData;
	List<IStatDatum> statList;

	public enum DisplayStyle
	{
		CURRENT, 
		DISPLAY, 
		COMPARISON, 
		UPGRADE, 
		DOWNGRADE, 
		OVERRIDE, 
		MAXED
	}

	void Awake()
	{
		statData = new Dictionary<string, IStatDatum>();
		statList = new List<IStatDatum>();
		collectionView.SetDataSource(this);
	}

	public void Clean()
	{
		this.collectionView.Clean();
		this.statData.Clear();
		this.statList.Clear();

		this.OnDataSetChanged();
	}

	public void SetStyle(DisplayStyle style)
	{
		this.style = style;
		this.Clean();
	}

	public void SetOverride(string overrideText)
	{
		this.overrideText = overrideText;
	}

	public void AddData (string datumName, IStatDatum datum)
	{
		if(datum != null && !string.IsNullOrEmpty(datumName))
		{
			IStatDatum oldDatum = null;
			if(this.statData.TryGetValue(datumName, out oldDatum))
			{
				oldDatum.Clean();
			}

			this.statData[datumName] = datum;
		}
	}

	public void RemoveData (string datumName)
	{
		IStatDatum datum = null;
		if(this.statData.TryGetValue(datumName, out datum))
		{
			datum.Clean();
			this.statData.Remove(datumName);
		}
	}

	/// <summary>
	/// Sorts by category sort order, then category name, sort order, display name and finally hash
	/// code. A null category or name sorts after the non-null ones.
	/// </summary>
	static System.Comparison<IStatDatum> statComparison = (IStatDatum first, IStatDatum second) =>
	{
		int order = first.CategorySortOrder.CompareTo(second.CategorySortOrder);
		if (order != 0) return order;

		order = (first.Category != null) ? ((second.Category != null) ? first.Category.CompareTo(second.Category) : -1) : (second.Category != null) ? 1 : 0;
		if (order != 0) return order;

		order = first.SortOrder.CompareTo(second.SortOrder);
		if (order != 0) return order;

		order = (first.DisplayName != null) ? ((second.DisplayName != null) ? first.DisplayName.CompareTo(second.DisplayName) : -1) : (second.DisplayName != null) ? 1 : 0;
		if (order != 0) return order;

		return first.GetHashCode().CompareTo(second.GetHashCode());
	};

	public void OnDataSetChanged()
	{
		// Starts with a sentinel so the first shown entry gets a header, unless its category is
		// exactly "none".
		string lastCategory = "none";
		
		this.statList.Clear();

		this.statList.AddRange(statData.Values);
		this.statList.Sort(statComparison);

		int count = this.statList.Count;
		for(int statsIndex = 0; statsIndex < count; statsIndex++)
		{
			var statsDatum = this.statList[statsIndex];

			if (statsDatum.ShouldDisplay)
			{
				// Inserting the header at the current index pushes the datum to the next index,
				// and the loop visits it there. Its category now equals lastCategory, so it gets
				// no second header. Hidden data are removed and the index is stepped back so that
				// the next entry is not skipped.
				if (displayCategories && statsDatum.Category != lastCategory)
				{
					var cateogryDatum = new CategoryStatDatum((string.IsNullOrEmpty(statsDatum.Category)) ? "Uncategorized" : statsDatum.Category);
					lastCategory = statsDatum.Category;

					this.statList.Insert(statsIndex, cateogryDatum);
					count += 1;
				}
			}
			else
			{
				this.statList.RemoveAt(statsIndex);
				count -= 1;
				statsIndex -= 1;
			}
		}

		this.collectionView.OnDataSetChanged();
	}

	public int GetItemCount()
	{
		return this.statList.Count;
	}

	public string GetReuseIdentifier(int index)
	{
		return this.statList[index].ReuseId;
	}

	public BasePoolableObject GetItemAt(int index)
	{
		var datum = this.statList[index];
		var item = this.collectionView.GetItemInstance(index, datum.ReuseId);
		var statItem = item == null ? null : item.GetComponent<IStatItem>();

		if(statItem != null)
		{
			// The pooled item is cleaned before the datum at this index is bound to it.
			statItem.Clean();
			statItem.SetupDatum(datum);
		}

		return item.GetComponent<BasePoolableObject>();
	}

	public void OnItemSelected(int index)
	{
		
	}
}
