/*
 * Builds a UI list of attribute rows under this object, with one pooled AttributeDisplayItem per
 * displayed key. Rows can be grouped under pooled category titles and are followed by a
 * fixed-height padding spacer. Each Display call first runs Clean, which returns every row and
 * title to its pool and releases assets queried for this component, so rows never pile up between
 * calls. DisplayGlobalAttributes turns a pair of stat contributions into absolute current and
 * target totals from AttributeStore, then hands them to DisplayAttributes, which filters, sorts
 * and lays out the keys. Awake must run before any Display or Clean call because it creates the
 * item lists.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using JALMELIO.Extension;

public class AttributeDisplay : MonoBehaviour {
	/// <summary>
	/// Every value is passed through to each item. In this class only two values change behaviour:
	/// OVERRIDE shows overrideText and never hides zero differences, and COMPARISON takes rows from
	/// the columnar shared pool.
	/// </summary>
	public enum DisplayStyle {
		CURRENT,
		DISPLAY,
		COMPARISON,
		UPGRADE,
		DOWNGRADE,
		OVERRIDE,
		MAXED,
	}

	[Header("Display Style")]
	public DisplayStyle style;
	/// <summary>
	/// Height of a spacer that Awake creates once and keeps as the last child; zero or less means
	/// no spacer is made.
	/// </summary>
	public int padding;
	public bool displayDifference;
	public bool displayBonus;
	public bool displayCategories;
	/// <summary>
	/// Applies only when DisplayAttributes builds its own key filter; DisplayGlobalAttributes
	/// always drops keys that are zero in both inputs.
	/// </summary>
	public bool displayZeroValueAttributes;

	[Header("Optional")]
	public ObjectPool customCategoryTitlePool;
	public ObjectPool customObjectPool;

	public string overrideText = "MAX";
	/// <summary>
	/// When false, every style except OVERRIDE skips keys whose target minus current is exactly
	/// zero, with missing entries counted as 0.
	/// </summary>
	public bool displayZeroDifferenceAttributes = true;

	private RectTransform paddingRect;

	/// <summary>
	/// Reused buffers that DisplayGlobalAttributes fills and passes to DisplayAttributes; each call
	/// replaces their contents.
	/// </summary>
	private Dictionary<string, float> currentGlobalAttributes = new Dictionary<string, float>();
	private Dictionary<string, float> targetGlobalAttributes = new Dictionary<string, float>();
	private List<AttributeDisplayItem> attributeDisplays;
	private List<ListTitleDisplayItem> categoryDisplays;

	/// <summary>
	/// Scratch set that removes duplicate keys found in both stat dictionaries before they are
	/// copied into a fresh filter list.
	/// </summary>
	private HashSet<string> keyFilterHash = new HashSet<string>();

	#region Lifecycle

	private void Awake() {
		attributeDisplays = new List<AttributeDisplayItem>();
		categoryDisplays = new List<ListTitleDisplayItem>();

		if (padding > 0) {
			// The spacer is a bare RectTransform with a LayoutElement minimum height, so a parent
			// layout group reserves that space below the rows.
			GameObject obj = new GameObject("Padding", typeof(RectTransform));
			obj.AddComponent<LayoutElement>().minHeight = padding;
			paddingRect = (RectTransform) obj.transform;
			paddingRect.SetParent(transform);
			paddingRect.SetAsLastSibling();
		}
	}

#endregion

#region Setup

	public void SetStyle(DisplayStyle style) {
		this.style = style;
		// Rows built under the old style may come from a different pool, so they are returned
		// before the next Display call.
		Clean();
	}

	public void SetOverride(string overrideText) { 
		this.overrideText = overrideText;
	}

#endregion

#region Public
	public void DisplayGlobalAttributes(Dictionary<string, float> currentStats, Dictionary<string, float> targetStats, 
											List<string> keyFilter = null) {
		Clean();

		if (keyFilter == null) {
			keyFilterHash.Clear();
			if (currentStats != null) {
				foreach (var stat in currentStats) {
					if (stat.Value != 0.0f) {
						keyFilterHash.Add(stat.Key);
					}
				}
			}
			if (targetStats != null) {
				foreach (var stat in targetStats) {
					if (stat.Value != 0.0f) {
						keyFilterHash.Add(stat.Key);
					}
				}
			}
			keyFilter = new List<string>(keyFilterHash);
		}
		
		currentGlobalAttributes.Clear();
		targetGlobalAttributes.Clear();
		for (int i = 0, n = keyFilter.Count; i < n; i++) {
			string key = keyFilter[i];
			// Example: a store value of 10, currentStats 3 and targetStats 5 give current 10 and
			// target 10 - 3 + 5 = 12. That is the total after swapping the current contribution
			// for the target one.
			currentGlobalAttributes[key] = Singleton<AttributeStore>.Instance.GetValueForDatabaseKey(key);
			targetGlobalAttributes[key] = Singleton<AttributeStore>.Instance.GetValueForDatabaseKey(key)
				- currentStats.GetValueOrDefault(key, 0) + targetStats.GetValueOrDefault(key, 0);
		}

		// The filter is non-null here, so DisplayAttributes does not filter again.
		DisplayAttributes(currentGlobalAttributes, targetGlobalAttributes, keyFilter);
	}

	public void DisplayAttributes(Dictionary<string, float> currentStats, Dictionary<string, float> targetStats, List<string> keyFilter = null) {
		Clean();

		// Category of the previous shown row. Starting at "none" gives the first displayed key a
		// title unless its category is literally "none".
		string curCategoryName = "none";
		if (keyFilter == null) {
			keyFilterHash.Clear();
			if (currentStats != null) {
				foreach (var stat in currentStats) {
					if (stat.Value != 0.0f || displayZeroValueAttributes) {
						keyFilterHash.Add(stat.Key);
					}
				}
			}
			if (targetStats != null) {
				foreach (var stat in targetStats) {
					if (stat.Value != 0.0f || displayZeroValueAttributes) {
						keyFilterHash.Add(stat.Key);
					}
				}
			}
			keyFilter = new List<string>(keyFilterHash);
		}
		// Queried with this component as owner; Clean releases it through
		// ClearQueriedAssets(this).
		AttributeStringContainer attributeStrings = AssetStore.Instance.GetAttributeStrings(this);
		// The sort is in place, so a keyFilter list supplied by the caller is reordered.
		keyFilter.Sort((string x, string y) => { 
			var optionsX = attributeStrings.GetAttributeRenderOptions(x);
			var optionsY = attributeStrings.GetAttributeRenderOptions(y);
            return optionsX.CompareTo(optionsY); 
		});
		foreach (string key in keyFilter) {
			var renderOptions = attributeStrings.GetAttributeRenderOptions(key);
			if (renderOptions.ShouldDisplay()) {
				// A title is added whenever the category differs from the previous displayed row.
				// One header per category therefore depends on the sort placing same-category keys
				// next to each other. An empty category is titled "Uncategorized".
				if (displayCategories && renderOptions.category != curCategoryName) {
					ListTitleDisplayItem listItem = GetCategoryTitleItem();
					listItem.SetTitle(renderOptions.category != string.Empty ? renderOptions.category : "Uncategorized");
					listItem.transform.SetParent(transform, false);
					categoryDisplays.Add(listItem);
					curCategoryName = renderOptions.category;
				}

				if (style != DisplayStyle.OVERRIDE && !displayZeroDifferenceAttributes) {
					float currVal = currentStats != null ? currentStats.GetValueOrDefault(key, 0) : 0.0f;
					float targVal = targetStats != null ? targetStats.GetValueOrDefault(key, 0) : 0.0f;
					if ((targVal - currVal) == 0.0f) {
						continue;
					}
				}
				AttributeDisplayItem attribute = GetDisplayItem();
				// Passing false keeps the pooled item's local layout values instead of preserving
				// its world position.
				attribute.transform.SetParent(transform, false);

				switch(style) {
					case DisplayStyle.OVERRIDE:
						attribute.DisplayDifference = displayDifference;
						attribute.DisplayBonus = displayBonus;
						attribute.SetAttributeOverride(style, key, overrideText, attributeStrings);
						break;
					default:
						attribute.DisplayDifference = displayDifference;
						attribute.DisplayBonus = displayBonus;
						attribute.SetAttribute(style, key, currentStats != null ? currentStats.GetValueOrDefault(key, 0) : 0.0f
							, targetStats != null ? targetStats.GetValueOrDefault(key, 0) : 0.0f, attributeStrings);
						break;
				}
				attributeDisplays.Add(attribute);
			}
		}

		if (padding > 0) {
			// Rows are appended as last children, so the spacer is moved back to the end to stay
			// below them.
			paddingRect.SetAsLastSibling();
		}
	}

	private AttributeDisplayItem GetDisplayItem() {
		AttributeDisplayItem item = null;
		// A custom pool takes priority over the style-based choice of shared pool.
		if (customObjectPool != null) {
			item = customObjectPool.GetObject<AttributeDisplayItem>();
		} else {
			switch (style) {
				case DisplayStyle.COMPARISON:
					item = SharedUIPoolSingleton.Instance.columnarAttributeDisplayPool.GetObject<AttributeDisplayItem>();
					break;
				default:
					item = SharedUIPoolSingleton.Instance.attributeDisplayPool.GetObject<AttributeDisplayItem>();
					break;
			}
		}
		return item;
	}

	private ListTitleDisplayItem GetCategoryTitleItem() {
		ListTitleDisplayItem titleItem = null;
		// Uses Unity object truthiness, so an assigned but destroyed pool also falls back to the
		// shared pool.
		if (customCategoryTitlePool) {
			titleItem = customCategoryTitlePool.GetObject<ListTitleDisplayItem>();
		} else {
			titleItem = SharedUIPoolSingleton.Instance.listTitleDisplayPool.GetObject<ListTitleDisplayItem>();
		}
		return titleItem;
	}

	/// <summary>
	/// Returns each row and title to its pool through its PoolableObject, empties both lists, and
	/// releases assets queried by this component.
	/// </summary>
	public void Clean() {
		foreach (AttributeDisplayItem display in attributeDisplays) {
			display.GetComponent<PoolableObject>().Destroy();
		}
		foreach (ListTitleDisplayItem display in categoryDisplays) {
			display.GetComponent<PoolableObject>().Destroy();
		}
		attributeDisplays.Clear();
		categoryDisplays.Clear();

		AssetStore.Instance.ClearQueriedAssets(this);
	}

#endregion
}
