/*
 * Drives tutorial progress for a Unity scene from a single component. Changes in several stores,
 * triggers and UI items lead to a check that is put off by one frame. The check walks every
 * unfinished tutorial track, finds the next stage from the tech tree, picks the highest sub-step
 * whose triggers are met, shows its conversation, and begins or ends that stage's hooks. Active
 * hooks are indexed by track, by type (observable, so UI can react) and by instance count.
 * Registered UI items receive matching hooks. Completed stages are queued per track and reported
 * one at a time, with a growing delay between retries after an error.
 */
using JALMELIO;
using JALMELIO.Extension;
using JALMELIO.Observation;
using JALMELIO.Utility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialController : SingletonBehaviour<TutorialController>
{
	/// <summary>
	/// When every tutorial is done, true keeps all state instead of calling StopRunning, but the
	/// component is still disabled.
	/// </summary>
	[Header("Test Params")]
	public bool forceContinueRunning;

	/// <summary>
	/// True while a submission chain is in progress. It is set before the first
	/// SubmitTutorialStagesAfterDelay starts and cleared only when that chain finds nothing left to
	/// report, so at most one chain runs at a time.
	/// </summary>
	private bool tutorialSubmissionRunning;

	/// <summary>
	/// Handle of the pending deferred check. Non-null means a check is already scheduled, and
	/// TryCheck will not schedule another unless forced.
	/// </summary>
	private Coroutine tutorialCheckCoroutine;

	/// <summary>
	/// Per track: -2 (the default) means the current stage has not started, -1 means it has started
	/// with no sub-step met, and 0 or more is the index of the last sub-step acted on.
	/// </summary>
	protected Dictionary<int, int> previousSubStepIndexByTrack = new Dictionary<int, int>();

	protected HashSet<TutorialTrigger> activeTriggers = new HashSet<TutorialTrigger>();

	protected Dictionary<int, HashSet<TutorialHook>> activeHooksByTrack = new Dictionary<int, HashSet<TutorialHook>>();

	/// <summary>
	/// Stored as the number of BeginHook calls minus one: the first begin stores 0, and each later
	/// begin adds one.
	/// </summary>
	protected Dictionary<TutorialHook, int> activeHookInstanceCounts = new Dictionary<TutorialHook, int>();

	/// <summary>
	/// Distinct active hooks grouped by type. Sets are changed in place, so changes are announced
	/// to key observers by explicit NotifyKeyObservers calls.
	/// </summary>
	public ObservableDictionary<TutorialHook.HookType, HashSet<TutorialHook>> activeHooksByType = new ObservableDictionary<TutorialHook.HookType, HashSet<TutorialHook>>();

	protected Dictionary<string, HashSet<TutorialUIItem>> tutorialUIItemsByName = new Dictionary<string, HashSet<TutorialUIItem>>();

	/// <summary>
	/// Completed stage numbers per track still waiting to be reported. A stage is removed only
	/// after the report succeeds.
	/// </summary>
	protected Dictionary<int, List<int>> completedTutorialsToSubmit = new Dictionary<int, List<int>>();

	private bool running = true;

	private int lastCheckFrame = -1;

	/// <summary>
	/// Retry delay in seconds. It doubles on each error up to 10 (0.5, 1, 2, 4, 8, 10) and returns
	/// to 0.5 after a success.
	/// </summary>
	private float tutorialErrorResubmitDelay = 0.5f;

	public static TutorialController RunningInstance
	{
		get
		{
			// Yields null once the controller has stopped, so callers cannot add triggers or UI
			// items to a stopped controller through this accessor.
			if (SingletonBehaviour<TutorialController>.Instance != null && !SingletonBehaviour<TutorialController>.Instance.IsRunning())
			{
				return null;
			}
			return SingletonBehaviour<TutorialController>.Instance;
		}
	}

	protected void OnEnable()
	{
		// Any change in these stores leads to a check through HookCheck, and the same set is
		// removed in OnDisable.
		Singleton<TutorialStore>.Instance.userTutorials.Observe(HookCheck);
		Singleton<RequirementStore>.Instance.userRequirements.Observe(HookCheck);
		Singleton<HeroStore>.Instance.userHeroes.Observe(HookCheck);
		Singleton<LandStore>.Instance.userLandStates.Observe(HookCheck);
		Singleton<TroopStore>.Instance.allTroops.Observe(HookCheck);
		Singleton<TroopStore>.Instance.allInjuredTroops.Observe(HookCheck);
		Singleton<QuestStore>.Instance.observableQuestInfo.Observe(HookCheck);
		// Runs one check right away, so state that already exists in the stores is handled without
		// waiting for a change.
		TryCheck();
	}

	protected void OnDisable()
	{
		Singleton<TutorialStore>.Instance.userTutorials.RemoveObservation(HookCheck);
		Singleton<RequirementStore>.Instance.userRequirements.RemoveObservation(HookCheck);
		Singleton<HeroStore>.Instance.userHeroes.RemoveObservation(HookCheck);
		Singleton<LandStore>.Instance.userLandStates.RemoveObservation(HookCheck);
		Singleton<TroopStore>.Instance.allTroops.RemoveObservation(HookCheck);
		Singleton<TroopStore>.Instance.allInjuredTroops.RemoveObservation(HookCheck);
		Singleton<QuestStore>.Instance.observableQuestInfo.RemoveObservation(HookCheck);
	}

	public bool IsRunning()
	{
		return running;
	}

	public void StopRunning()
	{
		// Clears hook, trigger and UI item state. Sub-step progress and the submission queue are
		// kept, and later Add calls are ignored.
		running = false;
		tutorialUIItemsByName.Clear();
		activeTriggers.Clear();
		activeHooksByType.Clear();
		activeHooksByTrack.Clear();
		activeHookInstanceCounts.Clear();
	}

	public void OnCityLoaded()
	{
		// Re-announces the current HIGHLIGHT_LAND hooks, which may be null, with a null old value
		// so observers can re-apply highlights to the newly loaded city.
		activeHooksByType.NotifyKeyObservers(TutorialHook.HookType.HIGHLIGHT_LAND, null, activeHooksByType.BackingDictionary().GetValueOrNull(TutorialHook.HookType.HIGHLIGHT_LAND));
	}

	public void AddTrigger(TutorialTrigger trigger)
	{
		// HashSet.Add returns false for a trigger that is already active, so duplicates cause no
		// extra check.
		if (running && activeTriggers.Add(trigger))
		{
			TryCheck();
		}
	}

	/// <summary>
	/// Pass false to remove a trigger without starting a check.
	/// </summary>
	public void RemoveTrigger(TutorialTrigger trigger, bool withCheck = true)
	{
		if (activeTriggers.Remove(trigger) && withCheck && running)
		{
			TryCheck();
		}
	}

	public void AddTutorialUIItem(TutorialUIItem tutorialUIItem)
	{
		if (!running)
		{
			return;
		}
		// Items are grouped by name, and a missing or null set is replaced with a new one.
		if (!tutorialUIItemsByName.TryGetValue(tutorialUIItem.tutorialItemName, out var uiItems) || uiItems == null)
		{
			uiItems = new HashSet<TutorialUIItem>();
			tutorialUIItemsByName[tutorialUIItem.tutorialItemName] = uiItems;
		}
		// Only a newly added item gets hooks, so registering the same item twice does not apply
		// hooks twice.
		if (uiItems.Add(tutorialUIItem))
		{
			// Each of these hook types is expected to be a StringTutorialHook whose strParameter
			// holds the target item's name.
			if (this.activeHooksByType.TryGetValue(TutorialHook.HookType.DISABLE_INTERACTIVITY, out var disableInteractivityHooks))
			{
				foreach (TutorialHook hook in disableInteractivityHooks)
				{
					StringTutorialHook stringHook = hook as StringTutorialHook;
					if (stringHook.strParameter == tutorialUIItem.tutorialItemName)
					{
						tutorialUIItem.ApplyHook(hook);
					}
				}
			}
			if (this.activeHooksByType.TryGetValue(TutorialHook.HookType.FORCE_INTERACTIVITY, out var forceInteractivityHooks))
			{
				foreach (TutorialHook hook in forceInteractivityHooks)
				{
					StringTutorialHook stringHook = hook as StringTutorialHook;
					if (stringHook.strParameter == tutorialUIItem.tutorialItemName)
					{
						tutorialUIItem.ApplyHook(hook);
					}
				}
			}
			if (this.activeHooksByType.TryGetValue(TutorialHook.HookType.DISABLE_GAMEOBJECT, out var disableGameObjectHooks))
			{
				foreach (TutorialHook hook in disableGameObjectHooks)
				{
					StringTutorialHook stringHook = hook as StringTutorialHook;
					if (stringHook.strParameter == tutorialUIItem.tutorialItemName)
					{
						tutorialUIItem.ApplyHook(hook);
					}
				}
			}
			if (this.activeHooksByType.TryGetValue(TutorialHook.HookType.HIGHLIGHT_GAMEOBJECT, out var highlightHooks))
			{
				foreach (TutorialHook hook in highlightHooks)
				{
					StringTutorialHook stringHook = hook as StringTutorialHook;
					if (stringHook.strParameter == tutorialUIItem.tutorialItemName)
					{
						tutorialUIItem.ApplyHook(hook);
						// Highlight observers are notified again so they can include the new item.
						this.activeHooksByType.NotifyKeyObservers(TutorialHook.HookType.HIGHLIGHT_GAMEOBJECT, highlightHooks, highlightHooks);
					}
				}
			}
			// Point hooks are not applied to the item. Their observers are only re-notified so
			// they can aim at the new item.
			if (!this.activeHooksByType.TryGetValue(TutorialHook.HookType.POINT_GAMEOBJECT, out var pointHooks))
			{
				return;
			}
			foreach (TutorialHook hook in pointHooks)
			{
				StringTutorialHook stringHook = hook as StringTutorialHook;
				if (stringHook.strParameter == tutorialUIItem.tutorialItemName)
				{
					this.activeHooksByType.NotifyKeyObservers(TutorialHook.HookType.POINT_GAMEOBJECT, pointHooks, pointHooks);
				}
			}
		}
	}

	public void RemoveTutorialUIItem(TutorialUIItem tutorialUIItem)
	{
		if (!running)
		{
			return;
		}
		if (tutorialUIItemsByName.TryGetValue(tutorialUIItem.tutorialItemName, out var uiItems) && uiItems != null)
		{
			// Hooks already applied to the item are not revoked here. Only highlight and point
			// observers are told to refresh.
			uiItems.Remove(tutorialUIItem);
			if (this.activeHooksByType.TryGetValue(TutorialHook.HookType.HIGHLIGHT_GAMEOBJECT, out var highlightHooks))
			{
				foreach (TutorialHook hook in highlightHooks)
				{
					StringTutorialHook stringHook = hook as StringTutorialHook;
					if (stringHook.strParameter == tutorialUIItem.tutorialItemName)
					{
						this.activeHooksByType.NotifyKeyObservers(TutorialHook.HookType.HIGHLIGHT_GAMEOBJECT, highlightHooks, highlightHooks);
					}
				}
			}
			if (!this.activeHooksByType.TryGetValue(TutorialHook.HookType.POINT_GAMEOBJECT, out var pointHooks))
			{
				return;
			}
			foreach (TutorialHook hook in pointHooks)
			{
				StringTutorialHook stringHook = hook as StringTutorialHook;
				if (stringHook.strParameter == tutorialUIItem.tutorialItemName)
				{
					this.activeHooksByType.NotifyKeyObservers(TutorialHook.HookType.POINT_GAMEOBJECT, pointHooks, pointHooks);
				}
			}
		}
	}

	public HashSet<TutorialUIItem> GetTutorialUIItems(string tutorialItemName)
	{
		// Returns null when no item has been registered under this name.
		return tutorialUIItemsByName.GetValueOrNull(tutorialItemName);
	}

	public void OnTutorialSuccess(int tutorialTrack, int tutorialStage)
	{
		if (completedTutorialsToSubmit.TryGetValue(tutorialTrack, out var stagesToSubmit))
		{
			// The reported stage leaves the queue. The next submission run then reports whatever
			// is left or ends the chain.
			stagesToSubmit.Remove(tutorialStage);
		}
		tutorialErrorResubmitDelay = 0.5f;
		StartCoroutine(SubmitTutorialStagesAfterDelay(0f));
	}

	public void OnTutorialError()
	{
		// Doubles the delay, capped at 10 seconds, before trying the queue again.
		tutorialErrorResubmitDelay = Mathf.Min(tutorialErrorResubmitDelay * 2f, 10f);
		StartCoroutine(SubmitTutorialStagesAfterDelay(tutorialErrorResubmitDelay));
	}

	public IEnumerator SubmitTutorialStagesAfterDelay(float delay)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		JALMELIO.Tuple<int, int> tutorialToSubmit = null;
		// The loop does not break, so the pick is the first queued stage of the last non-empty
		// track in dictionary order.
		foreach (KeyValuePair<int, List<int>> queuePair in completedTutorialsToSubmit)
		{
			if (queuePair.Value.Count > 0)
			{
				tutorialToSubmit = new JALMELIO.Tuple<int, int>(queuePair.Key, queuePair.Value[0]);
			}
		}
		if (tutorialToSubmit != null)
		{
			// The success and failure callbacks start the next run, so reports go out one after
			// another until the queue is empty.
			TutorialManager.ReportTutorialStage(tutorialToSubmit.First, tutorialToSubmit.Second, KrakenUtility.GetDefaultSuccessCallback(null, delegate(JObject data)
			{
				OnTutorialSuccess(tutorialToSubmit.First, tutorialToSubmit.Second);
			}), KrakenUtility.GetDefaultFailureCallback(null, delegate(JObject data, string error)
			{
				OnTutorialError();
			}, null, reportError: false), true);
		}
		else
		{
			// Nothing is queued, so the chain ends, and CheckTutorialStage may start a new one
			// later.
			tutorialSubmissionRunning = false;
		}
	}

	protected void HookCheck()
	{
		// Several stores can change in the same frame, and only the first change in that frame
		// asks for a check.
		if (running && Time.frameCount != lastCheckFrame)
		{
			lastCheckFrame = Time.frameCount;
			TryCheck();
		}
	}

	private bool TutorialShouldBeStarted(TutorialStage tutorialStage)
	{
		// A value of -1 or more means the stage was already started. Otherwise the stage starts
		// only when CanStart accepts the active triggers, and it is then marked -1.
		bool alreadyStarted = previousSubStepIndexByTrack.GetValueOrDefault(tutorialStage.tutorialTrack, -2) >= -1;
		if (!alreadyStarted && tutorialStage.CanStart(activeTriggers))
		{
			previousSubStepIndexByTrack[tutorialStage.tutorialTrack] = -1;
			return true;
		}
		return alreadyStarted;
	}

	public void TryCheck(bool forceCheck = false)
	{
		// Checks are merged: while one is pending, further calls do nothing unless forceCheck is
		// set.
		if (tutorialCheckCoroutine == null || forceCheck)
		{
			tutorialCheckCoroutine = StartCoroutine(TryCheckCoroutine(forceCheck));
		}
	}

	protected IEnumerator TryCheckCoroutine(bool forceCheck)
	{
		// Waits one frame so that several changes in the same frame are handled by a single pass.
		// The handle is cleared afterwards so later changes can schedule a new check.
		yield return null;
		tutorialCheckCoroutine = null;
		foreach (int tutorialTrack in Singleton<TechTreeStore>.Instance.techTree.tutorials.Keys)
		{
			if (Singleton<TutorialStore>.Instance.completedTutorials.Contains(tutorialTrack))
			{
				continue;
			}
			// The store's stage index is the last finished stage, or 0 if missing, so stage index
			// + 1 is checked. For example, a value of 3 checks stage 4.
			if (!Singleton<TutorialStore>.Instance.currentTutorialStage.TryGetValue(tutorialTrack, out var currentStageIndex))
			{
				currentStageIndex = 0;
			}
			TutorialStage currentStage = null;
			if (!Singleton<TechTreeStore>.Instance.techTree.tutorials[tutorialTrack].TryGetValue(currentStageIndex + 1, out currentStage))
			{
				// A track with no such stage is logged and skipped.
				Logging.LogError("{0}: Missing Tutorial! track:{1} stage:{2}", Logging.GetLogPrefix(this), tutorialTrack, currentStageIndex + 1);
			}
			else if (TutorialShouldBeStarted(currentStage))
			{
				CheckTutorialStage(currentStage, forceCheck);
			}
		}
		// Once the completed count reaches the number of valid tracks, the controller disables
		// itself, which also removes the store observations in OnDisable.
		if (Singleton<TutorialStore>.Instance.completedTutorials.Count >= Singleton<TechTreeStore>.Instance.validTutorialTracks().Count)
		{
			if (!forceContinueRunning)
			{
				StopRunning();
			}
			base.enabled = false;
		}
	}

	protected void CheckTutorialStage(TutorialStage currentStage, bool forceCheck = false)
	{
		if (currentStage.IsComplete())
		{
			// Each stage is queued once. Ending the track's hooks and resetting its progress to -2
			// happen only the first time.
			if (!completedTutorialsToSubmit.TryGetValue(currentStage.tutorialTrack, out var stagesToSubmit))
			{
				stagesToSubmit = new List<int>();
				completedTutorialsToSubmit[currentStage.tutorialTrack] = stagesToSubmit;
			}
			if (!stagesToSubmit.Contains(currentStage.tutorialStage))
			{
				stagesToSubmit.Add(currentStage.tutorialStage);
				if (activeHooksByTrack.TryGetValue(currentStage.tutorialTrack, out var completedTrackHooks) && completedTrackHooks != null)
				{
					foreach (TutorialHook hook in completedTrackHooks)
					{
						EndHook(hook);
					}
					completedTrackHooks.Clear();
				}
				previousSubStepIndexByTrack[currentStage.tutorialTrack] = -2;
			}
			if (!tutorialSubmissionRunning)
			{
				tutorialSubmissionRunning = true;
				StartCoroutine(SubmitTutorialStagesAfterDelay(0f));
			}
			// Moves on to the next stage of the same track. Because progress was reset to -2, that
			// stage must pass CanStart before it is checked.
			if (Singleton<TechTreeStore>.Instance.techTree.tutorials[currentStage.tutorialTrack].TryGetValue(currentStage.tutorialStage + 1, out currentStage) && TutorialShouldBeStarted(currentStage))
			{
				CheckTutorialStage(currentStage);
			}
			return;
		}
		// A stage with no sub-steps does nothing until it is complete, and its progress is left
		// unchanged.
		if (currentStage.subSteps.Count <= 0)
		{
			return;
		}
		int previousSubStepIndex = previousSubStepIndexByTrack.GetValueOrDefault(currentStage.tutorialTrack, -2);
		int subStepCount = currentStage.subSteps.Count;
		int currentSubStepIndex = -1;
		// Scans from the end, so the highest met sub-step wins. For example, if sub-steps 0 and 2
		// are met, the index is 2. If none is met, the index stays -1.
		for (int index = subStepCount - 1; index >= 0; index--)
		{
			if (currentStage.subSteps[index].AreTriggersMet(activeTriggers))
			{
				currentSubStepIndex = index;
				break;
			}
		}
		// Nothing changed since the last pass, so hooks and conversations are left alone unless
		// the check was forced.
		if (!forceCheck && currentSubStepIndex == previousSubStepIndex)
		{
			return;
		}
		HashSet<TutorialHook> trackHooks = null;
		if (!activeHooksByTrack.TryGetValue(currentStage.tutorialTrack, out trackHooks) || trackHooks == null)
		{
			trackHooks = new HashSet<TutorialHook>();
			activeHooksByTrack[currentStage.tutorialTrack] = trackHooks;
		}
		TutorialConversation tutorialConversation = null;
		// With no sub-step met (-1), active hooks are kept as they are and only the stored index
		// changes.
		if (currentSubStepIndex >= 0)
		{
			tutorialConversation = currentStage.subSteps[currentSubStepIndex].conversation;
			// ShouldDisplay gets both the old and the new index, so moving between sub-steps
			// decides whether the conversation is shown again.
			if (tutorialConversation != null && tutorialConversation.ShouldDisplay(previousSubStepIndex, currentSubStepIndex))
			{
				Singleton<ConversationStore>.Instance.InjectTutorialConversation(tutorialConversation);
			}
			foreach (TutorialHook hook in currentStage.hooks)
			{
				// Hook steps are one-based, compared with index + 1. For example, at index 2 (step
				// 3), an active hook with an end step of 3 or less ends, and so does one whose
				// start step is 3 or more.
				if (hook.endSubStep.HasValue && (hook.endSubStep.Value <= currentSubStepIndex + 1 || hook.startSubStep >= currentSubStepIndex + 1) && trackHooks.Contains(hook))
				{
					EndHook(hook);
					trackHooks.Remove(hook);
				}
			}
			foreach (TutorialHook hook2 in currentStage.hooks)
			{
				// Skips hooks that have ended, are already active, or start after the current
				// step. A hook that starts exactly at the current step also waits until that
				// step's conversation is complete.
				if ((hook2.endSubStep.HasValue && hook2.endSubStep.Value <= currentSubStepIndex + 1) || trackHooks.Contains(hook2) || (hook2.startSubStep.HasValue && hook2.startSubStep.Value > currentSubStepIndex + 1) || (hook2.startSubStep.HasValue && hook2.startSubStep.Value == currentSubStepIndex + 1 && tutorialConversation != null && !Singleton<TutorialStore>.Instance.IsConversationComplete(tutorialConversation, tutorialConversation.resetOnLogin || tutorialConversation.resetOnTrigger, true)))
				{
					continue;
				}
				trackHooks.Add(hook2);
				BeginHook(hook2);
			}
		}
		// Stored even when it is -1, so the same result on the next pass returns early at the
		// comparison above.
		previousSubStepIndexByTrack[currentStage.tutorialTrack] = currentSubStepIndex;
	}

	protected void BeginHook(TutorialHook hook)
	{
		// A repeated begin only adds to the count. Registration and applying to UI items happen on
		// the first begin alone.
		if (!activeHookInstanceCounts.TryGetValue(hook, out var _))
		{
			activeHookInstanceCounts[hook] = 0;
		}
		else
		{
			activeHookInstanceCounts[hook]++;
			return;
		}
		if (!activeHooksByType.TryGetValue(hook.hookType, out var hooksOfType) || hooksOfType == null)
		{
			hooksOfType = new HashSet<TutorialHook>();
			hooksOfType.Add(hook);
			activeHooksByType[hook.hookType] = hooksOfType;
		}
		else if (hooksOfType.Add(hook))
		{
			activeHooksByType.NotifyKeyObservers(hook.hookType, null, hooksOfType);
		}
		switch (hook.hookType)
		{
		case TutorialHook.HookType.DISABLE_INTERACTIVITY:
		case TutorialHook.HookType.FORCE_INTERACTIVITY:
		case TutorialHook.HookType.DISABLE_GAMEOBJECT:
		case TutorialHook.HookType.HIGHLIGHT_GAMEOBJECT:
			// The four UI hook types are applied to every registered item whose name matches
			// strParameter. Items registered later get them in AddTutorialUIItem.
			if (tutorialUIItemsByName.TryGetValue((hook as StringTutorialHook).strParameter, out var uiItems))
			{
				foreach (TutorialUIItem item in uiItems)
				{
					item.ApplyHook(hook);
				}
			}
			break;
		}
	}

	protected void EndHook(TutorialHook hook)
	{
		// A hook that was never begun is ignored.
		if (activeHookInstanceCounts.TryGetValue(hook, out var instanceCount))
		{
			instanceCount--;
			activeHookInstanceCounts[hook] = instanceCount;
			// At zero or below, the hook is dropped from the count and type indexes, and matching
			// UI items revoke it.
			if (instanceCount <= 0)
			{
				activeHookInstanceCounts.Remove(hook);
				if (activeHooksByType.TryGetValue(hook.hookType, out var hooksOfType) && hooksOfType != null)
				{
					hooksOfType.Remove(hook);
					activeHooksByType.NotifyKeyObservers(hook.hookType, null, hooksOfType);
				}
				switch (hook.hookType)
				{
				case TutorialHook.HookType.DISABLE_INTERACTIVITY:
				case TutorialHook.HookType.FORCE_INTERACTIVITY:
				case TutorialHook.HookType.DISABLE_GAMEOBJECT:
				case TutorialHook.HookType.HIGHLIGHT_GAMEOBJECT:
					if (tutorialUIItemsByName.TryGetValue((hook as StringTutorialHook).strParameter, out var uiItems))
					{
						foreach (TutorialUIItem item in uiItems)
						{
							item.RevokeHook(hook);
						}
					}
					break;
				}
			}
		}
	}

	public int ActiveHookCount(TutorialHook.HookType hookType)
	{
		// Counts distinct active hooks of the type, not begin calls. It returns 0 when none are
		// active.
		if (activeHooksByType.TryGetValue(hookType, out var hooksOfType) && hooksOfType != null)
		{
			return hooksOfType.Count;
		}
		return 0;
	}
}
