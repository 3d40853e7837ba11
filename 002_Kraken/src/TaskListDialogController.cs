using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.UI;
using JALMELIO.Extension;
using System;
using Newtonsoft.Json.Linq;
using System.Linq;
using TMPro;
using DG.Tweening;

public class TaskListDialogController : KrakenDialogController
{
	public const int ROW_SPACING = 0;

	[Header("Scroll View")]
	public ExtendedScrollRect scrollView;
	public GameObject contentView;

	[Header("Cards")]
	public TaskListItemController taskCardPrefab;

	private int pendingScrollId = 0; // Quest id to scroll to on show (only works once)

	// Contents and structures
	private Dictionary<int, object> data = new Dictionary<int, object>(); // task id -> quest data
	private Dictionary<int, ITaskListItem> cardControllers = new Dictionary<int, ITaskListItem> (); // task id -> card controller
	private Dictionary<int, GameObject> wrapperCells = new Dictionary<int, GameObject>(); // task id -> wrapper cell
	// Sorting helpers
	private IComparer<int> sortComparer;

	public bool isRewardAnimating // Flag set by reward animations and used to prevent list updates during them.
	{
		get { return _isRewardAnimating; }
		// Clearing the flag runs any list update that was held back during the reward animation.
		set
		{
			_isRewardAnimating = value;
			if (!isRewardAnimating) // just finished updating...
			{
				AttemptUpdateCellsIfPendingUpdate(); // update if we need one
			}
		}
	}
	private bool _isRewardAnimating;

	// OPERATIONS

	#region LIFECYCLE
	public override void Setup(params object[] args)
	{
		// A single argument is taken as the id of the card to scroll to.
		if (args.Length == 1)
		{
			this.pendingScrollId = (int)args[0];
		}

		scrollView.normalizedPosition = new Vector2(0.5f, 1f); // start at top
		sortComparer = new CompetitionInstanceComparer(data);
	}

	protected override void OnDestroy()
	{
		StopObserving();

		base.OnDestroy();
	}

	/// <summary>
	/// Starting clears the pending flag so no update queued earlier runs against the new state.
	/// </summary>
	private void StartObserving()
	{
		hasPendingUpdate = false;
		QuestStore.Instance.observableQuestInfo.Observe(OnQuestInfoUpdate);
		CompetitionStore.Instance.competitionProgresses.Observe(OnCompetitionUpdate);
	}

	private void StopObserving()
	{
		// Remove observations
		QuestStore.Instance.observableQuestInfo.RemoveObservation(OnQuestInfoUpdate);
		CompetitionStore.Instance.competitionProgresses.RemoveObservation(OnCompetitionUpdate);
		hasPendingUpdate = false;
	}

	public override void OnShow()
	{
		base.OnShow();
		StartObserving();

		// Clearing the flag after observing starts also runs a pending update, if there is one.
		isRewardAnimating = false; // reset

		// Build cells
		SetupCells(true);

		// Manually hide the quest complete toast.
		KrakenScreenController.Instance.toastOverlay.DismissCategory(ToastType.QuestComplete);

		// If there's a pending scroll id, go ahead scroll to it
		if (pendingScrollId != 0)
		{
			StartCoroutine(SetupInitialScrollTo());
		}

		ActivityIndicatorController.StartActivityIndicator(this.gameObject, false);
		PollManager.PollCompetitions(CompetitionStore.Instance.competitionInstances.Keys, CompetitionStore.Instance.lastInstanceUpdatedDate,
			success: (JObject data) =>
			{
				ActivityIndicatorController.StopActivityIndicator(this.gameObject);
			},
			failure: KrakenUtility.GetDefaultFailureCallback(this.gameObject)
		);
	}

	public override void OnHide()
	{
		base.OnHide();
		StopObserving();

		// Killing the tween fires its OnKill, which clears currentListAnimation and isSettingUp.
		if (currentListAnimation != null)
		{
			currentListAnimation.Kill();
			currentListAnimation = null;
		}
	}

	public override void OnPop()
	{
		ClearCells();
		base.OnPop();
	}
	#endregion

	// Observers
	public void OnQuestInfoUpdate()
	{
	}

	public void OnCompetitionUpdate()
	{
		SetupCells();
	}

    public void ClearCells()
    {
        foreach (var controller in cardControllers.Values)
        {
            controller.Clean();
        }
        cardControllers.Clear();

        // Destroy takes effect at the end of the frame; the maps are cleared at once so no stale
        // entries remain.
        foreach (Transform child in contentView.transform)
        {
            Destroy(child.gameObject);
        }
        wrapperCells.Clear();
        data.Clear();
    }

