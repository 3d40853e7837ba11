using UnityEngine;

/// <summary>
/// Feeds one quest (or competition) into a quest HUD: it queues the speech-bubble messages for
/// the quest's changes on its controller, names the character that speaks them, and acts when the
/// player taps or collects. The HUD hands itself over with SetController and marks the driver
/// shown with Display and Dismiss.
/// </summary>
public abstract class BaseQuestDriver
{
	protected BaseQuestHudController controller;

	/// <summary>
	/// Whether the driver keeps following its source for further updates.
	/// </summary>
	protected bool isObserving = true;

	private bool displaying;

	/// <summary>
	/// The controller the driver queues its messages on.
	/// </summary>
	protected BaseQuestHudController questInfoManager
	{
		get
		{
			return controller;
		}
	}

	public void SetController(BaseQuestHudController controller)
	{
		this.controller = controller;
	}

	/// <summary>
	/// True while the HUD shows this driver's quest.
	/// </summary>
	public bool IsDisplaying()
	{
		return displaying && controller != null;
	}

	public virtual void Display()
	{
		displaying = true;
	}

	public virtual void Dismiss()
	{
		displaying = false;
	}

	public virtual void StartObserving()
	{
		isObserving = true;
	}

	public virtual void StopObserving()
	{
		isObserving = false;
	}

	/// <summary>
	/// Asset name of the quest giver shown beside the bubble.
	/// </summary>
	public abstract string GetCharacterName();

	public virtual void OnClick()
	{
	}

	public virtual void OnCollect(GameObject caller, RewardBurstingCollectingAnimationControllerDriver rewardBurstingDriver)
	{
	}

	/// <summary>
	/// Stops following the source and lets go of the controller; subclasses remove their queued
	/// messages first.
	/// </summary>
	public virtual void Clean()
	{
		StopObserving();
		displaying = false;
		controller = null;
	}
}
