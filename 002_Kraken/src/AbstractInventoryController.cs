using System.Collections;
using Newtonsoft.Json.Linq;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Content of one inventory tab: a table of item rows that this controller feeds and acts for.
/// Buying goes through points (jewels); an item the player has none of offers to buy one.
/// </summary>
public abstract class AbstractInventoryController : MonoBehaviour, ITableViewDataSource, IInventoryItemActionDelegate
{
    public TableView tableView;
    public InventoryItemController itemPrefab;
    public Transform itemParent;
    public float defaultRowHeight = 100f;

    private void Awake()
    {
        OnAwake();
    }

    protected virtual void OnAwake()
    {
        if (tableView != null)
        {
            tableView.dataSource = this;
        }
    }

    public virtual void Setup(params object[] args)
    {
    }

    public virtual void OnShow()
    {
    }

    public virtual void OnHide()
    {
    }

    /// <summary>
    /// Drops what the tab shows before it is destroyed or set up again.
    /// </summary>
    public virtual void Clean()
    {
        AssetStore.Instance.ClearQueriedAssets(this);
    }

    /// <summary>
    /// Reloads the table at the end of the frame, once the tab's layout has settled.
    /// </summary>
    protected IEnumerator DelayedTableRefresh()
    {
        yield return new WaitForEndOfFrame();
        if (tableView != null)
        {
            tableView.ReloadData();
        }
    }

    #region IInventoryItemActionDelegate

    public virtual float TargetValue
    {
        get { return 0f; }
    }

    /// <summary>
    /// Whether more items may be used than the target needs.
    /// </summary>
    public virtual bool PermitOveruse
    {
        get { return false; }
    }

    public abstract void Use(InventoryCounterUnit inventoryCounterUnit, int amount);

    public virtual void Buy(InventoryCounterUnit inventoryCounterUnit, int amount, System.Action onSuccess = null)
    {
        if (inventoryCounterUnit == null || amount <= 0)
        {
            return;
        }
        GameObject requester = gameObject;
        ActivityIndicatorController.StartActivityIndicator(requester, true);
        PointsManager.BuyItem(inventoryCounterUnit.id, amount, delegate(JObject data)
        {
            ActivityIndicatorController.StopActivityIndicator(requester);
            if (tableView != null)
            {
                tableView.ReloadData();
            }
            if (onSuccess != null)
            {
                onSuccess();
            }
        }, KrakenUtility.GetDefaultFailureCallback(requester));
    }

    public virtual void NoneOwned(InventoryCounterUnit inventoryCounterUnit)
    {
        if (inventoryCounterUnit == null)
        {
            return;
        }
        KrakenScreenController.Instance.ShowConfirmationModal(
            string.Format("No {0}", inventoryCounterUnit.name),
            string.Format("You don't have any {0}. Buy one?", inventoryCounterUnit.name),
            null,
            delegate { Buy(inventoryCounterUnit, 1); });
    }

    #endregion

    #region ITableViewDataSource

    public abstract int GetNumberOfRowsForTableView(TableView tableView);

    public virtual float GetHeightForRowInTableView(TableView tableView, int row)
    {
        LayoutElement layout = itemPrefab != null ? itemPrefab.GetComponent<LayoutElement>() : null;
        return layout != null && layout.preferredHeight > 0f ? layout.preferredHeight : defaultRowHeight;
    }

    public abstract TableViewCell GetCellForRowInTableView(TableView tableView, int row);

    #endregion
}
