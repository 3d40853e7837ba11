/*
 * Header row for a stat category. It carries only a name and uses the reuse id "category", with no
 * values, icon or comparison.
 */
using UnityEngine;

public class CategoryStatDatum : IStatDatum {
	private string categoryName;

	public CategoryStatDatum (string categoryName) {
		this.categoryName = categoryName;
	}

	public bool ShouldDisplay { get { return true; } }

	public string DisplayName { get { return categoryName; } }
	/// <summary>
	/// Unlike DisplayName, this returns an empty string instead of null.
	/// </summary>
	public string DisplayValue { get { return categoryName != null ? categoryName : string.Empty; } }
	public string HistoricValue { get { return string.Empty; } }
	public int HistoricComparison { get { return 0; } }
	public Sprite DisplayIcon { get { return null; } }
	public string ReuseId { get { return "category"; } }
	public string Category { get { return categoryName; } }
	public int CategorySortOrder { get { return 0; } }
	public int SortOrder { get { return 0; } }
	public void Clean () {}
}
