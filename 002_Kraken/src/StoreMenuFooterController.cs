/*
 * Footer cell under a store category that shows the category description, if any, and sizes itself
 * to fit that text.
 */
using UnityEngine;
using TMPro;

public class StoreMenuFooterController : StoreMenuCellController {

    public TMP_Text descriptionText;

    bool IsDescriptionVisible(StoreSortingCategory category) {
        return (category != null && !string.IsNullOrEmpty(category.categoryDescription));
    }

    /// <summary>
    /// Base height is 26, plus the description's preferred height measured in a 640 by 640 box and
    /// rounded up. For example, a measured 41.3 becomes 42, giving 68.
    /// </summary>
    public float GetPreferredHeight(StoreSortingCategory category) {
        float height = 26;

        if(IsDescriptionVisible(category)) {
            float descriptionHeight = Mathf.Ceil(descriptionText.GetPreferredValues(category.categoryDescription, 640, 640).y);
            height += descriptionHeight;
        }

        return height;
    }

    public void Setup(StoreSortingCategory category) {
        if(IsDescriptionVisible(category)) {
            descriptionText.text = category.categoryDescription;
            descriptionText.gameObject.SetActive(true);
        } else {
            descriptionText.gameObject.SetActive(false);
        }
    }

    public override void SetStyle(Style style) {
        base.SetStyle(style);
        descriptionText.color = style.textColor;
    }

}
