/*
 * Confirms destroying the building on one land plot and shows the destruction's progress once it
 * is running. Setup stores the land id and resets the cached building id and level to -1, which
 * forces a full refresh on the first land update. OnShow observes that land and calls OnLandUpdate
 * once with its current value. Each update reloads the building and stats when they change,
 * refreshes the header, icon and power lines, and lets UpdateDestruction switch the footer between
 * cost-and-button mode and timer mode. OnDestroyPressed only sends the start request, and the
 * footer changes on a later land update.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using JALMELIO.Utility;
using JALMELIO.Extension;


public class DestroyDetailDialogController : KrakenDialogController
{

	[Header("Header Components")]
	public Text header;
	public Image icon;
	public Text description;
	public Text powerText;
	
	[Header("Footer Costs")]
	public GameObject costContainer;
	public GameObject resourceCostContainer;
	public GameObject goldCostContainer;
	public Text goldCost;
	public GameObject foodCostContainer;
	public Text foodCost;
	public GameObject timeCostContainer;
	public Text timeCost;

	[Header("Footer Timers")]
	public Text timerText;
	public ProgressBarTimerDriver timerProgress;

	[Header("Footer Buttons")]
	public ButtonStyleController destroyButton;
	public Text destroyButtonText;
	public Image destroyButtonCostIcon;
	public ButtonStyleTimerDriver timerButton;

	private int landId;
	private int buildingId;
	private int buildingLevel;
	/// <summary>
	/// Set to true by Setup. On the first update, refreshTopCard is normally true as well, so
	/// UpdateDestruction runs then.
	/// </summary>
	private bool underDestruction;

	private Building building;
	private BuildingStats stats;

	public override void Setup(params object[] args)
	{
		// Exactly one argument is required. Convert.ToInt32 accepts any convertible boxed value,
		// such as a long or a numeric string.
		if(args.Length != 1)
		{
			Logging.LogError("{0}: 1 parameter expected [(int) landId], got {1}", Logging.GetLogPrefix(this), args.Length);
			return;
		}

		landId = Convert.ToInt32(args[0]);

		buildingId = -1;
		buildingLevel = -1;
		underDestruction = true;
	}

	public override void OnShow()
	{
		LandStore.Instance.lands.ObserveKey(landId, OnLandUpdate);
		// This first call passes null for oldLand, which OnLandUpdate never reads.
		OnLandUpdate(null, LandStore.Instance.lands.GetValueOrDefault(landId));
		
		base.OnShow();
	}

	public override void OnHide()
	{
		LandStore.Instance.lands.RemoveObservationOnKey(landId, OnLandUpdate);
		// Calling the timer drivers with no tracker detaches them while the dialog is hidden.
		timerButton.Setup();
		timerProgress.Setup((_TimerTracker)null);

		base.OnHide();
	}

	public override void OnPop()
	{
		assetStore.ClearQueriedAssets(this);
		icon.sprite = null;
		
		base.OnPop();
	}

	protected void OnLandUpdate(Land oldLand, Land newLand)
	{
		// A missing land or building closes every dialog. That includes the moment a destruction
		// finishes and the building is removed.
		if(newLand == null || newLand.userBuilding == null)
		{
			KrakenScreenController.Instance.HideDialogs();
			return;
		}

		bool refreshTopCard = false;
		// The building is re-resolved only when its id changes. An unknown id logs an error and
		// closes every dialog.
		if(buildingId != newLand.userBuilding.levelRegenUnitId)
		{
		    refreshTopCard = true;

			buildingId = newLand.userBuilding.levelRegenUnitId;

			if(!TechTreeStore.Instance.techTree.buildings.TryGetValue(buildingId, out building))
			{
				Logging.LogError("{0}: Unknown building id: LandId{1} LevelRegenUnitId:{2}", Logging.GetLogPrefix(this), landId, buildingId);
				KrakenScreenController.Instance.HideDialogs();
				return;
			}
		}

		// Stats belong to the building, so a new building forces a stats lookup even if the level
		// is unchanged.
		if(buildingLevel != newLand.userBuilding.level || refreshTopCard)
		{
		    refreshTopCard = true;

			buildingLevel = newLand.userBuilding.level;

			if(!building.stats.TryGetValue(buildingLevel, out stats))
			{
				Logging.LogError("{0}: Unknown building level: LandId{1} LevelRegenUnitId:{2} StatsId:{3}", Logging.GetLogPrefix(this), landId, buildingId, buildingLevel);
				KrakenScreenController.Instance.HideDialogs();
				return;
			}
		}
		
		if(refreshTopCard)
		{ 
			header.text = string.Format("DESTROY {0}", building.name.ToUpper());
			assetStore.ClearQueriedAssets(this);
			assetStore.GetCityBuildingSpriteAsync(this, buildingId, buildingLevel, delegate(Sprite sprite) {
				icon.sprite = sprite; 	
			});
			
			// The power line shows only when the stats carry a power-addition attribute. It is
			// formatted with a leading minus, for example 150 becomes "-150" followed by the
			// attribute's display name.
			if(stats.attributes.ContainsKey(AttributeKeyExtension.GetDatabaseKey(AttributeKey.BUILDING_POWER_ADDITION)))
			{
			    int power = (int) stats.attributes[AttributeKeyExtension.GetDatabaseKey(AttributeKey.BUILDING_POWER_ADDITION)];
			    AttributeStringContainer attributeStrings = AssetStore.Instance.GetAttributeStrings(this);
			    AttributeRenderOptions options = attributeStrings.GetAttributeRenderOptions(AttributeKey.BUILDING_POWER_ADDITION);
			    powerText.text = string.Format("-{0} {1}", KrakenUtility.FormatDecimal(power, true, true), options.name);
			    powerText.gameObject.SetActive(true);
			} else {
			    powerText.gameObject.SetActive(false);
			}
		}

		// Destruction is recognized as a construction with level 0 or below. A construction with
		// level 3 counts as not destroying.
		bool under_destruction = newLand.construction != null && (newLand.construction.level <= 0);
		// This runs when the state flips, on every update while destroying (re-binding the
		// timers), and after a top-card refresh.
		if(underDestruction != under_destruction || under_destruction || refreshTopCard)
		{
			underDestruction = under_destruction;
			UpdateDestruction(under_destruction ? newLand.construction : null);
		}
	}

	protected void UpdateDestruction(Construction construction)
	{
		// Timer mode hides the costs and shows progress and the timer button. All three
		// timer-button callbacks speed up the same tracker.
		if(construction != null)
		{
			description.text = string.Format("Destroying this {0} is delicate work. It might take us a while...", building.name);
			var tracker = (ConstructionTimerTracker) TimerTrackingController.Instance.GetTracker(TimerType.CONSTRUCTION, landId);

			costContainer.gameObject.SetActive(false);

			timerProgress.Setup(tracker);
			timerText.gameObject.SetActive(true);
			timerProgress.gameObject.SetActive(true);

			timerButton.gameObject.SetActive(true);
			timerButton.Setup(tracker, null, null, delegate() {
                LandService.ConstructionSpeedup(this.gameObject, tracker);
            }, delegate() {
                LandService.ConstructionSpeedup(this.gameObject, tracker);
            }, delegate() {
                LandService.ConstructionSpeedup(this.gameObject, tracker);
            }, null);
			destroyButton.gameObject.SetActive(false);
		}else{
			// A null destroyText falls back to a fixed prompt.
			description.text = stats.destroyText != null ? stats.destroyText : "Are you sure you want to destroy this magnificent work of art?";

			// Each raw destroy cost passes through AttributeStore.Query as a construction cost and
			// is truncated to int.
			var costRes1 = (int) AttributeStore.Instance.Query(AttributeType.CONSTRUCTION_COST, stats.destroyCostRes1, AttributeContext.NONE, AttributeTarget.GENERAL);
			var costRes2 = (int) AttributeStore.Instance.Query(AttributeType.CONSTRUCTION_COST, stats.destroyCostRes2, AttributeContext.NONE, AttributeTarget.GENERAL);
			var costRes3 = (int) AttributeStore.Instance.Query(AttributeType.CONSTRUCTION_COST, stats.destroyCostRes3, AttributeContext.NONE, AttributeTarget.GENERAL);
			
			// When the first two costs are both positive, both show in the resource container and
			// the button reads "Destroy". The inner SetActive conditions are therefore always
			// true. Otherwise the button shows one icon and the larger of the first two costs. For
			// example, 0 and 500 show "500".
			if(costRes1 > 0 && costRes2 > 0)
			{
				resourceCostContainer.SetActive(true);
				goldCostContainer.SetActive(costRes1 > 0);
				goldCost.text = KrakenUtility.FormatDecimal(costRes1, true, false);
				foodCostContainer.SetActive(costRes2 > 0);
				foodCost.text = KrakenUtility.FormatDecimal(costRes2, true, false);
				destroyButtonText.text = "Destroy";
				destroyButtonCostIcon.gameObject.SetActive(false);
			} else {
				resourceCostContainer.SetActive(false);

				var resource = Resource.GetResourceTypeFromCost(costRes1, costRes2, costRes3);
				destroyButtonCostIcon.sprite = AssetStore.Instance.GetRewardBtnAsset(this, Reward.Type.RESOURCE, (int) resource, SizeVarientSprite.Size.NONE);
				var cost = Mathf.Max(costRes1, costRes2);
				destroyButtonText.text = KrakenUtility.FormatDecimal(cost, true, true);
				destroyButtonCostIcon.gameObject.SetActive(true);
			}

			costContainer.SetActive(true);
			// The time line is hidden when the queried time is zero or less, but its text is still
			// set.
			var destroyTime = (int) AttributeStore.Instance.Query(AttributeType.CONSTRUCTION_TIMER, stats.destroyTime, AttributeContext.NONE, AttributeTarget.GENERAL);
			timeCostContainer.gameObject.SetActive(destroyTime > 0);
			timeCost.text = string.Format("{0}", KrakenUtility.FormatAbbreviatedTimeSpan(TimeSpan.FromSeconds(destroyTime), true, 0));
			// The timer drivers are detached and hidden, since cost mode shows only the destroy
			// button.
			timerButton.Setup();
			timerButton.gameObject.SetActive(false);
			destroyButton.gameObject.SetActive(true);

			timerProgress.Setup((_TimerTracker)null);
			timerText.gameObject.SetActive(false);
			timerProgress.gameObject.SetActive(false);
		}
	}

	public void OnDestroyPressed()
	{
		// Only the request is sent here. The footer switches when the land update with the
		// destruction construction arrives.
		LandService.DestructionStart(this.gameObject, landId);
	}
}