	// Sort wrapperCells and add/remove animations for transition if items inserted/removed
	private void ReorderCells(ICollection<int> itemsToInsert, ICollection<int> itemsToRemove, bool animate)
	{
		// Get transition animations
		// Move out and destroy removed cards
		var seqRemovedKeyframe = animate ? DOTween.Sequence() : null;
		var seqRemovedBackout = animate ? DOTween.Sequence() : null;
		var seqRemovedDestroy = animate ? DOTween.Sequence() : null;
		bool hasRemoveAnimations = false; // track if any removing items, so to play animation
		// Each removed id leaves data, cardControllers and wrapperCells together so the three maps
		// keep the same key set.
		foreach (int id in itemsToRemove)
		{
			var cardController = cardControllers[id];
			var wrapperCell = wrapperCells[id];
			data.Remove(id);
			cardControllers.Remove(id);
			wrapperCells.Remove(id);

			if (animate)
			{
				// Animate
				var rt = wrapperCell.transform as RectTransform;
				var canvasGroup = wrapperCell.GetComponent<CanvasGroup>();
				// Slides the wrapper left by its own width while fading it to zero over 0.5 s.
				seqRemovedBackout.Join(rt.DOLocalMoveX(-rt.rect.width, 0.5f));
                seqRemovedBackout.Join(canvasGroup.DOFade(0.0f, 0.5f));
				// When animating, Clean and Destroy wait until the slide-out has finished, so the
				// card stays visible until it has left the screen.
				seqRemovedDestroy.AppendCallback(() =>
				{
					cardController.Clean();
					GameObject.Destroy(wrapperCell);
				});
				hasRemoveAnimations = true;
			}
			else
			{
				// Destroy immediately
				cardController.Clean();
				GameObject.Destroy(wrapperCell);
			}
		}

		if (animate && hasRemoveAnimations)
		{
			// Removals play first as one step: all slide-outs together, then all destroys.
			seqRemovedKeyframe.Append(seqRemovedBackout);
			seqRemovedKeyframe.Append(seqRemovedDestroy);
		}

		// Sort cells, reposition to end, set adding cells, setup content size change during animation if needed
		var order = wrapperCells.Keys.OrderBy(key => key, sortComparer);

		var seqRepositionKeyframe = animate ? DOTween.Sequence() : null;

		uint i = 0;
		float currentOffset = 0f;
		bool hasPositionAnimations = false;
		foreach (var id in order)
		{
			var wrapperCell = wrapperCells[id];
			var transform = wrapperCell.transform as RectTransform;

			// Sort
			transform.SetSiblingIndex((int)i++);

			// Reposition
			if (animate)
			{
				// New cells start one width to the left at their final height, fully transparent;
				// the fade-in step later slides them to x = 0.
				if (itemsToInsert.Contains(id))
				{
					transform.anchoredPosition = new Vector2(-transform.rect.width, currentOffset);
					var canvasGroup = wrapperCell.GetComponent<CanvasGroup>();
					canvasGroup.alpha = 0.0f;
				}
				else if (transform.anchoredPosition.y != currentOffset)
				{
					seqRepositionKeyframe.Join(transform.DOAnchorPosY(currentOffset, 0.5f));
					hasPositionAnimations = true;
				}
			}
            else
            {
                transform.anchoredPosition = new Vector2(0.0f, currentOffset);
			}

			// Offset
			currentOffset -= transform.rect.height;
		}

		if (animate && hasPositionAnimations)
		{
			seqRemovedKeyframe.Append(seqRepositionKeyframe);
		}

		// Content container size
		RectTransform contentRectTransform = scrollView.content;
		float currentContentHeight = contentRectTransform.sizeDelta.y;
		// Content height is the absolute total offset, 350 in the example above.
		Vector2 newSize = new Vector2(contentRectTransform.sizeDelta.x, Math.Abs(currentOffset));
		if (currentOffset != currentContentHeight)
		{
			if (animate)
			{
				// The resize is joined to the last appended step, so it runs alongside whichever
				// animation came last.
				seqRemovedKeyframe.Join(contentRectTransform.DOSizeDelta(newSize, 0.5f));
			}
			else
			{
				contentRectTransform.sizeDelta = newSize;
			}
		}

		// Fade in
		bool hasInsertAnimations = false;
        if (animate && itemsToInsert.Count > 0)
        {
            var seq = DOTween.Sequence();
            foreach (var id in itemsToInsert)
            {
				var wrapperCell = wrapperCells[id];
				var transform = wrapperCell.transform as RectTransform;
				var canvasGroup = wrapperCell.GetComponent<CanvasGroup>();
                seq.Join(transform.DOAnchorPosX(0.0f, 0.5f));
                seq.Join(canvasGroup.DOFade(1.0f, 0.5f));
            }
            seqRemovedKeyframe.Append(seq);
			hasInsertAnimations = true;
        }

		// Play animations if needed
		if (animate && (hasRemoveAnimations || hasPositionAnimations || hasInsertAnimations))
		{
			// OnKill fires on completion and on Kill from OnHide, so the busy flags are always
			// cleared and any update queued during the animation runs afterward.
			seqRemovedKeyframe.OnKill(() =>
			{
				currentListAnimation = null;
				isSettingUp = false;
				AttemptUpdateCellsIfPendingUpdate(); // update if we need one
			});

            currentListAnimation = seqRemovedKeyframe.Play();
		}
		else
		{
            // With nothing to animate the setup ends at once, and any queued update runs straight
            // away.
            isSettingUp = false;
            AttemptUpdateCellsIfPendingUpdate(); // update if we need one
        }
	}

