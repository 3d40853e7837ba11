/*
 * Drives the troop hospital dialog. A carousel of unlocked, trainable troops drives per-troop
 * stats, and a slider sets how many injured troops to heal, paid for with energy or with two
 * resources. OnShow registers store observers and rebuilds the carousel, and OnHide tears both
 * down, so the two must stay paired. Store changes, page changes and slider moves all flow through
 * UpdateDialogViews, OnScrollViewPageUpdated, UpdateSliderLimits and UpdateSliderText, which share
 * the selected-troop and healing state held in fields. While any healing is in progress, the heal
 * controls are replaced by a progress bar and a speedup button.
 */
using System;
using System.Collections.Generic;
using JALMELIO.Extension;
using JALMELIO.Observation;
using JALMELIO.UI;
using JALMELIO.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// SetupVisuals registers this as the slider's action source, and OnSliderValueChanged and
/// OnHealClicked are the public entry points the UI calls.
/// </summary>
public class TroopHospitalDialogController : KrakenDialogController, ISliderMenuActionSource
{
	#region Fields
	[Header("Carousel")]
	public ScrollViewController scrollView;
	public ObjectPool scrollViewItemPool;
	public Transform projectionCameraTarget;

	[Header("Stats")]
	public TextMeshProUGUI troopTitleText;
	public TextMeshProUGUI troopCountText;
	public TextMeshProUGUI troopAttackText;
	public TextMeshProUGUI troopDefenceText;
	public TextMeshProUGUI troopGatherText;

	[Header("Healing Section")]
	public TextMeshProUGUI capacityText;

	public GameObject healingContainer;
	public CustomSliderView sliderMenu;
	public ProgressBarStyleController sliderBar;
	public GameObject healingHeadingContainer;
	public TextMeshProUGUI healingLabelText;
	public TextMeshProUGUI healingCountText;
	public TextMeshProUGUI healingTimeText;

	[Header("Speedup Section")]
	public GameObject speedupContainer;
	public ProgressBarStyleController progressBar;
	public ProgressBarTimeDriver progressDriver;
	public TextMeshProUGUI progressLabelText;
	public TextMeshProUGUI progressCountText;

	[Header("Dialog Actions")]
	public ButtonStyleController healButton;
	public CostLayoutController healCostLayout;
	public ButtonStyleController freeHealButton;
	public ButtonStyleTimerDriver speedupButton;

	/// <summary>
	/// Each trigger is created on first use, and its intParameter is later set to the id of the
	/// selected troop in OnScrollViewPageUpdated.
	/// </summary>
	protected IntTutorialTrigger _scrollViewTrigger;
	protected IntTutorialTrigger _troopCountTrigger;
	protected IntTutorialTrigger _healTutorialTrigger;
	protected IntTutorialTrigger scrollViewTrigger
	{
		get
		{
			if (_scrollViewTrigger == null)
			{
				_scrollViewTrigger = new IntTutorialTrigger();
				_scrollViewTrigger.triggerType = TutorialTrigger.TriggerType.TROOP_SELECTION_ID_TRIGGER;
				_scrollViewTrigger.intParameter = 0;
			}
			return _scrollViewTrigger;
		}
	}
	protected IntTutorialTrigger troopCountTrigger
	{
		get
		{
			if (_troopCountTrigger == null)
			{
				_troopCountTrigger = new IntTutorialTrigger();
				_troopCountTrigger.triggerType = TutorialTrigger.TriggerType.TROOP_SELECTION_MAX_TRIGGER;
				_troopCountTrigger.intParameter = 0;
			}
			return _troopCountTrigger;
		}
	}
	protected IntTutorialTrigger healTutorialTrigger
	{
		get
		{
			if (_healTutorialTrigger == null)
			{
				_healTutorialTrigger = new IntTutorialTrigger();
				_healTutorialTrigger.triggerType = TutorialTrigger.TriggerType.FREE_HEAL_TRIGGER;
				_healTutorialTrigger.intParameter = 0;
			}
			return _healTutorialTrigger;
		}
	}

	/// <summary>
	/// Parallel to troops: index i in both lists is the same carousel page, which
	/// GetSelectedScrollViewItem relies on when it bounds by troops.Count.
	/// </summary>
	private List<TroopScrollViewItem> scrollViewItems = new List<TroopScrollViewItem>();
	private List<Troop> troops = new List<Troop>();
	/// <summary>
	/// Starts at -1 so the first OnScrollViewPageUpdated call is never skipped as an unchanged
	/// page.
	/// </summary>
	private int visiblePage = -1;

