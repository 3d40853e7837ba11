/*
 * Shows a table cell whose load-more button and small activity indicator take turns on screen.
 * Setup stores the delegate and the label text, then switches to one of the two states, and a
 * button click is passed on to the delegate's OnLoadMore.
 */
using UnityEngine;
using Tacticsoft;
using UnityEngine.UI;
using TMPro;

public class LoadMoreItemController : TableViewCell
{
    public Button button;
    public TMP_Text buttonText;
    public MiniActivityIndicatorController indicator;

    public ILoadMoreItemDelegate itemDelegate;

    private void Awake()
    {
        this.button.onClick.AddListener(() => { this.OnLoadMoreClicked(); });
    }

    public void Setup(ILoadMoreItemDelegate itemDelegate, string actionText, bool animate)
    {
        this.itemDelegate = itemDelegate;

        this.buttonText.text = actionText;

        if (animate)
        {
            this.StartAnimation();
        }
        else
        {
            this.StopAnimation();
        }
    }

    public void StartAnimation()
    {
        // The indicator's animating flag guards both switches, so repeated Start or Stop calls
        // leave the button's visibility as it is.
        if (this.indicator.animating) return;

        this.button.gameObject.SetActive(false);

        this.indicator.StartAnimation();
    }

    public void StopAnimation()
    {
        if (!this.indicator.animating) return;

        this.button.gameObject.SetActive(true);

        this.indicator.StopAnimation();
    }

    public void OnLoadMoreClicked()
    {
        if (this.itemDelegate != null)
        {
            this.itemDelegate.OnLoadMore();
        }
    }
}
