/*
 * Turns one attribute's old and new values into an IStatDatum. The constructor fetches the
 * attribute string container from AssetStore, keyed by this instance, and resolves the attribute's
 * render options once. The properties then format or compare the stored values through those
 * options. Clean releases the assets queried for this instance.
 */
using UnityEngine;

public class AttributeStatDatum : IStatDatum {
	public AttributeRenderOptions renderOptions;
	public float oldValue;
	public float newValue;

	public AttributeStatDatum (string attribute, float oldValue, float newValue) {
		AttributeStringContainer stringContainer = AssetStore.Instance.GetAttributeStrings (this);
		renderOptions = stringContainer.GetAttributeRenderOptions(attribute);
		this.oldValue = oldValue;
		this.newValue = newValue;
	}

	public string ReuseId { get { return "attribute"; } }
	public string Category { get { return renderOptions.category; } }
	public int CategorySortOrder { get { return 0; } }
	public int SortOrder { get { return renderOptions.sortOrder; } }
	public bool ShouldDisplay { get { return renderOptions.ShouldDisplay (); } }

	public string DisplayName { get { return renderOptions.name; } }
	public string DisplayValue { get { return renderOptions.ApplyDisplayRule (newValue); } }
	public string HistoricValue { get { return renderOptions.ApplyDisplayRule (oldValue); } }
	/// <summary>
	/// Returns a positive number when the new value is larger, 0 when the two are equal, and a
	/// negative number when it is smaller. Example: new 5 and old 3 give 1.
	/// </summary>
	public int HistoricComparison { get { return newValue.CompareTo(oldValue); } }
	public Sprite DisplayIcon { get { return renderOptions.icon; } }
	public void Clean () {
		AssetStore.Instance.ClearQueriedAssets (this);
	}
}