	/// <summary>
	/// Set by UpdateDialogViews to the healing that finishes first, and reassigned inside
	/// UpdateTroopHealingTimer while it sums amounts.
	/// </summary>
	private TroopHealing troopHealing;
	/// <summary>
	/// Sum of every in-progress healing amount and every city injured count; it is used as the
	/// slider maximum when no troop is selected.
	/// </summary>
	private ulong totalInjured;

	/// <summary>
	/// Page to show on open, set by ReloadData when a troop matches openingTroopId, and applied in
	/// Start or Setup.
	/// </summary>
	private int openingPage;
	private int? openingTroopId;
	/// <summary>
	/// Injured count the slider works against, and shared by UpdateSliderLimits, UpdateSliderText
	/// and OnSliderValueChanged.
	/// </summary>
	private ulong selectedInjuredAmount;
	/// <summary>
	/// True when the current selection can be healed with energy, which makes the heal free and
	/// locks the slider.
	/// </summary>
	private bool selectedCanUseEnergy;
	/// <summary>
	/// Remembers that healing was running, so the finished sound plays only on the transition to no
	/// healings.
	/// </summary>
	private bool healingInProgress;
	#endregion

	#region Methods
	#region Unity
	protected override void Awake()
	{
		base.Awake();

		// Page changes during scrolling go through the same path as reloads, and the deviation
		// value is used for the item load window.
		scrollView.onPageUpdated.AddListener((page, deviation) => OnScrollViewPageUpdated(page, deviation));
	}

	protected override void Start()
	{
		base.Start();

		// Runs when the heal button is pressed while not actionable, which OnSliderValueChanged
		// sets when nothing can be healed.
		healButton.SetUnactionableAction(() =>
		{
			KrakenScreenController.Instance.ShowAlertModal("No Troops Selected!", "You must select at least 1 troop to heal them.");
		});

		// This applies the openingPage that ReloadData chose for the healing troop. Setup
		// scrolls directly in the case where the dialog is already active.
		scrollView.SetCurrentPage(this.openingPage);
	}
	#endregion

	#region Setup
	public override void Setup(params object[] args)
	{
		// Only zero or one argument is accepted; with more, the call is logged and nothing else
		// happens.
		if (args.Length > 1)
		{
			Logging.LogError("{0}: Less than or eqaul to 1 parameters expected [(bool) scrollToHealingTroop], got {1}", Logging.GetLogPrefix(this), args.Length);
		}
		else
		{
			// With no arguments the dialog opens without looking up a healing troop.
			var scrollToHealingTroop = args.Length == 1 && Convert.ToBoolean(args[0]);
			if (scrollToHealingTroop)
			{
				// Only the first entry in the enumeration is looked at, because the loop always
				// breaks after one pass. Its troop's page is found in ReloadData, once the carousel
				// is built; with no troop id, openingPage keeps its previous value.
				foreach (var kvp in TroopStore.Instance.troopHealings)
				{
					if (kvp.Value.troopId != null)
					{
						this.openingTroopId = kvp.Value.troopId;
					}
					break;
				}
			}

			// If the data has already been loaded,
			// force a page scroll to the appropriate troop type.
			if (this.IsActive())
			{
				// When the dialog is already showing, Start will not run again, so the stored page
				// is applied here.
				this.scrollView.SetCurrentPage(this.openingPage);
			}
		}
	}
	#endregion

	#region Display
	public override void OnShow()
	{
		// The data and views are built before the base show logic runs.
		SetupVisuals();

		base.OnShow();
	}

	public override void OnReveal()
	{
		// forceReload re-runs the page update even when the page is unchanged, so items and slider
		// reflect the current state once revealed.
		OnScrollViewPageUpdated(scrollView.currentPage, 0f, true);

		base.OnReveal();
	}

	void SetupVisuals()
	{
		// Observers are registered before the data loads, so store changes made during the load
		// still reach the dialog.
		RegisterObservers();
		ReloadData();
		UpdateDialogViews();

		KrakenScreenController.Instance.toastOverlay.DismissCategory(ToastType.TroopHealingComplete);
		sliderMenu.SetActionSource(this);
	}

