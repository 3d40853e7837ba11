/*
 * Lets the player pick amounts of gold, food and stone to send to another player's site, limited
 * by a carry cap and charged at a tax rate, both read from AttributeStore. The table view asks
 * this class for one row per allowed resource type. Each row's item controller reports slider
 * changes back through SetResourceCount, which keeps the running total that
 * GetAvailableResourceSpace and the cap text rely on. Attribute observers are added in OnShow and
 * removed in OnHide, and every attribute change re-queries cap and tax and reloads the table.
 * Sending starts a resource march with the selected counts.
 */
using System;
using System.Collections.Generic;
using JALMELIO.Observation;
using JALMELIO.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SendResourcesDialogController : KrakenDialogController, Tacticsoft.ITableViewDataSource
{
	public SendResourcesDialogItemController resourceItemPrefab;

	public Tacticsoft.TableView tableView;

	public Text recipientText;

	public Text carryCapText;

	public ButtonStyleController sendButton;

	/// <summary>
	/// The order of this array is the table row order. Awake seeds a count for each entry, so the
	/// lookups in SetResourceCount and OnSendButtonClicked only use these three types.
	/// </summary>
	private ResourceType[] resourceTypesAllowed = new ResourceType[3]
	{
		ResourceType.GOLD,
		ResourceType.FOOD,
		ResourceType.STONE
	};

	private float sendCap;

	private int sendTax;

	private Dictionary<ResourceType, long> selectedResourceCounts;

	private Site site;

	/// <summary>
	/// Holds the sum of all values in selectedResourceCounts. SetResourceCount updates it by the
	/// difference between the new and old count rather than recomputing the sum.
	/// </summary>
	private long _currentSelectedResourcesTotal;

	public long currentSelectedResourcesTotal
	{
		get
		{
			return _currentSelectedResourcesTotal;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		tableView.dataSource = this;
		// Seeding every allowed type with zero lets SetResourceCount read the old count without a
		// missing-key case.
		selectedResourceCounts = new Dictionary<ResourceType, long>(new ResourceTypeEqualityComparer());
		ResourceType[] array = resourceTypesAllowed;
		foreach (ResourceType key in array)
		{
			selectedResourceCounts[key] = 0L;
		}
	}

	public override void Setup(params object[] args)
	{
		// Exactly one argument is required. Any other count only logs an error and leaves site
		// unset.
		if (args.Length < 1 || args.Length > 1)
		{
			JALMELIO.Utility.Logging.LogError("{0}: 1 parameter expected [(Site) site], got {1}", JALMELIO.Utility.Logging.GetLogPrefix(this), args.Length);
		}
		else
		{
			site = (args[0] as Site);
			ColorAssetContainer colorAsset = AssetContainerController.Instance.colorAsset;
			string text = KrakenUtility.FormatUsernameWithColor(site.ownerUsername, site.ownerGroupId, site.ownerGroupName, colorAsset.titleNormal, colorAsset.textClan, colorAsset.textOther, false);
			recipientText.text = "to " + text + " @ X: " + site.x + " Y: " + site.y;
		}
	}

	public override void OnShow()
	{
		base.OnShow();
		Singleton<AttributeStore>.Instance.attributes.ObserveKey(AttributeKey.RESOURCE_SENDING_CAP_ADDITION, OnAttributesUpdate);
		Singleton<AttributeStore>.Instance.attributes.ObserveKey(AttributeKey.RESOURCE_SENDING_TAX_ADDITION, OnAttributesUpdate);
		// Called once directly, so cap, tax and rows are filled before any attribute change
		// arrives.
		OnAttributesUpdate();
	}

	public override void OnHide()
	{
		Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey(AttributeKey.RESOURCE_SENDING_CAP_ADDITION, OnAttributesUpdate);
		Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey(AttributeKey.RESOURCE_SENDING_TAX_ADDITION, OnAttributesUpdate);
		base.OnHide();
	}

	public void OnAttributesUpdate(object oldValue, object newValue)
	{
		OnAttributesUpdate();
	}

	private void OnAttributesUpdate()
	{
		sendCap = Singleton<AttributeStore>.Instance.Query(AttributeType.RESOURCE_SENDING_CAP);
		// The tax is truncated to an int. The rows later divide it by
		// AttributeUtility.DATA_PERCENTAGE_BASE to get a rate.
		sendTax = (int)Singleton<AttributeStore>.Instance.Query(AttributeType.RESOURCE_SENDING_TAX);
		UpdateCapText();
		tableView.ReloadData();
	}

	private void UpdateCapText()
	{
		ColorAssetContainer colorAsset = AssetContainerController.Instance.colorAsset;
		// At or above the cap the text reads "Reached". Otherwise both numbers are shown; for
		// example, 4000 selected against a cap of 10000 shows 4000 / 10000 as formatted by
		// FormatDecimal.
		if ((float)currentSelectedResourcesTotal >= sendCap)
		{
			carryCapText.text = "Reached";
			carryCapText.color = colorAsset.textWarning;
		}
		else
		{
			carryCapText.text = string.Format("{0} / {1}", KrakenUtility.FormatDecimal(currentSelectedResourcesTotal, false, false), KrakenUtility.FormatDecimal((long)sendCap, false, false));
			carryCapText.color = colorAsset.textNormal;
		}
	}

	public void OnSendButtonClicked()
	{
		// Nothing is sent if the pre-march check fails or nothing is selected. The activity
		// indicator started here is stopped in OnSendMarchSuccess.
		if (KrakenUtility.PreMarchCheck() && currentSelectedResourcesTotal > 0)
		{
			ActivityIndicatorController.StartActivityIndicator(base.gameObject, true);
			long gold = selectedResourceCounts[ResourceType.GOLD];
			long food = selectedResourceCounts[ResourceType.FOOD];
			long stone = selectedResourceCounts[ResourceType.STONE];
			// Wood is not among the allowed types, so it is always sent as zero.
			long wood = 0L;
			WorldManager.SendUserResourceMarch(site.objectId, site.x, site.y, gold, food, stone, wood, new RemoteSuccessCallback<UserMarchPacket>(OnSendMarchSuccess), KrakenUtility.GetDefaultFailureCallback(base.gameObject, null, null, false), false);
		}
	}

	public void OnSendMarchSuccess(UserMarchPacket marchPacket)
	{
		ActivityIndicatorController.StopActivityIndicator(base.gameObject);
		// All screens are hidden first. If the response carries the requested march, the realm
		// view is opened, and the callback passed to NavigateToRealm follows that march.
		KrakenScreenController.Instance.HideAll();
		March request = marchPacket.RequestMarch;
		if (request != null)
		{
			SingletonBehaviour<NavigationController>.Instance.NavigateToRealm(null, delegate
			{
				WorldService.FollowUserMarchConditionally(request);
			});
		}
	}

	public long GetAvailableResourceSpace()
	{
		// This can go negative when an attribute update lowers the cap below the current total;
		// for example, a cap of 5000 with 6000 selected gives -1000.
		return (long)sendCap - currentSelectedResourcesTotal;
	}

	public void SetResourceCount(ResourceType resourceType, long newCount)
	{
		long num = selectedResourceCounts[resourceType];
		// For example, raising a count from 300 to 500 adds 200 to the total, and lowering it from
		// 300 to 100 subtracts 200.
		long num2 = newCount - num;
		selectedResourceCounts[resourceType] = newCount;
		_currentSelectedResourcesTotal += num2;
		UpdateCapText();
	}

	public int GetNumberOfRowsForTableView(Tacticsoft.TableView tableView)
	{
		return resourceTypesAllowed.Length;
	}

	public float GetHeightForRowInTableView(Tacticsoft.TableView tableView, int row)
	{
		RectTransform rectTransform = resourceItemPrefab.transform as RectTransform;
		return rectTransform.rect.height;
	}

	public Tacticsoft.TableViewCell GetCellForRowInTableView(Tacticsoft.TableView tableView, int row)
	{
		Tacticsoft.TableViewCell tableViewCell = resourceItemPrefab;
		// A pooled cell with the prefab's reuse identifier is reused when one is free; otherwise
		// the prefab is instantiated.
		Tacticsoft.TableViewCell tableViewCell2 = tableView.GetReusableCell(tableViewCell.reuseIdentifier);
		if (tableViewCell2 == null)
		{
			tableViewCell2 = UnityEngine.Object.Instantiate(tableViewCell);
		}
		ResourceType resourceType = resourceTypesAllowed[row];
		tableViewCell2.name = "SendResourcesDialogResourceCell";
		(tableViewCell2 as SendResourcesDialogItemController).Setup(this, resourceType, selectedResourceCounts[resourceType], sendTax);
		return tableViewCell2;
	}
}
