/*
 * Inventory tab for resource tokens of one resource type, with an optional header that tracks
 * progress toward a required amount. Setup takes the type and, optionally, the required amount;
 * with one argument the amount is -1, which turns the header off. OnShow loads the resource icon
 * and observes user items to rebuild a sorted token list for the table. When there is a
 * requirement, it also observes the displayed amount of that one resource and tweens the progress
 * bar and current text toward each new value. OnHide removes the observations, clears the icon and
 * finishes any running tween.
 */
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.Observation;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Newtonsoft.Json.Linq;
using TMPro;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

public class ResourceInventoryController : AbstractInventoryController 
{
	public GameObject headerMount;
	public Image resourceImage;
	public TextMeshProUGUI resourceText;
	public ProgressBarStyleController progressBar;
	public TextMeshProUGUI currentText;
	public TextMeshProUGUI requiredText;
	public float animInDuration = 1.0f;

	/// <summary>
	/// currentText uses insufficientColor while below the required amount and sufficientColor at or
	/// above it.
	/// </summary>
	public Color insufficientColor;
	public Color sufficientColor;

	private List<InventoryCounterUnit> resourceUnits = new List<InventoryCounterUnit>(32);
	private ResourceType resourceType;
	private float requiredAmount;
	/// <summary>
	/// currentAmount is the animated value on screen, not necessarily the latest stored amount.
	/// Setup resets it to 0, so the first update animates up from zero.
	/// </summary>
	private float currentAmount;

  private TweenerCore<float, float, FloatOptions> tweener;
  private float tweenValue;

  public override bool PermitOveruse
  {
    get { return true; }
  }

  /// <summary>
  /// A one-argument Setup stores -1, so only a two-argument Setup with a positive amount turns the
  /// header on.
  /// </summary>
  private bool HasRequirement
  {
    get { return requiredAmount > 0; }
  }

  public override void Use(InventoryCounterUnit inventoryCounterUnit, int amount)
  {
    ActivityIndicatorController.StartActivityIndicator(gameObject, true);
		ResourceManager.UseResourceTokens(inventoryCounterUnit.id, amount, KrakenUtility.GetDefaultSuccessCallback<JObject>(gameObject, 
      (data) =>
			{
        // The sound is picked from this tab's resource type; any other type plays nothing.
        switch (resourceType)
        {
        case ResourceType.FOOD:
            AudioController.Instance.PlayInterfaceInventoryFoodUsed();
            break;
        case ResourceType.GOLD:
            AudioController.Instance.PlayInterfaceInventoryGoldUsed();
            break;
        case ResourceType.STONE:
            AudioController.Instance.PlayInterfaceInventoryOreUsed();
            break;
        }
			}), 
      KrakenUtility.GetDefaultFailureCallback(gameObject));
  }
	

	public override void Setup(params object[] args)
	{
		if (args.Length == 1)
		{
			// args[0] must box a ResourceType and args[1] a float. Any other argument count leaves
			// both fields as they were.
			resourceType = (ResourceType) args[0];
			requiredAmount = -1.0f;
		}
		else if (args.Length == 2)
		{
			resourceType = (ResourceType) args[0];
			requiredAmount = (float) args[1];
		}

    // make sure that we have a valid resource type
    if (resourceType != ResourceType.FOOD && resourceType != ResourceType.GOLD && resourceType != ResourceType.STONE)
    {
      JALMELIO.Utility.Logging.LogError("must pass in a food, gold, or stone as a resource");
    }

    currentAmount = 0;
	}

  public override void OnShow()
  {
    // hidden by default until we are enabled
    resourceImage.enabled = false;
    // The image stays disabled until the sprite arrives in OnResourceAssetLoaded.
    AssetStore.Instance.GetRewardIconAssetAsync(this, Reward.Type.RESOURCE, (int)resourceType, SizeVarientSprite.Size.LARGE, OnResourceAssetLoaded);

    Singleton<ItemStore>.Instance.userItems.Observe(OnUserItemsUpdate);
    OnUserItemsUpdate();

    // HACK: this needs to be delayed since the setup data from the caller isn't set        
    StartCoroutine(DelayedTableRefresh());

    headerMount.SetActive(HasRequirement);
    if (HasRequirement)
    {
      resourceText.text = resourceType.ToStringCached();
      progressBar.Setup(0, requiredAmount);
      progressBar.SetProgress(currentAmount);
      requiredText.text = FormatResource(requiredAmount);

      // if we are a specific resource we only careabout that one
      ObservableDictionary<int, Resource> resources = Singleton<ResourceStore>.Instance.displayedResources;
      resources.ObserveKey((int) resourceType, OnResourceUpdate);
      // The current value is applied right away instead of waiting for a change notification.
      ResourceUpdate(resources[(int) resourceType]);
    }
  }

