/*
 * Lists teleport items for a chosen realm coordinate and sends a teleport there when one is used.
 * Setup stores the target x and y. Row 0 of the table is a header showing the route from the
 * user's city to that target, and the later rows show the teleport item list. OnShow and OnHide
 * add and remove an item-change observation that only reloads the table.
 */
using System.Collections.Generic;
using JALMELIO.Observation;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

public class TeleportInventoryController : AbstractInventoryController
{
    /// <summary>
    /// Built once on first access and shared by all instances, this list holds the single tech tree
    /// item with that id, cast to InventoryCounterUnit.
    /// </summary>
    private static List<InventoryCounterUnit> _teleportUnits = null;
    private static List<InventoryCounterUnit> TeleportUnits
    {
        get
        {
            if (_teleportUnits == null)
            {
                _teleportUnits = new List<InventoryCounterUnit> { Singleton<TechTreeStore>.Instance.techTree.items[1901000001] as InventoryCounterUnit };
            }
            return _teleportUnits;
        }
    }

    public TeleportInventoryHeaderController headerPrefab;
    private float headerPreferredHeight;

    private RealmCoordinate coordinate;

    protected override void OnAwake()
    {
        base.OnAwake();
        // Caches the header prefab's preferred height for row 0, which requires a LayoutElement
        // component on the prefab.
        headerPreferredHeight = headerPrefab.GetComponent<LayoutElement>().preferredHeight;
    }

    /// <summary>
    /// args[0] and args[1] must be boxed ints for x and y; fewer arguments or other types throw.
    /// </summary>
    public override void Setup(params object[] args)
    {
        this.coordinate = new RealmCoordinate
        {
            x = (int)args[0],
            y = (int)args[1],
        };
    }

    public override void OnShow()
    {
        Singleton<ItemStore>.Instance.userItems.Observe(OnUserItemsUpdate);
        OnUserItemsUpdate();
        StartCoroutine(DelayedTableRefresh());
    }

    public override void OnHide()
    {
        Singleton<ItemStore>.Instance.userItems.RemoveObservation(OnUserItemsUpdate);
    }

    public override void Clean()
    {
        // The target is reset before the base cleanup, so a reused screen does not keep the
        // previous coordinate.
        coordinate = RealmCoordinate.Empty;
        base.Clean();
    }

    public override void Use(InventoryCounterUnit inventoryCounterUnit, int amount)
    {
        // Any amount of 1 or less, including 0, sends the teleport request for the stored
        // coordinate; the chosen unit is not passed to the service.
        if (amount > 1)
        {
            KrakenScreenController.Instance.ShowAlertModal("Whoops", "Cannot use more than 1 teleport item at one time.");
        }
        else
        {
            WorldService.TeleportCall(gameObject, coordinate);
        }
    }

    public override int GetNumberOfRowsForTableView(TableView tableView)
    {
        // The extra row is the header at index 0.
        return TeleportUnits.Count + 1;
    }

    // Have the header be larger than normal
    public override float GetHeightForRowInTableView(TableView tableView, int row)
    {
        if (row == 0)
        {
            return headerPreferredHeight;
        }
        return base.GetHeightForRowInTableView(tableView, row);
    }

    public override TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        TableViewCell cell = null;
        if (row == 0)
        {
            TeleportInventoryHeaderController headerCell;
            cell = tableView.GetOrCreateCell(headerPrefab, itemParent, headerPrefab.reuseIdentifier, out headerCell);
            headerCell.Setup(coordinate.x, coordinate.y);
        }
        else
        {
            InventoryItemController inventoryItemController;
            cell = tableView.GetOrCreateCell(itemPrefab, itemParent, itemPrefab.reuseIdentifier, out inventoryItemController);
            // Item rows start at 1, so row - 1 indexes TeleportUnits.
            inventoryItemController.Setup(this, TeleportUnits[row - 1], null, null, true, false, true);
        }
        return cell;
    }

    /// <summary>
    /// The teleport list itself never changes, so an item change only reloads the table to rebind
    /// the cells.
    /// </summary>
    private void OnUserItemsUpdate()
    {
        tableView.ReloadData();
    }
}