	public override void OnHide()
	{
		// Items are unloaded and destroyed on hide, and ReloadData rebuilds them on the next show.
		for (int i = 0; i < scrollViewItems.Count; i++)
		{
			var item = scrollViewItems[i];
			item.Unload();
			item.Destroy();
		}
		scrollViewItems.Clear();

		UnregisterObservers();

		// Triggers are removed only while a tutorial is running, so none stay active after the
		// dialog closes.
		if (TutorialController.RunningInstance != null)
		{
			TutorialController.Instance.RemoveTrigger(scrollViewTrigger);
			TutorialController.Instance.RemoveTrigger(troopCountTrigger);
			TutorialController.Instance.RemoveTrigger(healTutorialTrigger);
		}

		base.OnHide();
	}

	void RegisterObservers()
	{
		// Each observation here has a matching removal in UnregisterObservers; leaving one out
		// would keep callbacks alive after hide or add duplicates on the next show.
		ResourceStore.Instance.displayedResources.Observe(UpdateSliderText);
		TroopStore.Instance.troopHealings.Observe(UpdateDialogViews);
		TroopStore.Instance.cityInjuredTroops.Observe(UpdateDialogViews);

		AttributeStore.Instance.attributes.ObserveKey(AttributeKey.HEALING_CAP_ADDITION, OnHealingCapAttributeChanged);
		AttributeStore.Instance.attributes.ObserveKey(AttributeKey.HEALING_CAP_BONUS, OnHealingCapAttributeChanged);
		AttributeStore.Instance.attributes.ObserveKey(AttributeKey.HEALING_COST_BOOST, OnHealingBoostAttributeChanged);
		AttributeStore.Instance.attributes.ObserveKey(AttributeKey.HEALING_TIMER_BOOST, OnHealingBoostAttributeChanged);

		ResourceStore.Instance.userEnergy.ObserveKey(2, OnEnergyUpdate);
	}

	/// <summary>
	/// A change to the healing cap only affects the capacity text and progress driver, so the
	/// lighter update is enough.
	/// </summary>
	void OnHealingCapAttributeChanged(object oldValue, object newValue)
	{
		UpdateTroopHealingTimer();
	}

	void OnHealingBoostAttributeChanged(object oldValue, object newValue)
	{
		UpdateDialogViews();
	}

	void OnEnergyUpdate(Energy oldValue, Energy newValue)
	{
		UpdateSliderLimits();
	}

	void UnregisterObservers()
	{
		ResourceStore.Instance.displayedResources.RemoveObservation(UpdateSliderText);
		TroopStore.Instance.troopHealings.RemoveObservation(UpdateDialogViews);
		TroopStore.Instance.cityInjuredTroops.RemoveObservation(UpdateDialogViews);

		AttributeStore.Instance.attributes.RemoveObservationOnKey(AttributeKey.HEALING_CAP_ADDITION, OnHealingCapAttributeChanged);
		AttributeStore.Instance.attributes.RemoveObservationOnKey(AttributeKey.HEALING_CAP_BONUS, OnHealingCapAttributeChanged);
		AttributeStore.Instance.attributes.RemoveObservationOnKey(AttributeKey.HEALING_COST_BOOST, OnHealingBoostAttributeChanged);
		AttributeStore.Instance.attributes.RemoveObservationOnKey(AttributeKey.HEALING_TIMER_BOOST, OnHealingBoostAttributeChanged);

		ResourceStore.Instance.userEnergy.RemoveObservationOnKey(2, OnEnergyUpdate);
	}

	// Returns null if the scroll view is at its ramp-in offset.
	Troop GetSelectedTroop()
	{
		return scrollView.currentPage < troops.Count
			? troops[scrollView.currentPage]
			: null;
	}

	// Returns null if the scroll view is at its ramp-in offset.
	TroopScrollViewItem GetSelectedScrollViewItem()
	{
		// The bound is troops.Count because both lists are built together in ReloadData.
		return scrollView.currentPage < troops.Count
			? scrollViewItems[scrollView.currentPage]
			: null;
	}