	// Competitions
	// UI Details:
	// - Competition list shows all competitions starting soon or in progress, and some recently completed ones.
	// - Competitions that will start soon are at the end.
	// - Competitions that are currently in progress or have rewards to collect appear first.
	// - Competitions that are complete and do not have rewards to claim are removed from the list, immediately when their
	// expiration event is received (no extended delay due to cached Store data).
	private void SetupCompetitionCells(bool animate)
	{
		// Setup lists
		var activeCellIds = new HashSet<int>();
		var itemsToInsert = new HashSet<int>();
		// Create or update existing cells
		var instances = CompetitionStore.Instance.competitionInstances.Values.Where(instance =>
		{
			var progress = CompetitionStore.Instance.competitionProgresses.GetValueOrNull(instance.instanceId);
			// A card is listed only while visible, and a completed instance stays only while it
			// still has rewards to claim.
			return instance.visible && (!instance.completed || (progress != null && instance.HasRewardsPending(progress)));
		});
		foreach (var instance in instances)
		{
			var id = instance.instanceId;
			data[id] = instance;
			activeCellIds.Add(id);
			var contentTemplate = taskCardPrefab;
			bool created;
			// Every competition card uses the same prefab; created marks a new card, so it is
			// inserted with the slide-in animation.
			var controller = GetOrCreateCell(id, contentTemplate, out created) as TaskListItemController;
			if (created)
			{
				itemsToInsert.Add(id);
			}

			var progress = CompetitionStore.Instance.competitionProgresses.GetValueOrNull(id);
			var adapter = new CompetitionTaskViewAdapter(instance, progress);
			controller.SetupWithData(adapter);
		}

		// Any id in data that was not seen in this pass is removed, so completed instances with no
		// rewards leave the list.
		var itemsToRemove = data.Keys.Where(id => !activeCellIds.Contains(id)).ToList();

		// Reorder all cells, delete current non-active cells with animation if needed
		ReorderCells(itemsToInsert, itemsToRemove, animate);
	}

	/// <summary>
	/// Wraps each card in a container with a CanvasGroup, which the list animations fade and move
	/// without touching the card itself.
	/// </summary>
	private GameObject GetWrappedCell(ITaskListItem cell)
	{
		// All cells must be sized by and anchored to the top of the content view.
		var root = new GameObject("CellAnimationContainer", new Type[] { typeof(RectTransform), typeof(CanvasGroup) });
		var rootTransform = root.GetComponent<RectTransform>();
		var cellTransform = cell.GetGameObject().GetComponent<RectTransform>();
		rootTransform.position = Vector3.zero;
		rootTransform.localPosition = Vector3.zero;
		rootTransform.anchoredPosition = Vector3.zero;
		// The pivot and anchors sit at the top and stretch across the width, so anchoredPosition.y
		// is the distance down from the top of the content.
		rootTransform.pivot = new Vector3(0.5f, 1f);
		rootTransform.sizeDelta = cellTransform.sizeDelta;
		rootTransform.anchorMin = new Vector2(0.0f, 1.0f);
		rootTransform.anchorMax = new Vector2(1.0f, 1.0f);
		cell.GetGameObject().transform.SetParent(root.transform, false);
		return root;
	}

	private ITaskListItem GetOrCreateCell(int id, TaskListItemController prefab, out bool created)
	{
		var controller = cardControllers.GetValueOrNull(id);
		if (controller == null)
		{
			controller = Instantiate(prefab);
			controller.SetDialog(this);
			cardControllers[id] = controller;
			var wrappedCell = GetWrappedCell(controller);
			wrappedCell.transform.SetParent(contentView.transform, false);
			wrapperCells.Add(id, wrappedCell);
			created = true;
		}
		else
		{
			created = false;
		}
		return controller;
	}
	
