/*
 * Turns a ScrollRect into a paged view: each child of contentView is a page, and page i sits at
 * normalized position i / (pageCount - 1). SetCurrentPage jumps there or starts a timed animation
 * that Update drives with SmoothDamp, and it keeps the buttons and page indicator in step. A drag
 * snaps to the nearest page when it ends, a fast fling moves one page on, and OnSwipeEnd reports
 * the pages before and after. While the content moves, onPageUpdated reports the nearest page and
 * the offset from it. Drag handling pauses while an enclosing CanvasGroup blocks interaction.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

using Kraken.AnimationExtentions;

[RequireComponent(typeof(ScrollRect))]
public class ScrollViewController : UIBehaviour, IBeginDragHandler, IEndDragHandler
{
    [Serializable]
    public class OnPageUpdated : UnityEvent<int, float>
    {
    }
    /// <summary>
    /// Arguments are the page nearest when the drag began and the page chosen when it ended; the
    /// event fires even when they are equal.
    /// </summary>
    public delegate void OnSwipeEndHandler(int originalPageIndex, int newPageIndex);
    public event OnSwipeEndHandler OnSwipeEnd;

    public GameObject contentView;
    public Button previousButton;
    public Button nextButton;
    public PageIndicatorController pageIndicator;

    private int _pageCount;
    /// <summary>
    /// Setting the count also updates the indicator; it neither moves the view nor clamps
    /// currentPage.
    /// </summary>
    public int pageCount
    {
        get
        {
            return _pageCount;
        }
        set
        {
            _pageCount = value;
            if (this.pageIndicator != null)
            {
                pageIndicator.pageCount = value;
            }
        }
    }
    /// <summary>
    /// Written only in OnBeginDrag while interaction is allowed, and read when the drag ends.
    /// </summary>
    private int dragOriginalPageIndex;

    private int _currentPage;
    /// <summary>
    /// Changed only by SetCurrentPage, and set at once even while the animation to that page is
    /// still running.
    /// </summary>
    public int currentPage
    {
        get
        {
            return _currentPage;

        }
    }

    private ScrollRect scrollRect;

    /// <summary>
    /// Animation state: whether it runs, the target normalized position, the time it must be
    /// reached by, and the SmoothDamp velocity carried between frames.
    /// </summary>
    private bool _scrolling;
    private float _scrollingVelocity;
    private float _scrollingTarget;
    private float _scrollingTargetTime;

    /// <summary>
    /// Reused by OnCanvasGroupChanged so GetComponents fills one list instead of allocating a new
    /// one for each ancestor.
    /// </summary>
    private readonly List<CanvasGroup> canvasGroupCache = new List<CanvasGroup>();

    /// <summary>
    /// Minimum pointer movement in the last drag frame, in screen pixels, that counts as a fling.
    /// scrollingTime is the length of an animated page change in seconds.
    /// </summary>
    public float scrollingFlingSensitivity = 5.0f;
    public float scrollingTime = 0.2f;

    public OnPageUpdated onPageUpdated;

    /// <summary>
    /// Result of the last canvas group walk; it gates both drag handlers.
    /// </summary>
    private bool groupsAllowInteraction = true;


    void Awake()
    {
        // Must run first because it assigns scrollRect, which the listener below needs.
        SetVisuals();

        if (this.scrollRect != null)
        {
            this.scrollRect.onValueChanged.AddListener(this.OnContentScroll);
        }
        if (this.previousButton != null)
        {
            this.previousButton.onClick.AddListener(this.OnPreviousPage);
        }
        if (this.nextButton != null)
        {
            this.nextButton.onClick.AddListener(this.OnNextPage);
        }
    }

    void Update()
    {
        if (this._scrolling)
        {
            // Horizontal takes precedence when both axes are enabled.
            if (this.scrollRect.horizontal)
            {
                // Past the deadline the position snaps exactly to the target and the animation
                // stops.
                if (Time.time >= this._scrollingTargetTime)
                {
                    this._scrolling = false;
                    this.scrollRect.horizontalNormalizedPosition = this._scrollingTarget;
                }
                else
                {
                    // The remaining time serves as the smoothing time, so it shrinks each frame.
                    // With scrollingTime 0.2, the first frame smooths over 0.2 s and later frames
                    // over less, pulling harder toward the target.
                    this.scrollRect.horizontalNormalizedPosition =
                        Mathf.SmoothDamp(
                            this.scrollRect.horizontalNormalizedPosition,
                            this._scrollingTarget,
                            ref this._scrollingVelocity,
                            this._scrollingTargetTime - Time.time);
                }
            }
            else
            {
                if (Time.time >= this._scrollingTargetTime)
                {
                    this._scrolling = false;
                    this.scrollRect.verticalNormalizedPosition = this._scrollingTarget;
                }
                else
                {
                    this.scrollRect.verticalNormalizedPosition =
                        Mathf.SmoothDamp(
                            this.scrollRect.verticalNormalizedPosition,
                            this._scrollingTarget,
                            ref this._scrollingVelocity,
                            this._scrollingTargetTime - Time.time);
                }
            }
        }
    }


    protected override void OnCanvasGroupChanged()
    {
        bool groupAllowInteraction = true;
        Transform groupTransform = this.transform;
        // Walks from this object up through its parents. Any non-interactable CanvasGroup blocks
        // interaction, and a group with ignoreParentGroups ends the walk once its own level is
        // checked.
        while (groupTransform != null)
        {
            groupTransform.GetComponents(this.canvasGroupCache);
            bool shouldBreak = false;
            for (int i = 0; i < this.canvasGroupCache.Count; ++i)
            {
                if (!this.canvasGroupCache[i].interactable)
                {
                    groupAllowInteraction = false;
                    shouldBreak = true;
                }
                if (this.canvasGroupCache[i].ignoreParentGroups)
                    shouldBreak = true;
            }
            if (shouldBreak)
                break;
            groupTransform = groupTransform.parent;
        }

        if (groupAllowInteraction != this.groupsAllowInteraction)
        {
            this.groupsAllowInteraction = groupAllowInteraction;
        }
    }

    void ClearContents()
    {
        foreach (Transform child in contentView.transform)
        {
            // Destroy takes effect at the end of the frame, so the old children still count in
            // childCount until then. Pages reparented later in the same call are not in this loop.
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Takes ownership of the given transforms by reparenting them under contentView; the current
    /// page index is kept, clamped to the new page count, and the view scrolls back to it.
    /// </summary>
    public void UpdatePages(List<Transform> pages)
    {
        ClearContents();

        foreach (Transform page in pages)
        {
            // worldPositionStays false keeps each page's local layout values rather than its world
            // placement.
            page.SetParent(contentView.transform, false);
        }

        // An empty list leaves pageCount at 0, and the clamp below then gives page 0.
        pageCount = pages.Count;

        // The old index is clamped, so if the new list is shorter it moves to the last page.
        SetCurrentPage(Mathf.Clamp(this.currentPage, 0, Mathf.Max(0, this.pageCount - 1)));
    }

    int GetClosestPage()
    {
        int closestIndex = this.currentPage;

        if (this.scrollRect.horizontal)
        {
            // Nearest page from the scroll position: with 5 pages, 0.6 gives 2.4, which rounds to
            // page 2. Math.Round rounds halves to even, so 2.5 also gives 2.
            closestIndex =
                (int) System.Math.Round( (double) ( this.scrollRect.horizontalNormalizedPosition * ( this.pageCount - 1) ), 0 );
        }
        else if (this.scrollRect.vertical)
        {
            closestIndex =
                (int) System.Math.Round( (double) ( this.scrollRect.verticalNormalizedPosition * ( this.pageCount - 1) ), 0 );
        }
        // Clamped to 0 .. pageCount - 1. With neither axis scrolling, currentPage is used before
        // the clamp.
        if (closestIndex < 0)
        {
            closestIndex = 0;
        }
        else if (closestIndex >= this.pageCount)
        {
            closestIndex = this.pageCount - 1;
        }
        return closestIndex;
    }

    float GetClosestPagePosition()
    {
        float fullPosition;
        if (this.scrollRect.horizontal)
        {
            fullPosition = this.scrollRect.horizontalNormalizedPosition * ( this.pageCount - 1 );
        }
        else
        {
            fullPosition = this.scrollRect.verticalNormalizedPosition * ( this.pageCount - 1 );
        }

        // Signed offset from the nearest page, in page units: 5 pages at 0.55 give 2.2, nearest
        // page 2 and offset 0.2. Positive means the view is past that page toward the end of the
        // content.
        float intPosition = Mathf.Round(fullPosition );
        intPosition = Mathf.Clamp (intPosition, 0, this.pageCount - 1);

        return fullPosition - intPosition;
    }

    public void SetVisuals()
    {
        this.scrollRect = this.GetComponent<ScrollRect>();

        // With no children, pageCount keeps its old value and the view is not moved; otherwise it
        // scrolls smoothly to page 0.
        int childCount = this.contentView.transform.childCount;
        if (childCount > 0)
        {
            this.pageCount = childCount;
            this.SetCurrentPage(0);
        }
    }

    public void SetCurrentPage(int pageIndex)
    {
        SetCurrentPage(pageIndex, true);
    }

    public void SetCurrentPage(int pageIndex, bool smoothScroll)
    {
        // Enabling both axes is only logged; the horizontal axis then wins here and in Update.
        if (this.scrollRect.horizontal && this.scrollRect.vertical)
        {
            JALMELIO.Utility.Logging.LogError("Only one of horizontal or vertical should be enabled in paginated scroll view");
        }

        // With fewer than two pages there is nothing to scroll, and the division below would be by
        // zero, so only the index, buttons and indicator change. Example: 5 pages and page 3 give
        // 3 / 4 = 0.75. The index is not clamped here, so callers must pass one in range.
        if (this.pageCount > 1)
        {
            float scrollPosition =
            ( (float) pageIndex ) / ( (float) ( this.pageCount - 1 ) );

            if (smoothScroll)
            {
                // From here Update drives the scroll, and currentPage below is set without waiting
                // for it.
                this._scrolling = true;
                this._scrollingTarget = scrollPosition;
                this._scrollingTargetTime = Time.time + this.scrollingTime;
            }
            else
            {
                this._scrolling = false;
                if (this.scrollRect.horizontal)
                {
                    this.scrollRect.horizontalNormalizedPosition = scrollPosition;
                }
                else
                {
                    this.scrollRect.verticalNormalizedPosition = scrollPosition;
                }
            }
        }

        this._currentPage = pageIndex;
        this.UpdateButtons();

        if (this.pageIndicator != null)
        {
            this.pageIndicator.page = pageIndex;
        }
    }

    #region IBeginDragHandler Implementation
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (this.groupsAllowInteraction)
        {
            // Stops any page animation so it does not fight the drag, and records the starting
            // page for OnSwipeEnd.
            this._scrolling = false;

            this.dragOriginalPageIndex = this.GetClosestPage();

            this._scrollingVelocity = 0.0f;
        }
    }
    #endregion

    #region IEndDragHandler Implementation
    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if (this.groupsAllowInteraction)
        {
            // Adjust page set to be closest to the center of the screen
            int closestIndex = this.GetClosestPage();
            float closestPagePosition = this.GetClosestPagePosition();

            // Flop to next or previous page if user flung it away
            if (this.scrollRect.horizontal && Mathf.Abs(eventData.delta.x) > this.scrollingFlingSensitivity)
            {
                // The pixel velocity is divided by the content width to give normalized units per
                // second, and negated to match the direction of the normalized position, so the
                // snap animation starts at the drag's speed.
                this._scrollingVelocity = -this.scrollRect.velocity.x / this.scrollRect.content.rect.width;

                if (eventData.delta.x < 0.0f && closestPagePosition > 0.0f && closestIndex + 1 < this.pageCount)
                {
                    closestIndex += 1;
                }
                else if (eventData.delta.x > 0.0f && closestPagePosition < 0.0f && closestIndex - 1 >= 0)
                {
                    closestIndex -= 1;
                }
            }
            else if (this.scrollRect.vertical && Mathf.Abs(eventData.delta.y) > scrollingFlingSensitivity)
            {
                this._scrollingVelocity = -this.scrollRect.velocity.y / this.scrollRect.content.rect.width;

                if (eventData.delta.y < 0.0f && closestPagePosition > 0.0f && closestIndex + 1 < this.pageCount)
                {
                    closestIndex += 1;
                }
                else if (eventData.delta.y > 0.0f && closestPagePosition < 0.0f && closestIndex - 1 >= 0)
                {
                    closestIndex -= 1;
                }
            }

            // The snap uses the smooth path, so Update finishes the move.
            this.SetCurrentPage(closestIndex);

            if (OnSwipeEnd != null)
            {
                OnSwipeEnd (this.dragOriginalPageIndex, closestIndex);
            }
        }
    }
    #endregion

    public virtual void OnContentScroll(Vector2 rectChange)
    {
        // Rounds to the nearest page, clamps to the page range and reports the remainder as the
        // offset. This runs on every ScrollRect value change, including those made by the
        // animation in Update.
        float fullPagePosition = scrollRect.horizontalNormalizedPosition * ( pageCount - 1 );
        int pageIndex = (int) System.Math.Round( (double) fullPagePosition, 0 );

        if (pageIndex > ( pageCount - 1 ))
        {
            pageIndex = pageCount - 1;
        }
        else if (pageIndex < 0)
        {
            pageIndex = 0;
        }
        float normalizedPosition = (float) ( fullPagePosition - pageIndex );

        if (this.onPageUpdated != null)
        {
            this.onPageUpdated.Invoke(pageIndex, normalizedPosition);
        }

        // The buttons follow currentPage, not the live position.
        this.UpdateButtons();
    }

    public void UpdateButtons()
    {
        if (this.previousButton != null)
        {
            // Previous is off on the first page and next on the last; with one or zero pages, both
            // are off.
            this.previousButton.interactable = this.currentPage > 0;
        }

        if (this.nextButton != null)
        {
            this.nextButton.interactable = this.currentPage < this.pageCount - 1;
        }
    }

    public void OnPreviousPage()
    {
        // Clamped so pressing on the first page keeps it, while the tap animation still plays.
        int pageIndex = System.Math.Max( 0, this.currentPage - 1 );

        previousButton.transform.AnimateTap();

        SetCurrentPage(pageIndex);
    }

    public void OnNextPage()
    {
        // Likewise clamped at the last page.
        int pageIndex = System.Math.Min (this.pageCount - 1, this.currentPage + 1);

        nextButton.transform.AnimateTap();

        SetCurrentPage(pageIndex);
    }
}
