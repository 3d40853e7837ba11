/*
 * Inventory tab for shield items. Table row 0 is a header cell showing the shield timer, and the
 * rows after it are shield items. Setup fetches the current user's shield expiry tracker and
 * whether shielding is allowed, and both are passed on to the cells. OnShow and OnHide add and
 * remove the item observation that rebuilds the sorted shield list and reloads the table.
 */
using System;
using System.Collections.Generic;
using JALMELIO;
using Newtonsoft.Json.Linq;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

public class ShieldInventoryController : AbstractInventoryController
{
	public ShieldInventoryHeaderController headerPrefab;

	private float headerPreferredHeight;
	private List<InventoryCounterUnit> shields = new List<InventoryCounterUnit>(4);
	private AbstractTimerTracker shieldExpiryTracker;
    private bool canShield;

  protected override void OnAwake()
  {
    base.OnAwake();

    // The header height is read once from the prefab's LayoutElement, so headerPrefab must have
    // that component.
    LayoutElement le = headerPrefab.GetComponent<LayoutElement>();
    headerPreferredHeight = le.preferredHeight;
  }

	public override void Setup(params object[] args)
	{
		shieldExpiryTracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.SHIELD_EXPIRY,
			UserStore.Instance.gameUser.userId);
        canShield = WorldService.CanUserShield;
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
        // Only the tracker reference is dropped here; canShield keeps its value until the next
        // Setup.
        shieldExpiryTracker = null;
          base.Clean();
    }

  public override void Use(InventoryCounterUnit inventoryCounterUnit, int amount)
  {
    // Shields are applied one at a time, and any larger amount only raises an alert.
    if (amount > 1)
    {
      KrakenScreenController.Instance.ShowAlertModal("Whoops", "Cannot use more than 1 shield item.");
    }
    else
    {
      WorldService.ApplyShieldCall(gameObject, inventoryCounterUnit.id);
    }
  }

  private void OnUserItemsUpdate()
  {
    shields.Clear();
    shields.AddRange(Singleton<ItemStore>.Instance.GetItemsOfType<InventoryCounterUnit>(CounterUnitType.Shield));
    shields.Sort(new InventoryCounterUnitComparer());

    tableView.ReloadData();
  }

  public override int GetNumberOfRowsForTableView(TableView tableView)
  {
    // One extra row is added for the header, so even with no shields the table has one row.
    return shields.Count + 1;
  }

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
    TableViewCell tvc = null;

    if (row == 0)
    {
      ShieldInventoryHeaderController nextHeader;
      tvc = tableView.GetOrCreateCell(headerPrefab, itemParent, headerPrefab.reuseIdentifier, out nextHeader);
        nextHeader.Setup(shieldExpiryTracker, canShield);
	}
	else
	{
	  InventoryItemController nextItem;
	  tvc = tableView.GetOrCreateCell(itemPrefab, itemParent, itemPrefab.reuseIdentifier, out nextItem);
        // Item rows are offset by one for the header, so row 1 shows shields[0]. There is no modal
        // formatter, bulk use is off, and canShield decides whether the Use button can appear.
        nextItem.Setup(this, shields[row - 1], FormatShieldValue, null, true, false, canShield);
	}
		
    return tvc;
  }

  private string FormatShieldValue(float value)
  {
    // The value is read as seconds; for example, 3600 becomes a one-hour span.
    TimeSpan ts = TimeSpan.FromSeconds(value);
    return KrakenUtility.FormatAbbreviatedTimeSpan(ts, true);
  }
}
