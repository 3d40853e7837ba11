/*
 * Drives the troop training dialog: a paged carousel of trainable troops, a stats panel for the
 * selected page, a count slider with cost and time readouts, and a speedup panel shown while a
 * training runs. OnShow registers store observers and rebuilds the carousel. Page changes flow
 * through OnScrollViewPageUpdated, which loads nearby items, refreshes the stats and sets up the
 * slider. Store changes flow through UpdateTroopTrainingViews and UpdateSliderLimits, and slider
 * refreshes end in OnSliderValueChanged, which updates readouts, the train button and tutorial
 * triggers. The troops, scrollViewItems and sliderPositions lists are index-aligned by page, and
 * OnHide unregisters the observers and releases the carousel items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALMELIO.Observation;
using JALMELIO.UI;
using JALMELIO.Utility;
using DG.Tweening;
using Kraken;
using Kraken.AnimationExtentions;
using TMPro;
using UnityEngine;

public class TroopTrainingDialogController : KrakenDialogController, JALMELIO.UI.ISliderMenuActionSource
{
	[Header("Carousel")]
	public ScrollViewController scrollView;
	public ObjectPool scrollViewItemPool;
	public Transform projectionCameraTarget;

	[Header("Stats")]
	public GameObject troopUnlockedContainer;
	public TextMeshProUGUI troopTitleText;
	public TextMeshProUGUI troopCountText;

	public GameObject statsContainer;
	public TextMeshProUGUI troopAttackText;
	public TextMeshProUGUI troopDefenceText;
	public TextMeshProUGUI troopGatherText;
	public TextMeshProUGUI troopSpeedText;

	public GameObject lockedContainer;
	public TextMeshProUGUI lockedMessageText;

	public GameObject troopLockedContainer;

	public TextMeshProUGUI troopDescriptionText; 		
	public CanvasGroup troopDescriptionPanel; 


	[Header("Training")]
	public GameObject trainingContainer;
	public GameObject trainingTextContainer;
	public CustomSliderView sliderMenu;

	public TextMeshProUGUI trainingLabelText;
	public TextMeshProUGUI trainingCountText;
	public TextMeshProUGUI trainingMaxCountText;
	public TextMeshProUGUI trainingTimeText;

	[Header("Speedup")]
	public GameObject speedupContainer;
	public ProgressBarStyleController progressBar;
	public ProgressBarTimeDriver progressDriver;
	public TextMeshProUGUI progressLabelText;
	public TextMeshProUGUI progressCountText;

	[Header("Dialog Actions")]
	public ButtonStyleController	 trainButton;
	public CostLayoutController      trainingCostLayout;
	public ButtonStyleTimerDriver    speedupButton;
	public ButtonStyleController     researchButton;

	/// <summary>
	/// Index-aligned with troops: entry i is the pooled carousel item showing troops[i].
	/// </summary>
	private readonly List<TroopScrollViewItem> scrollViewItems = new List<TroopScrollViewItem>();
	private readonly List<Troop> troops = new List<Troop>();
	/// <summary>
	/// Remembered slider value per page, also aligned with troops; -1 means nothing is saved yet,
	/// so SetupSlider falls back to the most-affordable default.
	/// </summary>
	private readonly List<float> sliderPositions = new List<float>();
	/// <summary>
	/// Ids of troops whose training unlock query returned 0 or less; used to draw their items as
	/// locked and to pin the slider at 0.
	/// </summary>
	private readonly HashSet<int> lockedTroopIds = new HashSet<int>();

	/// <summary>
	/// Page whose stats are currently shown; -1 after a reload makes the next
	/// OnScrollViewPageUpdated run in full instead of returning early.
	/// </summary>
	private int selectedPage = -1;
	/// <summary>
	/// Set by Setup and consumed by ReloadData, which jumps to the first page whose troop has an
	/// entry in troopTrainings and then clears the flag.
	/// </summary>
	private bool scrollToTrainingTroop;

	/// <summary>
	/// First entry of troopTrainings, or null when there is none; read by the timer and item
	/// updates.
	/// </summary>
	private TroopTraining troopTraining;
	private DateTime troopTrainingCompletionDateTime;
	/// <summary>
	/// Records that training was running, so the finished sound plays once, on the update where
	/// troopTrainings becomes empty.
	/// </summary>
	private bool trainingInProgress;

	private IntTutorialTrigger _scrollViewTrigger;
	private IntTutorialTrigger _troopCountTrigger;
	/// <summary>
	/// Created lazily and then reused, so the same instance can later be removed from the tutorial
	/// controller; its intParameter follows the selected troop id.
	/// </summary>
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

	/// <summary>
	/// Same lazy single instance; it is added only while the slider sits at its maximum (see
	/// OnSliderValueChanged).
	/// </summary>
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

	#region KrakenDialogController

	protected override void Awake()
	{
		base.Awake();

		scrollView.onPageUpdated.AddListener(OnScrollViewPageUpdated);
	}

	/// <summary>
	/// Accepts zero or one argument. With more than one, it logs an error and leaves
	/// scrollToTrainingTroop unchanged; a non-bool first argument throws on the cast.
	/// </summary>
	public override void Setup(params object[] args)
	{
		if (args.Length > 1)
		{
			Logging.LogError("{0}: 1 or less parameter expected [(bool) scrollToTrainingTroop], got {1}", Logging.GetLogPrefix(this), args.Length);
		}
		else if (args.Length > 0)
		{
			scrollToTrainingTroop = (bool)args[0];
		}
	}

	/// <summary>
	/// RegisterObservers runs its refresh calls before ReloadData rebuilds the lists. ReloadData
	/// then ends by selecting the current page, which refreshes the stats and the slider.
	/// </summary>
	public override void OnShow()
	{
		RegisterObservers();
		ReloadData();

		KrakenScreenController.Instance.toastOverlay.DismissCategory(ToastType.TroopTrainingComplete);

		sliderMenu.SetActionSource(this);

		base.OnShow();
	}

	public override void OnHide()
	{
		UnregisterObservers();

		// Handle the cleanup of the ScrollViewItems
		for (int i = 0; i < scrollViewItems.Count; i++)
		{
			var item = scrollViewItems[i];
			item.Unload();
			item.Destroy();
		}

		// Both tutorial triggers are removed with the flag set to true, whereas page changes pass
		// false when they swap the selection.
		if (TutorialController.RunningInstance != null)
		{
			TutorialController.Instance.RemoveTrigger(scrollViewTrigger, true);
			TutorialController.Instance.RemoveTrigger(troopCountTrigger, true);
		}

		// sliderPositions is left as it is here; ReloadData clears it on the next show.
		troops.Clear();
		scrollViewItems.Clear();
		lockedTroopIds.Clear();

		base.OnHide();
	}

	#endregion

	#region Observers

	/// <summary>
	/// The three troop collections all feed UpdateTroopTrainingViews, while the resources and the
	/// four cap attributes feed UpdateSliderLimits. Each refresh is also called once directly so
	/// the views match the stores at once. UnregisterObservers removes the same callbacks.
	/// </summary>
	private void RegisterObservers()
	{
		TroopStore.Instance.troopTrainings.Observe(UpdateTroopTrainingViews);
		TroopStore.Instance.cityTroops.Observe(UpdateTroopTrainingViews);
		TroopStore.Instance.marchTroops.Observe(UpdateTroopTrainingViews);
		UpdateTroopTrainingViews();

		ResourceStore.Instance.displayedResources.Observe(UpdateSliderLimits);
		
		AttributeStore.Instance.attributes.ObserveKey(AttributeKey.TROOP_CAP_ADDITION, OnTroopCapAttributeChanged);
		AttributeStore.Instance.attributes.ObserveKey(AttributeKey.TROOP_CAP_BONUS, OnTroopCapAttributeChanged);
		AttributeStore.Instance.attributes.ObserveKey(AttributeKey.TRAINING_CAP_ADDITION, OnTroopCapAttributeChanged);
		AttributeStore.Instance.attributes.ObserveKey(AttributeKey.TRAINING_CAP_BONUS, OnTroopCapAttributeChanged);
		UpdateSliderLimits();
	}

	/// <summary>
	/// Adapter so attribute observers, which pass old and new values, can reuse the parameterless
	/// slider refresh.
	/// </summary>
	private void OnTroopCapAttributeChanged(object oldValue, object newValue)
	{
		UpdateSliderLimits();
	}


	private void UnregisterObservers()
	{
		TroopStore.Instance.troopTrainings.RemoveObservation(UpdateTroopTrainingViews);
		TroopStore.Instance.cityTroops.RemoveObservation(UpdateTroopTrainingViews);
		TroopStore.Instance.marchTroops.RemoveObservation(UpdateTroopTrainingViews);

		ResourceStore.Instance.displayedResources.RemoveObservation(UpdateSliderLimits);

		AttributeStore.Instance.attributes.RemoveObservationOnKey(AttributeKey.TROOP_CAP_ADDITION, OnTroopCapAttributeChanged);
		AttributeStore.Instance.attributes.RemoveObservationOnKey(AttributeKey.TROOP_CAP_BONUS, OnTroopCapAttributeChanged);
		AttributeStore.Instance.attributes.RemoveObservationOnKey(AttributeKey.TRAINING_CAP_ADDITION, OnTroopCapAttributeChanged);
		AttributeStore.Instance.attributes.RemoveObservationOnKey(AttributeKey.TRAINING_CAP_BONUS, OnTroopCapAttributeChanged);
	}
	#endregion

	/// <summary>
	/// Returns null when the carousel page is past the end of troops, as happens when the list is
	/// empty.
	/// </summary>
	private Troop GetSelectedTroop()
	{
		return scrollView.currentPage < troops.Count ? troops[scrollView.currentPage] : null;
	}

	/// <summary>
	/// Bounded by troops.Count, which equals scrollViewItems.Count because ReloadData creates one
	/// item per troop.
	/// </summary>
	private TroopScrollViewItem GetSelectedScrollViewItem()
	{
		return scrollView.currentPage < troops.Count ? scrollViewItems[scrollView.currentPage] : null;
	}

	/// <summary>
	/// Rebuilds the carousel from the tech tree: destroys the old items, orders the troops, creates
	/// one pooled item per troop and hands the pages to the scroll view.
	/// </summary>
	private void ReloadData()
	{
		for (int i = 0; i < scrollViewItems.Count; i++)
		{
			var item = scrollViewItems[i];
			item.Unload();
			item.Destroy();
		}

		troops.Clear();
		scrollViewItems.Clear();
		sliderPositions.Clear();
		lockedTroopIds.Clear();
		
		// Reset so the OnScrollViewPageUpdated call at the end is not skipped by its same-page
		// check.
		selectedPage = -1;

		List<Troop> troopList = new List<Troop>();
		troopList.AddRange(TechTreeStore.Instance.techTree.troops.Values);

		// The negated comparison sorts by sortRank, highest first; for example, ranks 1, 5, 3
		// become 5, 3, 1.
		Comparison<Troop> troopComparison = (troop1, troop2) => {
			return -troop1.sortRank.CompareTo(troop2.sortRank);
		};

		troopList.Sort(troopComparison);

		List<Troop> deferredTroops = new List<Troop>();
		foreach (Troop troop in troopList)
		{
			// Troops with allowTraining false never appear in the carousel.
			if (!troop.allowTraining)
				continue;

			// A result above 0 counts as unlocked; any other troop is deferred and recorded in
			// lockedTroopIds.
			bool isTroopUnlocked = AttributeStore.Instance.QuerySingleIndexed(AttributeType.TRAINING_UNLOCK, 0, AttributeContext.NONE, AttributeTarget.TROOPS,
				AttributeModifier.ALL, AttributeTarget.PER_TROOP, troop.id, null, true, true, true) > 0;

			// put locked troops at the back
			if (isTroopUnlocked)
			{
				troops.Add(troop);
			}
			else
			{
				deferredTroops.Add(troop);
				lockedTroopIds.Add(troop.id);
			}
		}

		// add locked troops at the end of list
		for(int i=deferredTroops.Count - 1 ; i >= 0 ; i--)
		{
			// Walking deferredTroops backwards appends the locked troops with the lowest sortRank
			// first, the reverse of the unlocked order; for example, locked ranks 9, 4 are added
			// as 4, 9.
			troops.Add(deferredTroops[i]);
		}

		// Create ScrollView items
		List<Transform> pages = new List<Transform>();
		for (int i = 0; i < troops.Count; i++)
		{
			TroopScrollViewItem itemForPage = GetItemForPage(i);
			scrollViewItems.Add(itemForPage);
			pages.Add(itemForPage.transform);
			// -1 marks that no slider value has been remembered for this page.
			sliderPositions.Add(-1);

			// Only the first matching page is selected, because the flag is cleared on the first
			// hit.
			if (scrollToTrainingTroop && TroopStore.Instance.troopTrainings.ContainsKey(itemForPage.troop.id))
			{
				scrollToTrainingTroop = false;
				scrollView.SetCurrentPage(i);
			}
		}

		// The handler is then called directly because the page index may not have changed;
		// selectedPage was reset to -1, so it runs in full.
		scrollView.UpdatePages(pages);
		OnScrollViewPageUpdated(scrollView.currentPage, 0f);
	}

	/// <summary>
	/// Takes an item from the pool and binds it to troops[page]. OnLoaded points at
	/// UpdateTroopScrollViewItem so the training flag can be applied when the item reports it has
	/// loaded.
	/// </summary>
	private TroopScrollViewItem GetItemForPage(int page)
	{
		TroopScrollViewItem scrollViewItem = scrollViewItemPool.GetObject().GetComponent<TroopScrollViewItem>();
		scrollViewItem.troop = troops[page];
		scrollViewItem.OnLoaded = UpdateTroopScrollViewItem; 
		return scrollViewItem;
	}

	/// <summary>
	/// Runs on page changes and once after each reload. A repeat of the already selected page
	/// returns at once, so it does no work.
	/// </summary>
	private void OnScrollViewPageUpdated(int page, float deviation)
	{
		if (page == selectedPage)
		{
			return;
		}

		// Load the ScrollViewItems near the page before doing anything else
		for (int i = scrollViewItems.Count - 1; i >= 0; i--)
		{
			// Keeps items within 2.5 pages of the fractional position loaded and unloads the rest;
			// for example, page 4 with deviation 0.3 loads items 2 to 6 (distances 2.3 to 1.7) and
			// unloads items 1 and 7 (3.3 and 2.7).
			if (Mathf.Abs(page + deviation - i) < 2.5f)
			{
				var item = scrollViewItems[i];
				bool locked = item.troop != null && lockedTroopIds.Contains(item.troop.id);
				item.Load(i, scrollViewItems.Count, TroopScrollViewItem.UsageType.Training, locked);
			}
			else
			{
				scrollViewItems[i].Unload();
			}
		}

		// An out-of-range page clears both tutorial triggers and returns before selectedPage or
		// any panel is updated.
		Troop selectedTroop = page < troops.Count ? troops[page] : null;
		if (selectedTroop == null)
		{
			if(TutorialController.RunningInstance != null)
			{
				TutorialController.Instance.RemoveTrigger(scrollViewTrigger, true);
				TutorialController.Instance.RemoveTrigger(troopCountTrigger, true);
			}
			return;
		}

		// The scroll trigger is re-added with the new troop id. The count trigger is removed only
		// when the troop id differs from its current parameter.
		if (TutorialController.RunningInstance != null)
		{
			TutorialController.Instance.RemoveTrigger(scrollViewTrigger, false);
			if(troopCountTrigger.intParameter != selectedTroop.id)
			{
				TutorialController.Instance.RemoveTrigger(troopCountTrigger, false);
			}
			scrollViewTrigger.intParameter = selectedTroop.id;
			troopCountTrigger.intParameter = selectedTroop.id;
			TutorialController.Instance.AddTrigger(scrollViewTrigger);
		}

		// remember current position
		int oldPage = selectedPage;
		if(oldPage >= 0 && oldPage < sliderPositions.Count)
		{
			sliderPositions[oldPage] = sliderMenu.currentValue;
		}

		selectedPage = page;

		// The level query doubles as the unlock test: 0 means locked. Stats are then looked up at
		// level 1 or higher, so a locked troop still shows level-1 data such as its description.
		int troopLevel = (int)AttributeStore.Instance.QuerySingleIndexed(AttributeType.LEVEL_UNLOCK, 0, AttributeContext.NONE, AttributeTarget.TROOPS,
			AttributeModifier.ALL, AttributeTarget.PER_TROOP, selectedTroop.id, null, true, true, true);

		bool isTroopUnlocked = troopLevel > 0;
		TroopStats troopStats = selectedTroop.stats[Mathf.Max(troopLevel, 1)];

		// Each stat passes its base value through the attribute store for this troop id; speed is
		// then scaled by 100 for display.
		double attack = AttributeStore.Instance.QuerySingleIndexed(AttributeType.ATTACK, troopStats.attack, AttributeContext.NONE, AttributeTarget.TROOPS,
			AttributeModifier.ALL, AttributeTarget.PER_TROOP, selectedTroop.id, null, true, true, true);

		double defence = AttributeStore.Instance.QuerySingleIndexed(AttributeType.DEFENCE, troopStats.defence, AttributeContext.NONE, AttributeTarget.TROOPS,
			AttributeModifier.ALL, AttributeTarget.PER_TROOP, selectedTroop.id, null, true, true, true);

		double load = AttributeStore.Instance.QuerySingleIndexed(AttributeType.LOAD, troopStats.load, AttributeContext.NONE, AttributeTarget.TROOPS,
			AttributeModifier.ALL, AttributeTarget.PER_TROOP, selectedTroop.id, null, true, true, true);

		float speed = AttributeStore.Instance.QuerySingleIndexed(AttributeType.MARCH_SPEED, troopStats.marchSpeed, AttributeContext.NONE, AttributeTarget.TROOPS,
			AttributeModifier.ALL, AttributeTarget.PER_TROOP, selectedTroop.id, null, true, true, true) * 100f;

		// An active training of any troop hides the train button and skips slider setup for the
		// new page.
		bool isAlreadyTraining = TroopStore.Instance.troopTrainings.Count > 0;

		troopLockedContainer.SetActive(!isTroopUnlocked);
		trainingTextContainer.SetActive(isTroopUnlocked);
			
		bool hasTroopDescription = !string.IsNullOrEmpty(troopStats.description);
		// The description panel fades out when the text is empty, and the text is replaced only
		// when there is some.
		troopDescriptionPanel.AnimateFade(hasTroopDescription ? 1 : 0);
		if(hasTroopDescription)
		troopDescriptionText.AnimateTextPop(troopStats.description, 0.05f);

		if (!isAlreadyTraining)
		{
			SetupSlider(selectedTroop);
		}

		trainButton.gameObject.SetActive(isTroopUnlocked && !isAlreadyTraining);
		researchButton.gameObject.SetActive(!isTroopUnlocked);
		researchButton.Actionable = ResearchService.ResearchUnfolded();
		researchButton.SetUnactionableAction(OnResearchClicked);

		UpdateTroopCountText();
		statsContainer.SetActive(isTroopUnlocked);
		if (isTroopUnlocked)
		{
			troopAttackText.AnimateTextPop(KrakenUtility.FormatDouble(attack), 0.15f);
			troopDefenceText.AnimateTextPop(KrakenUtility.FormatDouble(defence), 0.15f);
			troopGatherText.AnimateTextPop(KrakenUtility.FormatDouble(load), 0.15f);
			troopSpeedText.AnimateTextPop(KrakenUtility.FormatDouble(speed), 0.15f);
		}

		lockedContainer.SetActive(!isTroopUnlocked);
		if (!isTroopUnlocked)
		{
			// Looks up the research that gates this troop; a null requirement is shown as
			// 'Unknown'.
			Requirement requirement = TechTreeStore.Instance.GetTroopResearch(GetSelectedTroop().id);
			lockedMessageText.AnimateTextPop(string.Format("Requires Research '{0}'", requirement != null ? requirement.name : "Unknown"), 0.15f);
		}

		troopTitleText.AnimateTextPop(selectedTroop.name, 0.1f);

		trainingLabelText.text = string.Format("Train {0}: ", selectedTroop.name);
	}

	#region Training

	/// <summary>
	/// Refreshes everything that depends on troopTrainings. When any training exists it shows the
	/// speedup panel for the first entry, otherwise the training controls. It then updates the
	/// timer, slider limits, count text and item training flags.
	/// </summary>
	private void UpdateTroopTrainingViews()
	{
		// grab the first training if there is one
		troopTraining = null;
		if (TroopStore.Instance.troopTrainings.Count > 0)
		{
			trainingInProgress = true;
			TrainingTimerTracker tracker = null;
			// Only the first dictionary entry is read, and its key is passed to GetTracker to
			// fetch the timer tracker.
			using (Dictionary<int, TroopTraining>.Enumerator enumerator = TroopStore.Instance.troopTrainings.GetEnumerator())
			{
				if (enumerator.MoveNext())
				{
					troopTraining = enumerator.Current.Value;
					troopTrainingCompletionDateTime = troopTraining.completionDate.TimestampToDateTime();

					tracker = (TrainingTimerTracker)TimerTrackingController.Instance.GetTracker(TimerType.TRAINING, enumerator.Current.Key);
				}
			}

			Troop troop = TechTreeStore.Instance.techTree.troops[troopTraining.troopId];
			progressLabelText.text = string.Format("Training {0}: ", troop.name);
			progressCountText.text = KrakenUtility.FormatDecimal((long)troopTraining.amount, false, false);

			trainingContainer.SetActive(false);
			trainButton.gameObject.SetActive(false);
			speedupContainer.SetActive(true);
			speedupButton.gameObject.SetActive(true);
			// create a temp lambda
			speedupButton.Setup(
				tracker, 
				null, 
				null, 
				() => {
					// The lambda captures this call's tracker, so the speedup link targets the
					// training that was current when the button was set up.
					InventoryService.TroopTrainingSpeedupLink(tracker);
				}, 
				null, 
				null, 
				null, 
				true);
		}
		else
		{
			// Only the change from running to empty plays the sound; repeated empty updates stay
			// silent.
			if (trainingInProgress)
			{
				trainingInProgress = false;

				//Play troop training SFX
				AudioController.Instance.PlayInterfaceTroopTrainingFinished();
			}

			trainingContainer.SetActive(true);
			trainButton.gameObject.SetActive(true);
			speedupContainer.SetActive(false);
			speedupButton.gameObject.SetActive(false);
		}

		UpdateTroopTrainingTimer();
		UpdateSliderLimits();
		UpdateTroopCountText();

		UpdateTroopScrollViewItems();
	}

	/// <summary>
	/// Points the progress bar at the current training's start and completion dates, or clears it
	/// when nothing is training.
	/// </summary>
	private void UpdateTroopTrainingTimer()
	{
		if (troopTraining != null)
		{
			progressDriver.Setup(troopTraining.startDate, troopTraining.completionDate, null);
		}
		else
		{
			progressDriver.SetupEmpty();
		}
	}
	#endregion

	#region Slider

	private void UpdateSliderLimits()
	{
		UpdateSliderLimits(GetSelectedTroop());
	}

	/// <summary>
	/// Computes the slider range for a troop. A locked troop gets 0 to 0. Otherwise the maximum is
	/// the room left under the troop cap, limited by the training cap; for example, a cap of 1000,
	/// 950 troops and a training cap of 200 give min(50, 200) = 50. With no room, the slider is
	/// disabled at 1 of 1. A null troop only resets minValue, and every path ends in
	/// OnSliderValueChanged.
	/// </summary>
	private void UpdateSliderLimits(Troop selectedTroop)
	{
		sliderMenu.minValue = 0;
		if (selectedTroop != null)
		{
			bool isLocked = lockedTroopIds.Contains(selectedTroop.id);
			if(isLocked)
			{
				sliderMenu.sliderInteractable = false;
				sliderMenu.maxValue = 0;
				sliderMenu.currentValue = 0;            
			}
			else
			{
				ulong troopCap = (ulong)(AttributeStore.Instance.Query(AttributeType.TROOP_CAP, 0, AttributeContext.NONE, AttributeTarget.GENERAL, AttributeModifier.ALL, null, null, true, true, true));
				ulong trainingCap = (ulong)(AttributeStore.Instance.Query(AttributeType.TRAINING_CAP, 0, AttributeContext.NONE, AttributeTarget.GENERAL, AttributeModifier.ALL, null, null, true, true, true));
				
				ulong troopCount = TroopStore.Instance.GetTroopCount();
				// Guards the unsigned subtraction: with more troops than the cap, the room is 0
				// instead of wrapping around.
				ulong minCap = troopCount < troopCap ? troopCap - troopCount : 0;
			
				ulong limit = System.Math.Min(minCap, trainingCap);

				if(limit > 0)
				{
					sliderMenu.maxValue = limit;
					sliderMenu.sliderInteractable = true;
				}
				else
				{
					sliderMenu.sliderInteractable = false;
					sliderMenu.maxValue = 1;
					sliderMenu.currentValue = 1;
				}
			
			}			
		}

		OnSliderValueChanged(sliderMenu.currentValue);
	}

	/// <summary>
	/// Writes the count, time and cost readouts from the slider value. A disabled slider reads 0/0
	/// even when its value is 1.
	/// </summary>
	private void UpdateSliderText()
	{
		Troop troop = GetSelectedTroop();
		if (troop == null)
			return;

		ColorAssetContainer colorAsset = AssetContainerController.Instance.colorAsset;


		if (sliderMenu.sliderInteractable)
		{
			trainingCountText.text = KrakenUtility.FormatDouble(sliderMenu.currentValue);
			trainingMaxCountText.text = string.Format("/{0}", KrakenUtility.FormatDouble(sliderMenu.maxValue));                  
		}
		else
		{
			trainingCountText.text = "0";
			trainingMaxCountText.text = "/0";
		}

		AttributeTarget attributeTarget = AttributeStore.Instance.GetAttributeTarget(troop);
		ulong troopCap = (ulong)(AttributeStore.Instance.Query(AttributeType.TROOP_CAP, 0, AttributeContext.NONE, AttributeTarget.GENERAL, AttributeModifier.ALL, null, null, true, true, true));
		// The training time is refreshed only while under the troop cap; otherwise the previous
		// text stays.
		if (TroopStore.Instance.GetTroopCount() < troopCap)
		{
			// The base time is the per-troop time multiplied by the count, then modified per
			// troop; for example, 30 s each for 10 troops gives a base of 300 s before modifiers.
			int trainingTime = (int)AttributeStore.Instance.QuerySingleIndexed(AttributeType.TRAINING_TIMER, troop.trainingTime*sliderMenu.currentValue, AttributeContext.NONE, attributeTarget,
				AttributeModifier.ALL, AttributeTarget.PER_TROOP, troop.id, null, true, true, true);

			trainingTimeText.text = TimeSpan.FromSeconds(trainingTime).FormatAbbreviatedTimeSpan(true, 0);
		}

		// Both costs scale the per-unit cost by the count in the same way.
		int resource1Cost = (int)AttributeStore.Instance.QuerySingleIndexed(AttributeType.TRAINING_COST, troop.res1 * sliderMenu.currentValue, AttributeContext.NONE, attributeTarget,
			AttributeModifier.ALL, AttributeTarget.PER_TROOP, troop.id, null, true, true, true);

		int resource2Cost = (int)AttributeStore.Instance.QuerySingleIndexed(AttributeType.TRAINING_COST, troop.res2 * sliderMenu.currentValue, AttributeContext.NONE, attributeTarget,
			AttributeModifier.ALL, AttributeTarget.PER_TROOP, troop.id, null, true, true, true);

		ObservableDictionary<int,Resource> displayedResources = ResourceStore.Instance.displayedResources;
		// A cost turns the warning colour when the displayed amount of that resource is below it.
		Color resource1Color = displayedResources[1].amount >= resource1Cost ? Color.white : colorAsset.textWarning;
		Color resource2Color = displayedResources[2].amount >= resource2Cost ? Color.white : colorAsset.textWarning;

		trainingCostLayout.Setup(resource1Cost, resource2Cost, resource1Color, resource2Color);
	}

	/// <summary>
	/// Shows how many of the selected troop type the player has, using the kilo abbreviation
	/// option; does nothing when no troop is selected.
	/// </summary>
	private void UpdateTroopCountText()
	{
		Troop troop = GetSelectedTroop();

		if (troop != null)
		{
			ulong troopCount = TroopStore.Instance.GetTroopCountForType(troop.id);
			troopCountText.text = string.Format(KrakenUtility.FormatDecimal(troopCount, KrakenUtility.NameOfNumber.k_KILO, false));
		}
	}

	/// <summary>
	/// Sets the limits, stops any running slider tween and animates to a starting count. The count
	/// is 0 while a tutorial prevents auto-fill, otherwise the page's remembered value, otherwise
	/// the most affordable count. A disabled slider is pinned at 1, and a null troop gets a 0 to 1
	/// range.
	/// </summary>
	private void SetupSlider(Troop selectedTroop)
	{
		if (selectedTroop != null)
		{
			UpdateSliderLimits(selectedTroop);

			// Killing the old tween stops a previous page's animation from overwriting the new
			// value.
			sliderMenu.slider.DOKill();

			if (sliderMenu.sliderInteractable)
			{
				float newValue = 0;
				if(TutorialController.RunningInstance != null && TutorialController.Instance.ActiveHookCount(TutorialHook.HookType.PREVENT_AUTO_FILL) > 0)
				{
					newValue = 0;
				}
				else if (selectedPage >= 0 && sliderPositions[selectedPage] >= 0)
				{
					// Reads the entry for selectedPage, which OnScrollViewPageUpdated sets before
					// calling this method.
					newValue = sliderPositions[selectedPage];
				}
				else
				{
					AttributeTarget attributeTarget = AttributeStore.Instance.GetAttributeTarget(selectedTroop);
					int maxAffordable = 0;

					int maxAffordableRes1 = 0, maxAffordableRes2 = 0;
					// Only one resource is consulted: res1 when it has a cost, otherwise res2. The
					// whole-unit count affordable from that resource goes through the cost
					// modifiers; for example, 1,000 of resource 1 at 30 each gives 33 before
					// modifiers.
					if (selectedTroop.res1 > 0)
					{						
						maxAffordableRes1 = (int)AttributeStore.Instance.QuerySingleIndexed(AttributeType.TRAINING_COST, (int)(ResourceStore.Instance.displayedResources[1].amount / selectedTroop.res1), AttributeContext.NONE, attributeTarget,
							AttributeModifier.ALL, AttributeTarget.PER_TROOP, selectedTroop.id, null, true, true, true);
					}
					else if (selectedTroop.res2 > 0)
					{
						maxAffordableRes2 = (int)AttributeStore.Instance.QuerySingleIndexed(AttributeType.TRAINING_COST, (int)(ResourceStore.Instance.displayedResources[2].amount / selectedTroop.res2), AttributeContext.NONE, attributeTarget,
							AttributeModifier.ALL, AttributeTarget.PER_TROOP, selectedTroop.id, null, true, true, true);
					}

					// The count is at least 1, so this branch never defaults the slider to 0.
					maxAffordable = Mathf.Max(maxAffordableRes1, maxAffordableRes2, 1);
					newValue = maxAffordable;
				}

				float TROOP_SLIDER_TWEEN_TIME = 0.2f;
				sliderMenu.slider.DOValue(newValue, TROOP_SLIDER_TWEEN_TIME);

			}
			else
			{
				sliderMenu.currentValue = 1;
			}
		}
		else
		{
			sliderMenu.minValue = 0;
			sliderMenu.maxValue = 1;
		}

		OnSliderValueChanged(sliderMenu.currentValue);
	}

	private void UpdateTroopScrollViewItems()
	{
		for (int i = 0; i < scrollViewItems.Count; i++)
		{
			TroopScrollViewItem item = scrollViewItems[i];
			UpdateTroopScrollViewItem(item);
		}
	}

	/// <summary>
	/// Skips items whose troopController is null; this same method is the items' OnLoaded callback.
	/// An item is flagged as training only when it shows the troop of the first training entry.
	/// </summary>
	private void UpdateTroopScrollViewItem(TroopScrollViewItem item)
	{
		if (item.troopController == null)
		{
			return;
		}

		bool isTraining = troopTraining != null && troopTraining.troopId == item.troop.id;

		item.IsTraining = isTraining;
	}
		
	#endregion

	#region Callbacks


	/// <summary>
	/// Trains the floored slider value for the selected troop. The item is captured before the
	/// call, so the callback plays its flare on that item, provided the item is still active.
	/// </summary>
	public void OnTrainClicked()
	{
		TroopScrollViewItem item = GetSelectedScrollViewItem();

		TroopService.TrainTroops(gameObject, GetSelectedTroop(), Mathf.FloorToInt(sliderMenu.currentValue),
			// create a temp lambda
			() =>
			{
				if (item != null && item.isActiveAndEnabled)
				{
					item.PlayFlareFx();
				   
					//Play Training Sound
					AudioController.Instance.PlayInterfaceTroopTrainingStarted();
				}
			},
			null);
	}


	/// <summary>
	/// Alert shown when the train button is tapped while it is not actionable; OnSliderValueChanged
	/// registers it.
	/// </summary>
	private static void OnTrainUnactionable()
	{
		KrakenScreenController.Instance.ShowAlertModalAsync("Err, Whatsit?", "You can't train 0 troops! Use that darn slider to pick how many you want. We need em fast!",
			// create a temp lambda
			(caller, OnIconUpdate) =>
			{
				AssetStore.Instance.GetConversationSpriteAsync(caller, "Cedric_Tutorial_Large", OnIconUpdate);
			});
	}

	/// <summary>
	/// Final step of each slider refresh. It updates the readouts and adds the tutorial count
	/// trigger only when an enabled slider sits at its maximum, removing it otherwise. Training is
	/// allowed only for an enabled slider above 0.
	/// </summary>
	public void OnSliderValueChanged(float value)
	{
		UpdateSliderText();

		if (TutorialController.RunningInstance != null)
		{
			if(sliderMenu.sliderInteractable && sliderMenu.currentValue == sliderMenu.maxValue)
			{
				TutorialController.Instance.AddTrigger(troopCountTrigger);
			}
			else
			{
				TutorialController.Instance.RemoveTrigger(troopCountTrigger, true);
			}
		}
		
		trainButton.Actionable = (sliderMenu.sliderInteractable && sliderMenu.currentValue > 0);
		trainButton.SetUnactionableAction(OnTrainUnactionable);
	}

	/// <summary>
	/// Opens research for the selected troop's requirement, using the same lookup as the locked
	/// message.
	/// </summary>
	public void OnResearchClicked()
	{
		ResearchService.ResearchLink(TechTreeStore.Instance.GetTroopResearch(GetSelectedTroop().id));
	}
	#endregion
}