	/// <summary>
	/// Rebuilds the carousel from the tech tree, keeping only troops that allow training and are
	/// unlocked, ordered by descending sortRank.
	/// </summary>
	void ReloadData()
	{
		for (int i = 0; i < scrollViewItems.Count; i++)
		{
			var item = scrollViewItems[i];
			item.Unload();
			item.Destroy();
		}
		troops.Clear();
		scrollViewItems.Clear();

		var troopList = new List<Troop>();
		troopList.AddRange(TechTreeStore.Instance.techTree.troops.Values);
		troopList.Sort((troop1, troop2) =>
		{
			// The comparison is negated, so a higher sortRank comes first; the loops in
			// UpdateSliderLimits that walk from the end therefore start at the lowest rank.
			return -troop1.sortRank.CompareTo(troop2.sortRank);
		});

		foreach (var troop in troopList)
		{
			if (!troop.allowTraining)
			{
				// Do not include in training
			}
			else
			{
				if (!TroopStore.IsTroopUnlocked(troop.id))
				{
					continue;
				}

				this.troops.Add(troop);	
			}
		}

		var pageObjects = new List<Transform>();
		for (int i = 0; i < troops.Count; i++)
		{
			var item = GetItemForPage(i);
			scrollViewItems.Add(item);
			pageObjects.Add(item.transform);
			// Matching the requested troop jumps the carousel to its page and records that page
			// for Start and Setup.
			if (openingTroopId == troops[i].id)
			{
				openingPage = i;
				scrollView.SetCurrentPage(i);
			}
		}
		// The request is cleared, so a later reload from an observer does not jump pages again.
		openingTroopId = null;

		scrollView.UpdatePages(pageObjects);
		// This refreshes the visible items and the slider for whatever page the scroll view now
		// reports.
		OnScrollViewPageUpdated(scrollView.currentPage, 0);
	}

	TroopScrollViewItem GetItemForPage(int page)
	{
		var item = scrollViewItemPool.GetObject().GetComponent<TroopScrollViewItem>();
		item.troop = troops[page];
		return item;
	}

	void OnScrollViewPageUpdated(int page, float deviation, bool forceReload = false)
	{
		// Repeated notifications for the same page are ignored unless forced, which avoids
		// reloading items on every scroll frame.
		if (page == visiblePage && !forceReload)
		{
			return;
		}
		visiblePage = page;

		for (int i = scrollViewItems.Count - 1; i >= 0; i--)
		{
			// Only items within 2.5 pages of the scroll position stay loaded. For example, page 3
			// with deviation 0.4 gives 3.4, which loads items 1 through 5 and unloads 0 and 6.
			if (Mathf.Abs(page + deviation - i) < 2.5f)
			{
				scrollViewItems[i].Load(i, troops.Count, TroopScrollViewItem.UsageType.Hospital);
			}
			else
			{
				scrollViewItems[i].Unload();
			}
		}

		var selectedTroop = page < troops.Count
			? troops[page]
			: null;

		// With no troop selected, all three tutorial triggers are removed.
		if (selectedTroop == null)
		{
			if (TutorialController.RunningInstance != null)
			{
				TutorialController.Instance.RemoveTrigger(scrollViewTrigger);
				TutorialController.Instance.RemoveTrigger(troopCountTrigger);
				TutorialController.Instance.RemoveTrigger(healTutorialTrigger);
			}
		}
		else if (TutorialController.RunningInstance != null)
		{
			TutorialController.Instance.RemoveTrigger(scrollViewTrigger, false);
			// The count trigger is reset only when the troop changes, so a reached maximum stays
			// registered on the same troop.
			if (troopCountTrigger.intParameter != selectedTroop.id)
			{
				TutorialController.Instance.RemoveTrigger(troopCountTrigger, false);
			}
			scrollViewTrigger.intParameter = selectedTroop.id;
			troopCountTrigger.intParameter = selectedTroop.id;
			healTutorialTrigger.intParameter = selectedTroop.id;
			TutorialController.Instance.AddTrigger(scrollViewTrigger);
		}

		UpdatePageViews(selectedTroop);
		UpdateSliderLimits(selectedTroop);
	}

