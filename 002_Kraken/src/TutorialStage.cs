/*
 * Models a tutorial stage, its sub-steps and their conversations. A stage can start when it is
 * active and compatible, each trigger's presence in the active set differs from its inverted flag,
 * and its start prerequisites are met. It is complete when it is active, compatible and its
 * complete prerequisites are met. Compatibility is worked out once and cached. Stages are
 * identified by track and stage number; conversations are identified by those and the sub-step as
 * well.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class TutorialStage
{
	public int tutorialTrack;
	public int tutorialStage;
	public string name;
	public bool active;
	public int sortOrder;
	public PrerequisiteSet startPrerequisites;
	public PrerequisiteSet completePrerequisites;
	public List<TutorialTrigger> triggers;
	public List<TutorialHook> hooks;
	public List<TutorialSubStep> subSteps;

	/// <summary>
	/// Marked non-serialized so the cached result is not saved with the stage data.
	/// </summary>
	[NonSerialized]
	private bool? _compatibleCache;

	public bool CanStart(HashSet<TutorialTrigger> activeTriggers)
	{
		if (!active || !IsCompatible())
		{
			return false;
		}
		var triggersSatisfied = true;
		if (triggers != null)
		{
			foreach (var trigger in triggers)
			{
				// A normal trigger must be in the active set and an inverted one must be absent.
				// Contains uses TutorialTrigger's hash and Equals, so both the type and any
				// parameters must match.
				if (activeTriggers.Contains(trigger) == trigger.inverted)
				{
					triggersSatisfied = false;
					break;
				}
			}
		}
		// Checked even when a trigger has already failed.
		var prerequisitesSatisfied = startPrerequisites.AreMet();
		return triggersSatisfied && prerequisitesSatisfied;
	}

	public bool IsComplete()
	{
		return active && IsCompatible() && completePrerequisites.AreMet();
	}

	public bool IsCompatible()
	{
		if (!_compatibleCache.HasValue)
		{
			// The first incompatible part caches false and returns at once; true is cached only
			// after every check passes.
			if (startPrerequisites != null && !startPrerequisites.compatible)
			{
				_compatibleCache = false;
				return _compatibleCache.Value;
			}
			if (completePrerequisites != null && !completePrerequisites.compatible)
			{
				_compatibleCache = false;
				return _compatibleCache.Value;
			}
			// The hooks, triggers and subSteps lists, and each sub-step's trigger list, must be
			// non-null here.
			foreach (var hook in hooks)
			{
				if (!hook.IsCompatible())
				{
					_compatibleCache = false;
					return _compatibleCache.Value;
				}
			}
			foreach (var trigger in triggers)
			{
				if (!trigger.IsCompatible())
				{
					_compatibleCache = false;
					return _compatibleCache.Value;
				}
			}
			foreach (var subStep in subSteps)
			{
				foreach (var trigger in subStep.triggers)
				{
					if (!trigger.IsCompatible())
					{
						_compatibleCache = false;
						return _compatibleCache.Value;
					}
				}
			}
			_compatibleCache = true;
		}
		return _compatibleCache.Value;
	}

	public override int GetHashCode()
	{
		var hash = 17;
		hash = hash * 23 + tutorialTrack.GetHashCode();
		hash = hash * 23 + tutorialStage.GetHashCode();
		return hash;
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}
		// A conversation equals the stage it belongs to when its track and stage numbers match;
		// its sub-step is not compared.
		var conv = obj as TutorialConversation;
		if (conv != null)
		{
			return (tutorialTrack.Equals(conv.tutorialTrack)) &&
				   (tutorialStage.Equals(conv.tutorialStage));
		}
		var stage = obj as TutorialStage;
		if (stage != null)
		{
			return (tutorialTrack.Equals(stage.tutorialTrack)) &&
				   (tutorialStage.Equals(stage.tutorialStage));
		}
		return false;
	}
}

[Serializable]
public class TutorialSubStep
{
	public TutorialConversation conversation;
	public List<TutorialTrigger> triggers;

	/// <summary>
	/// Only the triggers decide, with no prerequisites involved; a null list passes.
	/// </summary>
	public bool AreTriggersMet(HashSet<TutorialTrigger> activeTriggers)
	{
		var triggersSatisfied = true;
		if (triggers != null)
		{
			foreach (var trigger in triggers)
			{
				// If the trigger does not match the desired state and it is not to be ignored, the substep is not ready.
				if (activeTriggers.Contains(trigger) == trigger.inverted && !trigger.ShouldIgnore())
				{
					triggersSatisfied = false;
					break;
				}
			}
		}
		return triggersSatisfied;
	}
}

[Serializable]
public class TutorialConversation : BaseConversation
{
	public int tutorialTrack;
	public int tutorialStage;
	public int tutorialSubStep;
	public bool resetOnTrigger;
	public bool resetOnLogin;

	/// <summary>
	/// Marks the conversation as displayed in the tutorial store, then removes it from the
	/// conversation store; caller is not used.
	/// </summary>
	public override void Complete(UnityEngine.GameObject caller)
	{
		Singleton<TutorialStore>.Instance.MarkTutorialConversationDisplayed(this);
		Singleton<ConversationStore>.Instance.RemoveTutorialConversation(this);
	}

	public override int GetHashCode()
	{
		var hash = 17;
		hash = hash * 23 + tutorialTrack.GetHashCode();
		hash = hash * 23 + tutorialStage.GetHashCode();
		hash = hash * 23 + tutorialSubStep.GetHashCode();
		return hash;
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}
		var conv = obj as TutorialConversation;
		if (conv == null)
		{
			return false;
		}
		return (tutorialTrack.Equals(conv.tutorialTrack)) &&
		       (tutorialStage.Equals(conv.tutorialStage)) &&
		       (tutorialSubStep.Equals(conv.tutorialSubStep));
	}

	public bool ShouldDisplay(int previousSubStepIndex, int currentSubStepIndex)
	{
		// Shows again after moving on to a later sub-step when resetOnTrigger is set, or when
		// resetOnLogin is set and the store's check with true says it is not complete. Otherwise
		// it shows while the store's check with false says it is not complete.
		return (resetOnTrigger && (previousSubStepIndex < currentSubStepIndex)) ||
		       (resetOnLogin && !Singleton<TutorialStore>.Instance.IsConversationComplete(this, true)) ||
		       (!Singleton<TutorialStore>.Instance.IsConversationComplete(this, false));
	}
}
