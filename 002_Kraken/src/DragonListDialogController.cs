/*
 * Dialog listing the user's dragons in a recycled TableView, acting as its data source. OnShow
 * subscribes to hero and item store changes, rebuilds the list and scrolls to the top. OnHide
 * removes both observations and cleans relic items on the visible summoned cells. OnDragonsUpdate
 * keeps heroes with shards or unlocked ones, sorts them by sort and reloads the table. Each row's
 * prefab (summoned, hatchable or unowned) sets both its height and the reuse identifier used for
 * recycling.
 */
using JALMELIO;
using System.Collections.Generic;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

public class DragonListDialogController : KrakenDialogController, ITableViewDataSource
{
	public Button sortButton;
	public TableView tableView;

	public DragonListDialogSummonedItemController summonedPrefab;
	public DragonListDialogItemController canSummonPrefab;
	public DragonListDialogItemController unownedPrefab;

	public ObjectPool relicItemPool;

	public UserHero.Sort sort = UserHero.Sort.HERO_TYPE;
	/// <summary>
	/// Reused across updates; OnDragonsUpdate clears and refills it, and row indices index into it.
	/// </summary>
	private readonly List<UserHero> userHeroes = new List<UserHero>();

	#region Lifecycle

	protected override void Awake()
	{
		base.Awake();

		// Assigned in Awake so the table has its source before OnShow reloads it.
		tableView.dataSource = this;
	}

	public override void OnShow()
	{
		base.OnShow();
		Singleton<HeroStore>.Instance.userHeroes.Observe (OnDragonsUpdate);
		Singleton<ItemStore>.Instance.userItems.Observe (ReloadRelicItems);
		OnDragonsUpdate ();
		tableView.scrollY = 0f;
	}

	public override void OnHide()
	{
		Singleton<HeroStore>.Instance.userHeroes.RemoveObservation (OnDragonsUpdate);
		Singleton<ItemStore>.Instance.userItems.RemoveObservation (ReloadRelicItems);

		// Only cells in the visible range, from up to from + count - 1, are checked; rows outside
		// it are not visited.
		for(int a = tableView.visibleRowRange.from; a < tableView.visibleRowRange.from + tableView.visibleRowRange.count; ++a)
		{
			var cell = tableView.GetCellAtRow (a);
			if (cell != null && cell is DragonListDialogSummonedItemController) 
			{
				((DragonListDialogSummonedItemController)cell).CleanRelicItems ();
			}
		}

		base.OnHide();
	}

	#endregion Lifecycle

	#region On Sort Button Clicked
	public void OnSortButtonClicked()
	{
	}
	#endregion On Sort Button Clicked

	#region Update Dragons
	private void OnDragonsUpdate()
	{
		userHeroes.Clear ();

		foreach (var userHero in Singleton<HeroStore>.Instance.userHeroes.Values)
		{
			// Heroes with no shards that are still locked are left out of the list.
			if (userHero.shards > 0 || userHero.unlocked) 
			{
				userHeroes.Add (userHero);
			}
		}
			
		SortDragons ();
	}

	/// <summary>
	/// The comparison is negated, so rows come in the reverse of UserHeroSortExtension.Compare's
	/// order for the current sort.
	/// </summary>
	private void SortDragons()
	{
		// Sort by item and type criteria
		userHeroes.Sort((UserHero a, UserHero b) => -UserHeroSortExtension.Compare(sort, a, b));

		// Reload
		tableView.ReloadData ();
	}

	#endregion Update Dragons

	public void ReloadRelicItems()
	{
		for(int a = tableView.visibleRowRange.from; a < tableView.visibleRowRange.from + tableView.visibleRowRange.count; ++a)
		{
			var cell = tableView.GetCellAtRow (a);
			if (cell != null && cell is DragonListDialogSummonedItemController) 
			{
				((DragonListDialogSummonedItemController)cell).ReloadRelicItems ();
			}
		}
	}

	#region TableView Data Source
	public int GetNumberOfRowsForTableView(TableView tableView)
	{
		return userHeroes.Count;
	}

	/// <summary>
	/// Checked in order: an active hero is always shown as summoned, even if CanHatch would also be
	/// true.
	/// </summary>
	TableViewCell GetPrefabForRow (TableView tableView, int row)
	{
		UserHero userHero = userHeroes [row];
		if (userHero.active) {
			return summonedPrefab;
		} else if (userHero.CanHatch ()) {
			return canSummonPrefab;
		} else {
			return unownedPrefab;
		}
	}

	public float GetHeightForRowInTableView(TableView tableView, int row)
	{
		var prefab = GetPrefabForRow (tableView, row);
		// Reads the prefab's own RectTransform height, so each row height is fixed by its prefab
		// type.
		return ((RectTransform)prefab.transform).rect.height;
	}

	public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
	{
		TableViewCell prefab = GetPrefabForRow (tableView, row);

		// A recycled cell is used when one with the prefab's reuse identifier is free; otherwise a
		// new instance is named after the prefab.
		TableViewCell cell = tableView.GetReusableCell (prefab.reuseIdentifier);
		if (cell == null) {
			cell = Instantiate(prefab);
			cell.name = prefab.name;
		}

		// Relies on every row prefab being a DragonListDialogItemController so the cast and Setup
		// succeed.
		UserHero userHero = userHeroes [row];
		(cell as DragonListDialogItemController).Setup(this, userHero);

		return cell;
	}

	public void OnCellVisibilityChanged(int row, bool visible)
	{
		// Rows that scroll out of view are cleaned through OnHide, which clears their pending
		// asset queries.
		if (!visible) {
			var cell = (DragonListDialogItemController)tableView.GetCellAtRow (row);
			if (cell) {
				cell.OnHide ();
			}
		}
	}
	#endregion TableView Data Source
}
