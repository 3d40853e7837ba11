/*
 * Keeps a sorted list of combat rallies that the table view reads row by row. On show, the dialog
 * observes the realm store's activities and acts as the table's data source. Each activities
 * change rebuilds and re-sorts the list, toggles the empty state and reloads the table. The rows
 * come from reused cells or from copies of the prefab.
 */
using System;
using System.Collections.Generic;
using Tacticsoft;
using UnityEngine;

/// <summary>
/// Lists the rallies the player takes part in or is threatened by: scheduled combat activities
/// started by the player or the clan, or aimed at them, soonest first. Each row opens the rally's
/// info dialog.
/// </summary>
public class TroopActivityDialogController : KrakenDialogController, ITableViewDataSource
{
    public TableView tableView;
    public TroopActivityDialogRallyItemController rallyItemPrefab;
    public float rowHeight = 200f;
    /// <summary>
    /// Shown when there is no rally to list.
    /// </summary>
    public GameObject emptyState;

    private readonly List<Activity> rallies = new List<Activity>();

    public override void OnShow()
    {
        base.OnShow();
        RealmStore.Instance.activities.Observe(OnActivitiesUpdate);
        if (tableView != null)
        {
            tableView.dataSource = this;
        }
        // The list is built now, so the table is filled before any activity changes.
        OnActivitiesUpdate();
    }

    public override void OnHide()
    {
        // The store may already be gone during teardown, so the unsubscribe is guarded.
        if (RealmStore.Instance != null)
        {
            RealmStore.Instance.activities.RemoveObservation(OnActivitiesUpdate);
        }
        base.OnHide();
    }

    private void OnActivitiesUpdate()
    {
        rallies.Clear();
        foreach (Activity activity in RealmStore.Instance.activities.Values)
        {
            if (IsListedRally(activity))
            {
                rallies.Add(activity);
            }
        }
        // Nullable.Compare puts a null date before any date, so rallies without one come first,
        // then the earliest.
        rallies.Sort((a, b) => Nullable.Compare(a.ScheduledOrStartDateTime, b.ScheduledOrStartDateTime));

        if (emptyState != null)
        {
            emptyState.SetActive(rallies.Count == 0);
        }
        if (tableView != null)
        {
            tableView.ReloadData();
        }
    }

    private static bool IsListedRally(Activity activity)
    {
        // A rally is listed only if it is a combat activity that has not ended and has a scheduled
        // time.
        if (activity == null || activity.activityType != ActivityType.COMBAT || activity.IsEnded || !activity.scheduledTime.HasValue)
        {
            return false;
        }
        return activity.OwnedByMeOrMyClan || activity.TargetingMe || activity.TargetingMyClan;
    }

    #region ITableViewDataSource

    public int GetNumberOfRowsForTableView(TableView tableView)
    {
        return rallies.Count;
    }

    public float GetHeightForRowInTableView(TableView tableView, int row)
    {
        return rowHeight;
    }

    public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        TroopActivityDialogRallyItemController cell = tableView.GetReusableCell(rallyItemPrefab.reuseIdentifier) as TroopActivityDialogRallyItemController;
        if (cell == null)
        {
            cell = Instantiate(rallyItemPrefab);
            cell.name = rallyItemPrefab.name;
        }
        // The row indexes the rallies list, so the list must change only just before ReloadData.
        cell.Setup(rallies[row], this);
        return cell;
    }

    #endregion
}
