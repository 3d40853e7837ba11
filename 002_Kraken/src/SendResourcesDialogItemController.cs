/*
 * Controls one table row for a single resource type in the send-resources dialog: a slider from
 * zero to the player's displayed amount of that resource, a count label and a tax label. Slider
 * moves are clamped to the parent's remaining carry space and passed back through
 * SetResourceCount, which keeps the dialog total in step. Setup must run before the slider is
 * used, because it sets the parent, type and tax rate and reads the current resource amount.
 */
using System;
using JALMELIO.Extension;
using JALMELIO.Observation;
using JALMELIO.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SendResourcesDialogItemController : Tacticsoft.TableViewCell, ISliderMenuActionSource
{
	public Image frame;

	public Text countText;

	public Text taxText;

	public CustomSliderView sliderMenu;

	public Image sliderFill;

	public RectTransform sliderHandle;

	private SendResourcesDialogController parent;

	private ResourceType resourceType;

	private long selectedCount;

	private float maxCount;

	private int taxRate;

	private ObservableDictionary<int, Resource> displayedResources;

	public override void Clean()
	{
		CancelInvoke();
		AssetStore.Instance.ClearQueriedAssets(this);
		base.Clean();
	}

	public void Setup(SendResourcesDialogController parent, ResourceType resourceType, long selectedCount, int taxRate)
	{
		// Clean first cancels invokes and clears asset queries left from this cell's previous use.
		Clean();
		this.parent = parent;
		this.resourceType = resourceType;
		this.selectedCount = selectedCount;
		this.taxRate = taxRate;
		frame.sprite = AssetStore.Instance.GetRewardIconAsset(this, Reward.Type.RESOURCE, (int)resourceType, SizeVarientSprite.Size.SMALL);
		UpdateCountText();
		sliderMenu.minValue = 0f;
		sliderMenu.currentValue = selectedCount;
		displayedResources = Singleton<ResourceStore>.Instance.displayedResources;
		OnResourcesUpdate();
		sliderMenu.SetActionSource(this);
	}

	public void OnResourcesUpdate(Resource oldValue, Resource newValue)
	{
		OnResourcesUpdate();
	}

	private void OnResourcesUpdate()
	{
		Resource resource = displayedResources[(int)resourceType];
		// The amount is floored, so the slider maximum is a whole number.
		maxCount = Mathf.Floor(resource.amount);
		sliderMenu.maxValue = maxCount;
		UpdateCountText();
	}

	public void OnSliderValueChanged(float value)
	{
		// The slider value is rounded, so fractional moves that round to the same whole count do
		// nothing.
		float num = Mathf.Round(sliderMenu.currentValue);
		if (num != (float)selectedCount)
		{
			long availableResourceSpace = parent.GetAvailableResourceSpace();
			// For example, with 200 selected and 300 space left, sliding to 700 is cut back to
			// 500, and the slider is moved to 500.
			if (num - (float)selectedCount > (float)availableResourceSpace)
			{
				num = (float)selectedCount + (float)availableResourceSpace;
				sliderMenu.currentValue = num;
			}
			parent.SetResourceCount(resourceType, (long)num);
			selectedCount = (long)num;
			UpdateCountText();
		}
	}

	private long CalculateTaxedAmount(long selectedCount)
	{
		// taxRate is a share of DATA_PERCENTAGE_BASE, and the result is truncated toward zero.
		return (long)((double)selectedCount * ((double)taxRate / (double)AttributeUtility.DATA_PERCENTAGE_BASE));
	}

	private void UpdateCountText()
	{
		countText.text = string.Format("{0:n0}/{1:n0}", selectedCount, maxCount);
		// With nothing selected, the label shows the rate instead of an amount.
		if (selectedCount > 0)
		{
			taxText.text = string.Format("Tax: -{0:n0}", CalculateTaxedAmount(selectedCount));
		}
		else
		{
			taxText.text = string.Format("Tax: ({0:p})", taxRate / AttributeUtility.DATA_PERCENTAGE_BASE);
		}
	}
}
