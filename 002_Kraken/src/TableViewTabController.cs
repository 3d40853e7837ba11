using System.Collections.Generic;
using Tacticsoft;
using UnityEngine;

/// <summary>
/// Tab whose content is a table view, reloaded on demand.
/// </summary>
public class TableViewTabController : TabController
{
    public TableView tableView;

    /// <summary>
    /// Replaces the views shown by this tab.
    /// </summary>
    public void SetTabViews(GameObject[] views)
    {
        tabViews = new List<GameObject>();
        if (views != null)
        {
            foreach (GameObject view in views)
            {
                AddTabView(view);
            }
        }
    }

    public void RefreshTableView(bool scrollToTop = true)
    {
        if (tableView == null)
        {
            return;
        }
        tableView.ReloadData();
        if (scrollToTop)
        {
            tableView.scrollY = 0f;
        }
    }
}