	/// <summary>
	/// Switches the dialog between the heal controls and the speedup controls, then refreshes every
	/// dependent view.
	/// </summary>
	void UpdateDialogViews()
	{
		// When there is active healing, we assume all healing is the same type and cost,
		// since the UI does not currently support both up un healing multiple troop types
		// simultaneously.
		troopHealing = null;
		if (TroopStore.Instance.troopHealings.Count > 0)
		{
			healingInProgress = true;

			HealingTimerTracker tracker = null;
			foreach (var kvp in TroopStore.Instance.troopHealings)
			{
				// Of all active healings, the one with the earliest completion date is shown,
				// together with its timer tracker.
				if (troopHealing == null || kvp.Value.completionDate < troopHealing.completionDate)
				{
					troopHealing = kvp.Value;
					tracker = (HealingTimerTracker)TimerTrackingController.Instance.GetTracker(TimerType.HEALING, kvp.Key);
				}
			}

			// A healing with no troop id is labelled with the generic word instead of a troop
			// name.
			var troopName = troopHealing.troopId != null
				? TechTreeStore.Instance.techTree.troops[troopHealing.troopId.Value].name
				: "Troops";
			progressLabelText.text = string.Format("Healing {0}: ", troopName);
			progressCountText.text = KrakenUtility.FormatTroopCount(troopHealing.amount);

			healingContainer.SetActive(false);
			healButton.gameObject.SetActive(false);
			freeHealButton.gameObject.SetActive(false);

			speedupContainer.SetActive(true);
			speedupButton.gameObject.SetActive(true);
			// The speedup action gets the tracker of the healing that was picked, captured at the
			// time of this update.
			speedupButton.Setup(tracker, null, null, () =>
			{
				InventoryService.TroopHealingSpeedupLink(tracker);
			});
		}
		else
		{
			if (healingInProgress)
			{
				healingInProgress = false;
				AudioController.Instance.PlayInterfaceTroopHealingFinished();
			}

			healingContainer.SetActive(true);
			speedupContainer.SetActive(false);
			speedupButton.gameObject.SetActive(false);
		}

		// These run on both branches, so capacity, item flags, stats and slider stay current after
		// any store change.
		UpdateTroopHealingTimer();
		UpdateScrollViewItems();
		UpdatePageViews();
		UpdateSliderLimits();
	}

	void UpdateScrollViewItems()
	{
		foreach (var item in scrollViewItems)
		{
			// Only the item whose troop id equals the shown healing's troop id is flagged; a
			// healing with no troop id flags none.
			item.IsHealing = troopHealing != null
				&& item.troop != null
				&& troopHealing.troopId != null
				&& troopHealing.troopId.Value == item.troop.id;
		}
	}

	void UpdatePageViews()
	{
		UpdatePageViews(GetSelectedTroop());
	}

	void UpdatePageViews(Troop selectedTroop)
	{
		if (selectedTroop != null)
		{
			// The attack, defence and load values below are the base stats after attribute bonuses
			// for this troop's id.
			var injuredCount = TroopStore.Instance.GetCityInjuredTroopCount(selectedTroop.id);
			var stats = TroopService.GetTroopStats(selectedTroop);

			var increasedAttack = AttributeStore.Instance.QuerySingleIndexed(
				                      AttributeType.ATTACK,
				                      stats.attack,
				                      AttributeContext.NONE,
				                      AttributeTarget.TROOPS,
				                      AttributeModifier.ALL,
				                      AttributeTarget.PER_TROOP,
				                      selectedTroop.id);
			var increasedDefence = AttributeStore.Instance.QuerySingleIndexed(
				                       AttributeType.DEFENCE,
				                       stats.defence,
				                       AttributeContext.NONE,
				                       AttributeTarget.TROOPS,
				                       AttributeModifier.ALL,
				                       AttributeTarget.PER_TROOP,
				                       selectedTroop.id);
			var increasedLoad = AttributeStore.Instance.QuerySingleIndexed(
				                    AttributeType.LOAD,
				                    stats.load,
				                    AttributeContext.NONE,
				                    AttributeTarget.TROOPS,
				                    AttributeModifier.ALL,
				                    AttributeTarget.PER_TROOP,
				                    selectedTroop.id);

			troopCountText.text = string.Format("{0} injured", KrakenUtility.FormatDouble(injuredCount));
			troopAttackText.text = KrakenUtility.FormatDouble(increasedAttack);
			troopDefenceText.text = KrakenUtility.FormatDouble(increasedDefence);
			troopGatherText.text = KrakenUtility.FormatDouble(increasedLoad);
			troopTitleText.text = selectedTroop.name;

			healingLabelText.text = string.Format("Heal {0}: ", selectedTroop.name);
		}
	}

	/// <summary>
	/// Sums in-progress and city injured counts for the capacity text, then points the progress
	/// driver at troopHealing, or empties it when there is none.
	/// </summary>
	public void UpdateTroopHealingTimer()
	{
		totalInjured = 0;
		foreach (var healing in TroopStore.Instance.troopHealings.Values)
		{
			this.troopHealing = healing;
			totalInjured += this.troopHealing.amount;
		}
		foreach (var amount in TroopStore.Instance.cityInjuredTroops.Values)
		{
			totalInjured += amount;
		}

		// The cap is an attribute query on a base of 0, so it is made up entirely of bonuses.
		var healingCap = (int)AttributeStore.Instance.Query(
			AttributeType.HEALING_CAP,
			0,
			AttributeContext.NONE,
		                         AttributeTarget.GENERAL);
		capacityText.text = string.Format("{0}/{1}", KrakenUtility.FormatDecimalSigned((ulong)totalInjured), KrakenUtility.FormatDecimal((long)healingCap));

		if (this.troopHealing != null)
		{
			this.progressDriver.Setup(
				this.troopHealing.startDate,
				this.troopHealing.completionDate);
		}
		else
		{
			this.progressDriver.SetupEmpty();
		}
	}