	// UI UPDATING AND ANIMATIONS

	private bool CanUpdateCells()
	{
		return !isRewardAnimating && currentListAnimation == null && !isSettingUp;
	}

	private Tween currentListAnimation; // animation moving the list around
	private bool hasPendingUpdate;
	private bool isSettingUp;
	private void AttemptUpdateCellsIfPendingUpdate()
	{
		if (CanUpdateCells() && hasPendingUpdate)
		{
			hasPendingUpdate = false;
			SetupCells();
		}
	}

	/// <summary>
	/// Skipped during setup; unlike SetupCells it does not queue the update.
	/// </summary>
	public void Refresh()
	{
        if (!isSettingUp)
        {
            SetupCells();
        }
    }

	/// <summary>
	/// A blocked call is not dropped: it sets hasPendingUpdate and runs again when the blocking
	/// state ends.
	/// </summary>
	private void SetupCells(bool initial = false)
	{
		// Check for conflicts
		if (!CanUpdateCells())
		{
			hasPendingUpdate = true;
			return;
		}

		// Setup
		isSettingUp = true;
		// The first build is not animated, so cards appear in place when the dialog opens.
		SetupCompetitionCells(!initial);
	}

	/// <summary>
	/// Waits one frame so that layout has placed the cells before scrolling. The id is cleared
	/// afterward so the scroll happens only once.
	/// </summary>
	private IEnumerator SetupInitialScrollTo()
	{
		yield return new WaitForEndOfFrame();
		var cell = wrapperCells.GetValueOrNull(pendingScrollId);
		if (cell != null)
		{
			scrollView.ScrollTo(cell.transform as RectTransform, new Vector2(0.0f, 0.95f), hiliteOnly: true);
		}
		pendingScrollId = 0;
	}

	// HELPER CLASSES
	private class StoryQuestComparer : IComparer<int>
	{
		private Dictionary<int, object> data;
		public StoryQuestComparer(Dictionary<int, object> data)
		{
			this.data = data;
		}

		public int Compare(int first, int second)
		{
			StoryQuest firstItem = (StoryQuest)data[first];
			StoryQuest secondItem = (StoryQuest)data[second];
			// Status first, then expiration
			int statusComparison = firstItem.CompareTo(secondItem);
			if (statusComparison == 0)
			{
				// Ties fall back to the id difference so two distinct cards never compare equal;
				// with OrderBy an equal pair would keep no defined order, and distinct ids keep
				// every card at a stable slot.
				return first - second; // make sure none are 0, so that functional deletion works
			}
			return statusComparison;
		}
	}

	private class CompetitionInstanceComparer : IComparer<int>
	{
		private Dictionary<int, object> data;
		public CompetitionInstanceComparer(Dictionary<int, object> data)
		{
			this.data = data;
		}

		/// <summary>
		/// Reads both the cached instance data and the live progress store on every comparison, so
		/// the order reflects claimable rewards at the moment ReorderCells sorts.
		/// </summary>
		public int Compare(int first, int second)
		{
			var firstItem = (CompetitionInstance)data[first];
			var secondItem = (CompetitionInstance)data[second];
			var firstProgress = CompetitionStore.Instance.competitionProgresses.GetValueOrNull(first);
			var secondProgress = CompetitionStore.Instance.competitionProgresses.GetValueOrNull(second);
			// Rewards to collect first
			// Active events next, then ended events, soonest to end first.
			// Future events afterwards, soonest to start first.
			// Ended events are treated as ending at max so they are at the end.
			int firstStatus;
			// Status rank: pending rewards sort as 0 (top), completed instances as int.MaxValue
			// (bottom), and everything else by its progression end date, so the soonest to end
			// comes first.
			if (firstProgress != null && firstItem.HasRewardsPending(firstProgress))
			{
				firstStatus = 0;
			}
			else if (firstItem.completed)
			{
				firstStatus = int.MaxValue;
			}
			else
			{
				firstStatus = firstItem.progressionEndDate;
			}
			int secondStatus;
			if (secondProgress != null && secondItem.HasRewardsPending(secondProgress))
			{
				secondStatus = 0;
			}
			else if (secondItem.completed)
			{
				secondStatus = int.MaxValue;
			}
			else
			{
				secondStatus = secondItem.progressionEndDate;
			}
			if (firstStatus == secondStatus)
			{
				// Ties fall back to the id difference so two distinct instances never compare
				// equal and their relative order stays the same between rebuilds.
				return first - second; // make sure none are 0, so that functional deletion works
			}
			return firstStatus - secondStatus;
		}
	}
}
