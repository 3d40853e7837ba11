/*
 * Shows one troop section of a battle report, such as killed or survived troops. Setup clears any
 * earlier items, switches to the content view and, when stats are visible, fills the grid with
 * pooled troop items while summing their amounts for the count text. GetMinHeight gives the height
 * the grid needs for the current items, and Clean releases them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using JALMELIO.Extension;

public class BattleReportDialogTroopGroupController : MonoBehaviour
{
    // view state stuff
    private ObjectPool itemPool;
    /// <summary>
    /// Items taken from itemPool, kept so that Clean can release them.
    /// </summary>
    private List<BattleReportDialogTroopItemController> items = new List<BattleReportDialogTroopItemController>();

    // view layer attribute
    public GameObject emptyView;
    public GameObject content;

    public TMP_Text sectionTitle;
    public TMP_Text totalTroopText;
    public TMP_Text count;

    public GridLayoutGroup gridView;

    private RectTransform _gridRectTransform;
    /// <summary>
    /// Fetches the grid's RectTransform on first use and caches it.
    /// </summary>
    private RectTransform gridRectTransform {
        get {
            if(_gridRectTransform == null) _gridRectTransform = gridView.GetComponent<RectTransform>();
            return _gridRectTransform;
        }
    }

    /// <summary>
    /// Toggles the empty view and the content in opposite states; the getter reports the empty
    /// view's active flag.
    /// </summary>
    public bool isEmpty {
        get { return emptyView.active; }
        set {
            if(emptyView != null) emptyView.SetActive(value);
            if(content != null) content.SetActive(!value);
        }
    }

    public Color textColor;

    public void Setup(List<TroopItem> troopItems, ObjectPool itemPool, bool showStats = true, bool killed = false, long totalTroopCount = 0, string title = null) {
        Clean();

        this.itemPool = itemPool;

        // Setup always shows the content view, even for an empty list, so a section stays empty
        // only if a caller sets isEmpty afterwards.
        isEmpty = false;

        // fill the title
        if(sectionTitle != null && !string.IsNullOrEmpty(title)) {
            sectionTitle.text = title;
        }

        // if the stat visible
        if(showStats) {
            // fill the data in
            ulong sum = 0;
            // An empty list creates no items and gives a sum of 0.
            foreach(TroopItem troopItem in troopItems) {
                BattleReportDialogTroopItemController item = itemPool.GetObject().GetComponent<BattleReportDialogTroopItemController>();
                item.Setup(troopItem, textColor, killed);
                item.transform.SetParent(gridView.transform);
                items.Add(item);
                sum += troopItem.amount;
            }
            if(count != null) {
                // The killed flag is passed to the signed formatter, matching what each item
                // shows.
                count.text = KrakenUtility.FormatDecimalSigned(sum, KrakenUtility.NameOfNumber.NONE, false, killed);
            }
            if(totalTroopText != null) {
                totalTroopText.text = KrakenUtility.FormatDecimal(totalTroopCount, true, true);
            }
        }
        else {
            // With stats hidden, no items are created and both texts read "???".
            if(count != null) {
                count.text = "???";
            }
            if(totalTroopText != null) {
                totalTroopText.text = "???";
            }
        }
    }

    public float GetMinHeight() {
        // Counts at least one item so an empty grid still keeps its height. Subtracting
        // offsetMax.y and adding offsetMin.y adds the grid's insets: offsets of -10 and 10 add 20.
        int itemCount = Mathf.Max(1, items.Count);
        return gridView.GetHeight(itemCount) - gridRectTransform.offsetMax.y + gridRectTransform.offsetMin.y;
    }

    /// <summary>
    /// Called at the start of every Setup, so items never pile up across fills.
    /// </summary>
    public void Clean() { // clean up the item when its not displayed
        foreach(BattleReportDialogTroopItemController item in items) {
            item.Destroy();
        }
        items.Clear();
    }
}