	void UpdateSliderLimits()
	{
		UpdateSliderLimits(GetSelectedTroop());
	}

	void UpdateSliderLimits(Troop selectedTroop)
	{
		// While any healing runs, the slider keeps its previous limits, because the heal controls
		// are hidden then.
		if (TroopStore.Instance.troopHealings.Count > 0)
		{
			// Ignore if healing already in progress
			return;
		}

		// Reset
		selectedCanUseEnergy = false;

		long healableAmount = 0;

		// slider max is determined by selection
		if (selectedTroop != null)
		{
			// With a troop selected, the slider maximum is that troop's injured count; otherwise
			// it is the overall total.
			selectedInjuredAmount = TroopStore.Instance.GetCityInjuredTroopCount(selectedTroop.id);
		}
		else
		{
			selectedInjuredAmount = totalInjured;
		}

		var userEnergy = ResourceStore.Instance.userEnergy.GetValueOrNull(2);
		var userEnergyAmount = userEnergy != null ? userEnergy.DisplayedAmount : 0;
		if (TutorialController.Instance != null)
		{
			TutorialController.Instance.RemoveTrigger(healTutorialTrigger);
		}

		// If they can use energy, that should take first priority
		if (userEnergyAmount > 0)
		{
			if (selectedTroop != null)
			{
				var troopStats = TroopService.GetTroopStats(selectedTroop);
				healableAmount = GetEnergyHealableUnits(selectedTroop, troopStats, userEnergyAmount);
			}
			else
			{
				int energyUsed = 0;
				// Each troop's energy cost per unit is its attack stat. Troops are walked from the
				// end of the list, and the leftover energy is handed to the next one until it is
				// spent.
				for (int i = troops.Count - 1; i >= 0; i--)
				{
					var troop = troops[i];
					var troopStats = TroopService.GetTroopStats(troop);
					var healableUnits = GetEnergyHealableUnits(troop, troopStats, userEnergyAmount - energyUsed);
					energyUsed += (int)(healableUnits * troopStats.attack);
					healableAmount += healableUnits;
					if (energyUsed >= userEnergyAmount)
					{
						break;
					}
				}
			}

			if (healableAmount > 0)
			{
				selectedCanUseEnergy = true;
				if (TutorialController.RunningInstance != null)
				{
					healTutorialTrigger.triggerType = TutorialTrigger.TriggerType.FREE_HEAL_TRIGGER;
					TutorialController.Instance.AddTrigger(healTutorialTrigger);
				}
			}
		}

		// If the user cannot heal all selected units using energy, attempt to heal using resources.
		if (!selectedCanUseEnergy)
		{
			// Prevent the user from healing more than 0 uninjured units is tutorial prevents default auto fill
			if (TutorialController.RunningInstance != null &&
				TutorialController.Instance.ActiveHookCount(TutorialHook.HookType.PREVENT_AUTO_FILL) > 0)
			{
				// An active prevent-auto-fill hook zeroes the injured amount, which disables the
				// slider and the heal button.
				selectedInjuredAmount = 0;
			}
			else
			{
				// Determine how many healable units we can get with our available resources
				var gold = ResourceStore.Instance.displayedResources[1].amount;
				var food = ResourceStore.Instance.displayedResources[2].amount;

				if (selectedTroop != null)
				{
					healableAmount = GetHealableUnits(selectedTroop, gold, food);
				}
				else
				{
					// Since we're not gathering from a specific troop type, therer could be a discrepency between the
					// number of gold and food cost for different troop types. We should take this into account
					// by assuming more expensive heals of one type go first, and then scaling down from there.
					int goldUsed = 0;
					int foodUsed = 0;
					// Each troop gets the gold and food left over from the troops before it. The
					// loop stops once either resource is used up.
					for (int i = troops.Count - 1; i >= 0; i--)
					{
						var troop = troops[i];
						var healableUnits = GetHealableUnits(troop, gold - goldUsed, food - foodUsed);
						goldUsed += GetGoldCost(troop, healableUnits);
						foodUsed += GetFoodCost(troop, healableUnits);
						healableAmount += healableUnits;

						if (goldUsed >= gold || foodUsed >= food)
						{
							break;
						}
					}
				}
			}

			if (healableAmount > 0)
			{
				if (TutorialController.RunningInstance != null)
				{
					healTutorialTrigger.triggerType = TutorialTrigger.TriggerType.PAID_HEAL_TRIGGER;
					TutorialController.Instance.AddTrigger(healTutorialTrigger);
				}
			}
		}

		// The slider is locked when energy is used, and also when nothing is injured.
		sliderMenu.sliderInteractable = selectedInjuredAmount > 0 && !selectedCanUseEnergy;
		sliderMenu.minValue = 0;
		// Both values are clamped to at least 1. For example, with 0 injured the slider shows 1 of
		// 1, but OnSliderValueChanged still keeps the heal button not actionable.
		sliderMenu.maxValue = Mathf.Max(1, selectedInjuredAmount);
		sliderMenu.currentValue = Mathf.Max(1, healableAmount);

		// Update the UI style
		if (selectedInjuredAmount > 0 && selectedCanUseEnergy)
		{
			healButton.gameObject.SetActive(false);
			freeHealButton.gameObject.SetActive(true);
			sliderBar.SetStyle(ProgressBarStyleEnum.PROGRESS_BAR_STYLE_PURPLE, ProgressBarBackgroundEnum.PROGRESS_BAR_BACKGROUND_NONE);
		}
		else
		{
			healButton.gameObject.SetActive(true);
			freeHealButton.gameObject.SetActive(false);
			sliderBar.SetStyle(ProgressBarStyleEnum.PROGRESS_BAR_STYLE_GREEN, ProgressBarBackgroundEnum.PROGRESS_BAR_BACKGROUND_NONE);
		}

		// Pushes the new value through the same path a user slider move takes, which updates the
		// text, the tutorial trigger and the button state.
		OnSliderValueChanged(sliderMenu.currentValue);
	}

