using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tab of a tabbed view: its toggle and the views shown while the tab is on.
/// </summary>
public class TabController : MonoBehaviour
{
    public Toggle tab;
    public List<GameObject> tabViews = new List<GameObject>();

    public bool isOn
    {
        get { return tab != null && tab.isOn; }
        set
        {
            if (tab != null)
            {
                tab.isOn = value;
            }
            RefreshTab();
        }
    }

    public void AddTabView(GameObject view)
    {
        if (view != null && !tabViews.Contains(view))
        {
            tabViews.Add(view);
            view.SetActive(isOn);
        }
    }

    /// <summary>
    /// Shows the tab's views while the tab is on.
    /// </summary>
    public void RefreshTab()
    {
        RefreshTab(isOn);
    }

    public void RefreshTab(bool active)
    {
        foreach (GameObject view in tabViews)
        {
            if (view != null)
            {
                view.SetActive(active);
            }
        }
    }
}