  public override void OnHide()
  {
    resourceImage.sprite = null;
    resourceImage.enabled = false;
    AssetStore.Instance.ClearQueriedAssets(this);

    // This removal runs unconditionally, even when OnShow added no key observation because there
    // was no requirement.
    Singleton<ResourceStore>.Instance.displayedResources.RemoveObservationOnKey((int) resourceType, OnResourceUpdate);

    if (tweener != null)
    {
      // Complete jumps the tween to its end value, so the last target is written before
      // observation stops.
      tweener.Complete ();
      tweener = null;
    }

    Singleton<ItemStore>.Instance.userItems.RemoveObservation(OnUserItemsUpdate);
  }

  private void OnResourceAssetLoaded(Sprite asset)
  {
    resourceImage.sprite = asset;
    resourceImage.enabled = true;
  }

  private void OnUserItemsUpdate()
  {
    resourceUnits.Clear();
    // Only tokens whose ResourceType matches this tab's type are kept.
    List<ResourceTokenCounterUnit> units = Singleton<ItemStore>.Instance.GetItemsOfType<ResourceTokenCounterUnit>(CounterUnitType.ResourceToken,
      (unit) => {return unit.ResourceType == resourceType;});
    
    for (int i = 0; i < units.Count; ++i)
    {
      resourceUnits.Add(units[i]);
    }
    resourceUnits.Sort(new InventoryCounterUnitComparer());

    tableView.ReloadData();
  }

  private void OnResourceUpdate(Resource oldValue, Resource newValue)
  {
    ResourceUpdate(newValue);
  }

  private void ResourceUpdate(Resource newValue)
  {
    // A running tween is finished first, so the next one starts from the previous target. For
    // example, a jump to 300 while a tween toward 200 is running first snaps to 200.
    if (tweener != null)
    {
      tweener.Complete ();
      tweener = null;
    }
		
    float tweenDuration = animInDuration * Mathf.Clamp (Mathf.Abs (newValue.amount - currentAmount), 0,
      requiredAmount) / requiredAmount;

    // Tweens from currentAmount to the new amount over one second with an out-cubic ease, going
    // through the getter and setter below.
    tweener = DOTween.To (GetAmountForTweening, SetAmountForTweening,  newValue.amount, 1f)
			.SetEase (Ease.OutCubic).OnComplete (OnTweenComplete);
  }

  private string FormatResource(float amount)
  {
    // Amounts for types other than villager are floored; for example, 1234.7 becomes 1234 before
    // formatting.
    amount = (resourceType == ResourceType.VILLAGER) ? ((int) (amount*100))/100f : Mathf.Floor(amount);
    return KrakenUtility.FormatTruncatedDecimal((long)amount, true, true);
  }

  private float GetAmountForTweening()
  {
    return currentAmount;
  }

  private void SetAmountForTweening(float amount)
  {
    // Each tween step updates the bar, the text and its colour. For example, with 500 required,
    // 499.9 shows as insufficient and 500 as sufficient.
    currentAmount = amount;
    progressBar.SetProgress(amount);
    currentText.text = FormatResource (amount);

    if (amount < requiredAmount)
    {
      currentText.color = insufficientColor;
    }
    else 
    {
      currentText.color = sufficientColor;
    }
  }

  private void OnTweenComplete()
  {
    tweener = null;
  }

  public override int GetNumberOfRowsForTableView(TableView tableView)
  {
    return resourceUnits.Count;
  }

  public override TableViewCell GetCellForRowInTableView(TableView tableView, int row)
  {
    InventoryItemController.InventoryValueFormatter formatter = 
      delegate(float value)
      {
        // The row value is cut to a whole number before formatting, and this same formatter serves
        // both the row and the modal.
        return KrakenUtility.FormatDecimal((long) value, true, true);
      };

    InventoryItemController nextCell;
    TableViewCell tvc = tableView.GetOrCreateCell(itemPrefab, itemParent, itemPrefab.reuseIdentifier, out nextCell);

    nextCell.Setup(this, resourceUnits[row], formatter, formatter);
    return tvc;
  }
}