	void UpdateSliderText()
	{
		UpdateSliderText(GetSelectedTroop());
	}

	void UpdateSliderText(Troop selectedTroop)
	{
		// With no troop selected, the heading is hidden and the cost shows zero.
		if (selectedTroop == null)
		{
			healingHeadingContainer.SetActive(false);
			healCostLayout.Setup(0, 0);
		}
		else
		{
			if (selectedInjuredAmount == 0)
			{
				healingHeadingContainer.SetActive(false);
			}
			else
			{
				healingHeadingContainer.SetActive(true);
				healingCountText.text = string.Format("{0}<size=-4>/{1}</size>",
					KrakenUtility.FormatDouble(sliderMenu.currentValue),
					KrakenUtility.FormatDouble(sliderMenu.maxValue));
			}

			var colorAsset = AssetContainerController.Instance.colorAsset;
			// The slider value is floored to whole units for the cost and time shown.
			var healingUnits = (long)Mathf.Floor(sliderMenu.currentValue);
			healingUnits = Math.Max(healingUnits, 1);	// display at least 1, if attempting to heal 0

			var goldCost = GetGoldCost(selectedTroop, healingUnits);
			var foodCost = GetFoodCost(selectedTroop, healingUnits);
			var troopHealingTime = GetHealingTime(selectedTroop, healingUnits);

			// An energy heal is shown as taking no time.
			if (selectedCanUseEnergy)
			{
				troopHealingTime = 0;
			}

			healingTimeText.text = KrakenUtility.FormatAbbreviatedTimeSpan(TimeSpan.FromSeconds(troopHealingTime));

			var resources = ResourceStore.Instance.displayedResources;
			// A cost turns to the warning colour when the displayed resource amount is below it.
			var color1 = resources[1].amount >= goldCost ? Color.white : colorAsset.textWarning;
			var color2 = resources[2].amount >= foodCost ? Color.white : colorAsset.textWarning;

			healCostLayout.Setup(goldCost, foodCost, color1, color2);
		}
	}

