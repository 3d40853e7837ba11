/*
 * Keeps a row of dot images in step with a page count and a current page. Setting pageCount
 * creates any missing dots from dotPrefab and shows only the first pageCount of them. Setting page
 * then gives the dot at that index activeDot and every other dot inactiveDot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row of page dots under a paged scroll view: one dot per page, the current one highlighted.
/// </summary>
public class PageIndicatorController : MonoBehaviour
{
    public Image dotPrefab;
    public Transform dotParent;
    public Sprite activeDot;
    public Sprite inactiveDot;

    /// <summary>
    /// Dots are only ever added; lowering pageCount hides the extra dots so a later, higher count
    /// shows them again.
    /// </summary>
    private readonly List<Image> dots = new List<Image>();
    private int _page;
    private int _pageCount;

    public int pageCount
    {
        get { return _pageCount; }
        set
        {
            _pageCount = Mathf.Max(0, value);
            BuildDots();
        }
    }

    public int page
    {
        get { return _page; }
        set
        {
            _page = value;
            RefreshDots();
        }
    }

    private void BuildDots()
    {
        if (dotPrefab == null)
        {
            return;
        }
        while (dots.Count < _pageCount)
        {
            Image dot = Instantiate(dotPrefab, dotParent != null ? dotParent : transform, false);
            dot.name = "Dot" + dots.Count;
            dots.Add(dot);
        }
        for (int i = 0; i < dots.Count; i++)
        {
            dots[i].gameObject.SetActive(i < _pageCount);
        }
        RefreshDots();
    }

    private void RefreshDots()
    {
        for (int i = 0; i < dots.Count; i++)
        {
            Sprite sprite = i == _page ? activeDot : inactiveDot;
            // A missing sprite leaves the dot with whatever sprite it had before.
            if (sprite != null)
            {
                dots[i].sprite = sprite;
            }
        }
    }
}
