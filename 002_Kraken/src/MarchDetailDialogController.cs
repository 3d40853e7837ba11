/*
 * Shows one march: a header naming the action, target and coordinates, a countdown with a progress
 * bar, recall and speed-up buttons, and a table listing troops three per row and resources two per
 * row, each section led by a total header. Setup splits the march components into these lists and
 * starts a once-per-second timer. OnShow subscribes to the march in the realm store, so any update
 * reruns Setup and a removal hides the dialog. OnHide drops the subscription, stops the timer and
 * clears the march. Table rows are worked out on demand from the two lists by index arithmetic.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using JALMELIO;
using JALMELIO.Extension;
using JALMELIO.Observation;
using JALMELIO.Utility;

using Newtonsoft.Json.Linq;

public class MarchDetailDialogController : KrakenDialogController, Tacticsoft.ITableViewDataSource
{
	public Tacticsoft.TableView tableView;
	
	
	#region TableView Cells
	
	public TroopRowItemController troopItemPrefab;
	
	public TroopRowHeaderController troopHeaderPrefab;
	
	
	public ResourceRowItemController resourceItemPrefab;
	
	public ResourceRowHeaderController resourceHeaderPrefab;
	#endregion
	
	
	public Text header;
	
	public Text timer;
	
	public Slider progress;
	
	
	public ButtonStyleController recallButton;
	
	
	public ButtonStyleController speedupButton;
	
	public Text speedupPrice;
	
	
	/// <summary>
	/// Height of the dialog's rect, read once in Awake.
	/// </summary>
	private float maxHeight;
	
	
	private March march;
	
	/// <summary>
	/// Sum of troop component sizes, shown in the troop header.
	/// </summary>
	private ulong marchTroopTotal;
	
	private ulong resourceItemTotal;
	
	/// <summary>
	/// Troop entries followed by at most one hero entry at the end.
	/// </summary>
	private readonly List<TroopRowItem> marchItems = new List<TroopRowItem>();
	
	private readonly List<ResourceRowItem> resourceItems = new List<ResourceRowItem>();
	
	
	#region Lifecycle
	
	protected override void Awake()
	{
		base.Awake();
		
		maxHeight = (transform as RectTransform).rect.height;
		
		tableView.dataSource = this;
	}
	
	public override void Setup(params object[] args)
	{
		// Stops the timer from any previous Setup, so a rerun from OnMarchUpdate does not stack
		// repeating invokes.
		CancelInvoke("UpdateMarchTimer");
		
		marchItems.Clear();
		resourceItems.Clear();
		
		if (args.Length != 1)
		{
			Logging.LogError("{0}: 1 parameter expected [(March) march], got {1}", Logging.GetLogPrefix(this), args.Length);
		}
		else
		{
			march = args[0] as March;
			marchTroopTotal = 0;
			resourceItemTotal = 0;
			
			// Separating the march components into troops, hero and resources
			RealmComponent heroItem = null;
			if (march.components != null)
			{
				foreach (RealmComponent item in march.components)
				{
					if (item.componentType == RealmComponentType.TROOP)
					{
						marchItems.Add(item.AsTroopItem());
						marchTroopTotal += item.size;
					}
					else if (item.componentType == RealmComponentType.DRAGON)
					{
						heroItem = item;
					}
					else if(item.componentType == RealmComponentType.RESOURCE)
					{
						resourceItems.Add(item.AsResourceItem());
						resourceItemTotal += item.size;
					}
				}
				
				// Added after the loop so the hero is the last cell in the troop grid; if several
				// dragon components appear, only the last one is kept.
				if (heroItem != null)
				{
					marchItems.Add(heroItem.AsHeroItem());
				}
			}
			
			speedupPrice.text = KrakenUtility.FormatDecimal(march.speedupCost, true);
			
			// Runs UpdateMarchTimer immediately and then every second.
			InvokeRepeating("UpdateMarchTimer", 0f, 1f);
		}
		
		
		ColorAssetContainer colorAsset = AssetContainerController.Instance.colorAsset;
		
		string groupText = string.Empty;
		
		if (march.targetGroupId != null)
		{
			// The tag colour shows whether the target group is the player's own; the name uses the
			// normal title colour. Rich text colour tags need the hex form.
			Color groupColor = GroupStore.Instance.groupId == march.targetGroupId ? colorAsset.textClan : colorAsset.textOther;
			groupText = string.Format("<color=#{0}>[{1}]</color><color=#{2}>{3}</color>", groupColor.ToHex(), march.targetGroupTag, colorAsset.titleNormal.ToHex(), march.targetName);
		}
		else
		{
			groupText = string.Format("<color=#{0}>{1}</color>", colorAsset.titleNormal.ToHex(), march.targetName);
		}
		
		header.text = string.Format("{0} {1} @ X: {2} Y: {3}", march.action, groupText, march.actionX, march.actionY);
		
		tableView.ReloadData();
		// Reloads and scrolls to the top so a new or updated march starts from the first row.
		tableView.scrollY = 0;
	}
	
	public override void OnShow()
	{
		base.OnShow();
		
		if (march != null)
		{
			// Any change to this march's key calls OnMarchUpdate.
			RealmStore.Instance.marches.ObserveKey(march.key, OnMarchUpdate);
		}
	}
	
	public override void OnHide()
	{
		if (march != null)
		{
			RealmStore.Instance.marches.RemoveObservationOnKey(march.key, OnMarchUpdate);
			
			CancelInvoke("UpdateMarchTimer");
			
			// Clearing march makes any leftover timer tick return early, and keeps a second OnHide
			// from unsubscribing again.
			march = null;
		}
		
		base.OnHide();
	}
	#endregion
	
	
	#region Events
	
	private void UpdateMarchTimer()
	{
		if (march == null) { return; }
		
		// Only the owner may recall a march that is not returning, or speed up a speedable one;
		// for anyone else both are disabled and the speed-up button is hidden.
		if (march.ownerUserId == UserStore.Instance.gameUser.userId)
		{
			recallButton.interactable = !march.returning;
			
			bool canSpeedup = march.speedable;
			speedupButton.gameObject.SetActive(canSpeedup);
			speedupButton.interactable = canSpeedup;
		}
		else
		{
			recallButton.interactable = false;
			
			speedupButton.gameObject.SetActive(false);
			speedupButton.interactable = false;
		}
		
		// Seconds left until arrival by server time, clamped so a late march shows zero.
		int timeLeft = (int)(KrakenUtility.TimestampToDateTime(march.arrivalTime) - TimeSyncStore.Instance.CurrentServerTime).TotalSeconds;
		timeLeft = Mathf.Max(0, timeLeft);
		
		timer.text = KrakenUtility.FormatTimeSpan(System.TimeSpan.FromSeconds(timeLeft));
		// Fraction of the trip done: departure 100, arrival 160 and 15 seconds left give 1 - 15/60
		// = 0.75.
		progress.value = 1f - (float)timeLeft / (float)(march.arrivalTime - march.departureTime);
	}
	
	/// <summary>
	/// Store observation handler: a null new value hides the dialog, otherwise Setup rebuilds
	/// everything from the new march.
	/// </summary>
	public void OnMarchUpdate(March oldValue, March newValue)
	{
		if (newValue == null)
		{
			KrakenScreenController.Instance.HideDialog<MarchDetailDialogController>();
		}
		else
		{
			Setup(newValue);
		}
	}
	#endregion
	
	
	#region ITableViewDataSource
	
	private int GetTroopRowCount()
	{
		// Ceiling of count / 3: 7 items give 3 rows, 0 give 0.
		return (marchItems.Count + 2) / 3;
	}
	
	private bool ShowTroopHeader()
	{
		return marchItems.Count > 0;
	}
	
	private int GetResourceRowCount()
	{
		// Ceiling of count / 2: 5 resources give 3 rows.
		return (resourceItems.Count + 1) / 2;
	}
	
	private bool ShowResourceHeader()
	{
		return resourceItems.Count > 0;
	}
	
	/// <summary>
	/// Maps a table row to its prefab and the slice of items it shows; the troop section (header,
	/// then item rows) comes first and the resource section follows. With 7 troops and 3 resources,
	/// rows 0 to 3 are troops (row 3 holds item 7 alone), row 4 is the resource header and rows 5
	/// to 6 are resources (row 6 holds one).
	/// </summary>
	private Tuple<Tacticsoft.TableViewCell, IList> GetCellPrefabAndData(int tableViewRow)
	{
		if (tableViewRow < GetTroopRowCount() + (ShowTroopHeader() ? 1 : 0))
		{			
			int troopTableViewRow = tableViewRow - 0;
			switch (troopTableViewRow)
			{
				case 0:
					return new Tuple<Tacticsoft.TableViewCell, IList>(troopHeaderPrefab, null);
				default:
					// Row r starts at item (r - 1) * 3, and the last row takes what is left: index
					// 6 with 7 items gives a range of 1.
					int troopItemsIndex = (troopTableViewRow - 1) * 3;
					int troopItemsRange = System.Math.Min(3, marchItems.Count - troopItemsIndex);
					IList troopRowItem = marchItems.GetRange(troopItemsIndex, troopItemsRange);
					
					return new Tuple<Tacticsoft.TableViewCell, IList>(troopItemPrefab, troopRowItem);
			}
		}
		else
		{			
			// Subtracts the troop section, including its header when shown, so the resource header
			// lands at 0.
			int resourceTableViewRow = tableViewRow - GetTroopRowCount() + (ShowTroopHeader() ? -1 : 0);
			switch (resourceTableViewRow)
			{
				case 0:
					return new Tuple<Tacticsoft.TableViewCell, IList>(resourceHeaderPrefab, null);
				default:
					int resourceItemsIndex = (resourceTableViewRow - 1) * 2;
					int resourceItemsRange = System.Math.Min(2, resourceItems.Count - resourceItemsIndex);
					IList resourceRowItem = resourceItems.GetRange(resourceItemsIndex, resourceItemsRange);
					
					return new Tuple<Tacticsoft.TableViewCell, IList>(resourceItemPrefab, resourceRowItem);
			}
		}
	}
	
	public int GetNumberOfRowsForTableView(Tacticsoft.TableView tableView)
	{
		// Number of total troops / 3, if not 0, +1 to separate
		int troopRowCount = GetTroopRowCount() + (ShowTroopHeader() ? 1 : 0);
		
		// Number of total resources / 2, if not 0, +1 to separate
		int resourceRowCount = GetResourceRowCount() + (ShowResourceHeader() ? 1 : 0);
		
		return troopRowCount + resourceRowCount;
	}
	
	/// <summary>
	/// Row 0 uses the troop header height; every other row, the resource header included, uses the
	/// troop item height.
	/// </summary>
	public float GetHeightForRowInTableView(Tacticsoft.TableView tableView, int row)
	{
		if (row == 0)
		{
			// Height of header
			return (troopHeaderPrefab.transform as RectTransform).rect.height;
		}
		
		// Height of everything else
		return (troopItemPrefab.transform as RectTransform).rect.height;
	}
	
	public Tacticsoft.TableViewCell GetCellForRowInTableView(Tacticsoft.TableView tableView, int row)
	{
		Tuple<Tacticsoft.TableViewCell, IList> prefabAndData = GetCellPrefabAndData(row);
		Tacticsoft.TableViewCell cellPrefab = prefabAndData.First;
		// Reuses a pooled cell with the chosen prefab's identifier, or instantiates one.
		Tacticsoft.TableViewCell cell = tableView.GetReusableCell(cellPrefab.reuseIdentifier);
		if (cell == null)
		{
			cell = Instantiate(cellPrefab);
		}
		
		if (cell is TroopRowHeaderController)
		{
			(cell as TroopRowHeaderController).Setup("Total Troops", marchTroopTotal);
		}
		else if (cell is TroopRowItemController)
		{
			IList dataList = prefabAndData.Second;
			
			// Empty slots in a short last row are passed as null.
			TroopRowItem item1 = dataList.Count >= 1 ? dataList[0] as TroopRowItem : null;
			TroopRowItem item2 = dataList.Count >= 2 ? dataList[1] as TroopRowItem : null;
			TroopRowItem item3 = dataList.Count >= 3 ? dataList[2] as TroopRowItem : null;
			
			(cell as TroopRowItemController).Setup(item1, item2, item3);
		}
		else if (cell is ResourceRowHeaderController)
		{
			(cell as ResourceRowHeaderController).Setup("Total Resources", resourceItemTotal);
		}
		else if (cell is ResourceRowItemController)
		{
			IList dataList = prefabAndData.Second;
			
			ResourceRowItem item1 = dataList.Count >= 1 ? dataList[0] as ResourceRowItem : null;
			ResourceRowItem item2 = dataList.Count >= 2 ? dataList[1] as ResourceRowItem : null;
			
			(cell as ResourceRowItemController).Setup(item1, item2);
		}
		
		return cell;
	}
	#endregion
	
	public void OnRecallButtonClicked()
	{
		// On success, stops the activity indicator and closes the realm menu.
		WorldService.RecallUserMarchCall(gameObject, march, delegate(JObject data) {
			ActivityIndicatorController.StopActivityIndicator(gameObject);
			KrakenScreenController.Instance.HideRealmMenu();
		}, KrakenUtility.GetDefaultFailureCallback(gameObject));
	}
	
	public void OnSpeedupButtonClicked()
	{
		WorldService.SpeedupUserMarchCall(gameObject, march, delegate(UserMarchPacket data) {
			ActivityIndicatorController.StopActivityIndicator(gameObject);
			AudioController.Instance.PlayInterfaceSpeedupCompleted("march");
			// Stays disabled only until the next timer tick, which sets it again from
			// march.speedable.
			speedupButton.interactable = false;
		}, KrakenUtility.GetDefaultFailureCallback(gameObject));
	}
}