	/// <summary>
	/// Floors each resource by its per-unit cost, and a non-positive cost leaves that limit at
	/// long.MaxValue.
	/// </summary>
	static long GetHealableUnits(Troop troop, float res1, float res2)
	{
		var injuredAmount = TroopStore.Instance.cityInjuredTroops.GetValueOrDefault(troop.id);

		// Determine how many healable units we can get with our available resources
		long healableUnits1 = long.MaxValue;
		long healableUnits2 = long.MaxValue;

		if (troop.healingRes1 > 0)
		{
			healableUnits1 = (long)Mathf.Floor(res1 / troop.healingRes1);
		}
		if (troop.healingRes2 > 0)
		{
			healableUnits2 = (long)Mathf.Floor(res2 / troop.healingRes2);
		}

		// Both resources must cover the heal. The result is the smaller of the two counts,
		// capped at the injured count. For example, res1 1000 at 50 each gives 20, res2 300 at 10
		// each gives 30, and 25 injured gives 20. A resource with a cost of 0 does not limit the count.
		return (long)Mathf.Min(injuredAmount, Mathf.Min(healableUnits1, healableUnits2));
	}

	/// <summary>
	/// Energy per unit is the troop's attack stat. For example, 100 energy at 25 attack gives 4
	/// units, and with 3 injured the result is 3.
	/// </summary>
	static long GetEnergyHealableUnits(Troop troop, TroopStats troopStats, int energyAmount)
	{
		var injuredAmount = TroopStore.Instance.cityInjuredTroops.GetValueOrDefault(troop.id);
		return (long)Mathf.Min(injuredAmount, Mathf.Floor(energyAmount / troopStats.attack));
	}

	/// <summary>
	/// The per-unit cost times the amount is passed through HEALING_COST attributes for this troop,
	/// then truncated to int.
	/// </summary>
	static int GetGoldCost(Troop troop, long amount)
	{
		var attributeTarget = AttributeStore.Instance.GetAttributeTarget(troop);
		var value = AttributeStore.Instance.QuerySingleIndexed(
			AttributeType.HEALING_COST,
			troop.healingRes1 * amount,
			AttributeContext.NONE,
			attributeTarget,
			AttributeModifier.ALL,
			AttributeTarget.PER_TROOP,
			troop.id);

		return (int)value;
	}

	static int GetFoodCost(Troop troop, long amount)
	{
		var attributeTarget = AttributeStore.Instance.GetAttributeTarget(troop);
		var value = AttributeStore.Instance.QuerySingleIndexed(
			AttributeType.HEALING_COST,
			troop.healingRes2 * amount,
			AttributeContext.NONE,
			attributeTarget,
			AttributeModifier.ALL,
			AttributeTarget.PER_TROOP,
			troop.id);

		return (int)value;
	}

	/// <summary>
	/// Same scheme as the cost methods, using healingTime and the HEALING_TIMER attribute, with the
	/// result in seconds as used by UpdateSliderText.
	/// </summary>
	static int GetHealingTime(Troop troop, long amount)
	{
		var attributeTarget = AttributeStore.Instance.GetAttributeTarget(troop);
		var value = AttributeStore.Instance.QuerySingleIndexed(AttributeType.HEALING_TIMER,
			troop.healingTime * amount, 
			AttributeContext.NONE,
			attributeTarget,
			AttributeModifier.ALL,
			AttributeTarget.PER_TROOP,
			troop.id);

		return (int)value;
	}

	public void OnSliderValueChanged(float value)
	{
		UpdateSliderText();

		if (TutorialController.RunningInstance != null)
		{
			// The troop count trigger is registered only while the slider sits at its maximum.
			if (sliderMenu.currentValue == sliderMenu.maxValue)
			{
				TutorialController.Instance.AddTrigger(troopCountTrigger);
			}
			else
			{
				TutorialController.Instance.RemoveTrigger(troopCountTrigger);
			}
		}

		// Both conditions are needed, because the slider's clamped minimum of 1 would otherwise
		// let a heal start with nothing injured.
		healButton.Actionable = selectedInjuredAmount > 0 && sliderMenu.currentValue > 0;
	}

	public void OnHealClicked()
	{
		// The slider value is floored and clamped at 0 before the cast to ulong, so a negative
		// value cannot wrap around.
		var healingAmount = (ulong)(Mathf.Max(Mathf.FloorToInt(sliderMenu.currentValue), 0));
		var item = GetSelectedScrollViewItem();

		// The selected item is captured before the call, so the flare effect plays on the page
		// that was chosen, and only when an item exists.
		TroopService.HealTroops(gameObject, GetSelectedTroop(), healingAmount, selectedCanUseEnergy, () =>
		{
			if (item != null)
			{
				item.PlayFlareFx();

				AudioController.Instance.PlayInterfaceTroopHealingStarted();
			}
		});
	}
	#endregion
	#endregion
}
