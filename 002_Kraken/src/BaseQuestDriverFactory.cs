using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one quest driver per quest (or competition) of a source store for a quest HUD: a
/// subclass watches its store, creates the missing drivers, adds them to the controller and
/// removes the ones whose quest is gone.
/// </summary>
public class BaseQuestDriverFactory : MonoBehaviour
{
	protected BaseQuestHudController controller;

	/// <summary>
	/// Drivers by quest instance (or competition instance) id.
	/// </summary>
	protected readonly Dictionary<int, BaseQuestDriver> activeDrivers = new Dictionary<int, BaseQuestDriver>();

	public virtual void StartFactory(BaseQuestHudController controller)
	{
		this.controller = controller;
	}

	/// <summary>
	/// Takes every driver off the controller and stops the periodic checks.
	/// </summary>
	public virtual void StopFactory()
	{
		CancelInvoke();
		if (controller != null)
		{
			foreach (var driver in activeDrivers.Values)
			{
				controller.RemoveDriver(driver);
			}
		}
		activeDrivers.Clear();
		controller = null;
	}
}
