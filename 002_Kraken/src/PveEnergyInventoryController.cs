/*
 * Inventory tab for PvE energy items. Setup takes an optional required amount, which OnShow passes
 * to the energy tracker before observing PvE energy and the user's items; OnHide stops both
 * observations. Each item update rebuilds a sorted list of PveEnergy counter units and reloads the
 * table. The table's rows are InventoryItemController cells whose actions call back into this
 * controller's Use.
 */
using System.Collections.Generic;
using JALMELIO;
using Newtonsoft.Json.Linq;
using Tacticsoft;

public class PveEnergyInventoryController : AbstractInventoryController
{
	public EnergyTrackingController energyTracker;

	private float requiredAmount;
	private List<InventoryCounterUnit> energyUnits = new List<InventoryCounterUnit>(16);

	public virtual float TargetValue
	{
		get
		{
			return requiredAmount;
		}
	}

	public override bool PermitOveruse {get { return true; }}
	
	public override void Use(InventoryCounterUnit inventoryCounterUnit, int amount)
	{
		// The energy sound plays only in the success callback; failures go to the shared failure
		// callback.
		ResourceManager.UsePveEnergyItems(inventoryCounterUnit.id, amount,
			KrakenUtility.GetDefaultSuccessCallback<JObject>(gameObject,
				(data) =>
				{
					AudioController.Instance.PlayInterfaceInventoryEnergyUsed();
				}),
			KrakenUtility.GetDefaultFailureCallback(gameObject));
	}

	public override void Setup(params object[] args)
	{
		// make sure that we have a required amount
		if (args.Length == 1)
		{
			// Only a single argument is read, and it must box a float; a boxed int would make this
			// unboxing cast throw.
			requiredAmount = (float) args[0];
		}
		// A negative amount is logged but still kept and passed on to the tracker.
		if (requiredAmount < 0.0f)
		{
			JALMELIO.Utility.Logging.LogError("must pass in a valid amount of required energy");
		}
	}

	public override void OnShow()
	{
		energyTracker.SetRequiredAmount(requiredAmount);
		energyTracker.StartObservation(EnergyType.PVE);

		Singleton<ItemStore>.Instance.userItems.Observe(OnUserItemsUpdate);
		// Called once directly so the list is filled before any item change arrives.
		OnUserItemsUpdate();
		StartCoroutine(DelayedTableRefresh());
	}

	public override void OnHide()
	{
		Singleton<ItemStore>.Instance.userItems.RemoveObservation(OnUserItemsUpdate);
		energyTracker.StopObservation();
	}

	private void OnUserItemsUpdate()
	{
		energyUnits.Clear();
		energyUnits.AddRange(Singleton<ItemStore>.Instance.GetItemsOfType<InventoryCounterUnit>(CounterUnitType.PveEnergy));
		energyUnits.Sort(new InventoryCounterUnitComparer());

		tableView.ReloadData();
	}

	public override int GetNumberOfRowsForTableView(TableView tableView)
	{ 
		return energyUnits.Count;
	}

	public override TableViewCell GetCellForRowInTableView(TableView tableView, int row)
	{
		InventoryItemController nextCell;
		TableViewCell tvc = tableView.GetOrCreateCell(itemPrefab, itemParent, itemPrefab.reuseIdentifier, out nextCell);

		// Values show as "x" followed by the whole number, so 5.0 becomes x5. Bulk buy and bulk
		// use are both on.
		nextCell.Setup(this, energyUnits[row], "x{0:F0}", true, true);

		return tvc;
	}
}
