/*
 * Header cell above a store category showing its name with a two-color title gradient and banner
 * icons. An optional countdown, when it ends, asks the shared store to refresh.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO;
using ColorUtility = JALMELIO.Utility.ColorUtility;

public class StoreMenuHeaderController : StoreMenuCellController {

    public Image banner;
    public Image leftBannerIcon;
    public Image rightBannerIcon;
    public TMP_Text title;
    public GameObject timerView;
    public BaseTimerTextController refreshTimerController;

    /// <summary>
    /// Height depends only on the timer: 130 with a timer and 95 without. The category is not
    /// consulted.
    /// </summary>
    public float GetPreferredHeight(StoreSortingCategory category, bool showTimer) {
        float MIN_HEIGHT_WITH_TIMER = 130;
        float MIN_HEIGHT_WITHOUT_TIMER = 95;

        if(showTimer) {
            return MIN_HEIGHT_WITH_TIMER;
        } else {
            return MIN_HEIGHT_WITHOUT_TIMER;
        }
    }

    /// <summary>
    /// A null category shows a plain white "Items" title. A null end time hides the timer view.
    /// </summary>
    public void Setup(StoreSortingCategory category, DateTime? promoEndDateTime) {
        if(category != null) {
            title.text = category.categoryName;

            var titleTopColor = ColorUtility.CreateFromRGBInt(category.titleTopColor);
            var titleBottomColor = ColorUtility.CreateFromRGBInt(category.titleBottomColor);
            this.title.colorGradient = new TMPro.VertexGradient(titleTopColor, titleTopColor, titleBottomColor, titleBottomColor);
        } else {
            title.text = "Items";
            this.title.colorGradient = new TMPro.VertexGradient(Color.white);
        }

        // The refresh handler is removed before it is added again, so a header set up more than
        // once refreshes the store only once, and not at all when no timer is shown.
        this.refreshTimerController.OnTimerFinishedAction -= OnRefreshTimerFinished;
        if(promoEndDateTime != null) {
            this.refreshTimerController.StartTicking(promoEndDateTime.Value, "Now");
            this.refreshTimerController.OnTimerFinishedAction += OnRefreshTimerFinished;
        }

        timerView.SetActive(promoEndDateTime != null);
    }

    private void OnRefreshTimerFinished() {
		Singleton<StoreStore>.Instance.Refresh();
	}

    /// <summary>
    /// The style's showBannerIcons flag turns both side icons on or off together.
    /// </summary>
    public override void SetStyle(Style style) {
        base.SetStyle(style);
        leftBannerIcon.gameObject.SetActive(style.showBannerIcons);
        rightBannerIcon.gameObject.SetActive(style.showBannerIcons);
    }

}
