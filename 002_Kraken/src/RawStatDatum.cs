/*
 * Plain mutable IStatDatum holding a stat row's sort keys, display text, comparison value and
 * icon, filled in directly or through RawStatDatumBuilder.
 */
using UnityEngine;

public class RawStatDatum : IStatDatum
{
	/// <summary>
	/// Defaults are reuse id "attribute", display on, and "Unknown" for the three text values until
	/// they are set; the category stays null and both sort orders stay 0.
	/// </summary>
	private string _reuseId = "attribute";
	private string _category;
	private int _categorySortOrder;
	private int _sortOrder;
	private bool _shouldDisplay = true;
	private string _displayName = "Unknown";
	private string _displayValue = "Unknown";
	private string _historicValue = "Unknown";
	public int _historicComparison;
	public Sprite _displayIcon;

	/// <summary>
	/// Releases the assets that the asset store recorded as queried with this datum as owner.
	/// </summary>
	public void Clean()
	{
		AssetStore.Instance.ClearQueriedAssets(this);
	}

	#region IStatDatum
	public string ReuseId
	{
		get { return _reuseId; }
		set { _reuseId = value; }
	}

	public string Category
	{
		get { return _category; }
		set { _category = value; }
	}

	public int CategorySortOrder
	{
		get { return _categorySortOrder; }
		set { _categorySortOrder = value; }
	}

	public int SortOrder
	{
		get { return _sortOrder; }
		set { _sortOrder = value; }
	}

	public bool ShouldDisplay
	{
		get { return _shouldDisplay; }
		set { _shouldDisplay = value; }
	}

	public string DisplayName
	{
		get { return _displayName; }
		set { _displayName = value; }
	}

	public string DisplayValue
	{
		get { return _displayValue; }
		set { _displayValue = value; }
	}

	public string HistoricValue
	{
		get { return _historicValue; }
		set { _historicValue = value; }
	}

	public int HistoricComparison
	{
		get { return _historicComparison; }
		set { _historicComparison = value; }
	}

	public Sprite DisplayIcon
	{
		get { return _displayIcon; }
		set { _displayIcon = value; }
	}
	#endregion
}
