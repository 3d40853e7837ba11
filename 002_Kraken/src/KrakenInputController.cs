/*
 * Sends each frame's input through a chain of handlers and turns a back request into closing the
 * topmost open piece of UI. Update gives each handler a running "already handled" flag and the
 * shared inputBlocked value. OnEnable subscribes to two tutorial hook types, a highlight hook and
 * a hook that disables all interactivity, and recomputes inputBlocked from them. PopUi looks for
 * something to close in a fixed order: modals, dialogs, menus, two fixed views, then the bottom
 * HUD.
 */
using System.Collections.Generic;
using JALMELIO.Extension;
using JALMELIO.UI;
using UnityEngine;

public class KrakenInputController : BaseInputController
{
	public virtual void Update()
	{
		bool flag = false;
		foreach (BaseInputController.IInputHandler inputHandler in inputHandlers)
		{
			// Once any handler returns true, flag stays true, so every later handler in the list
			// is told the input was already consumed.
			flag |= inputHandler.ProcessInput(this, flag, inputBlocked);
		}
	}

	public override Camera UICamera => SingletonBehaviour<NavigationController>.Instance.uiCamera;

	protected override void OnBack(bool inputBlocked)
	{
		PopUi(inputBlocked);
	}

	/// <summary>
	/// Returns true when some layer would take the back action, even if inputBlocked stops the
	/// OnBack call, so a blocked back still counts as handled. Only the first matching layer is
	/// acted on.
	/// </summary>
	protected bool PopUi(bool inputBlocked)
	{
		KrakenScreenController instance = KrakenScreenController.Instance;
		AbstractViewController abstractViewController = null;
		abstractViewController = instance.TopModal;
		if (abstractViewController != null)
		{
			if (!inputBlocked)
			{
				abstractViewController.OnBack();
			}
			return true;
		}
		abstractViewController = instance.TopDialog;
		if (abstractViewController != null)
		{
			if (!inputBlocked)
			{
				abstractViewController.OnBack();
			}
			return true;
		}
		abstractViewController = instance.TopMenu;
		if (abstractViewController != null)
		{
			if (!inputBlocked)
			{
				abstractViewController.OnBack();
			}
			return true;
		}
		// The city menu and realm context control are only candidates when their GameObject is
		// active, and the first active one in this order wins.
		AbstractViewController[] array = new AbstractViewController[2] { instance.cityMenu, instance.realmContextControl };
		foreach (AbstractViewController abstractViewController2 in array)
		{
			if (abstractViewController2.gameObject.activeSelf)
			{
				if (!inputBlocked)
				{
					abstractViewController2.OnBack();
				}
				return true;
			}
		}
		if (instance.bottomHud.CanBack())
		{
			if (!inputBlocked)
			{
				// The bottom HUD's own result is passed through, so it may still report the back
				// as unhandled.
				return instance.bottomHud.OnBack();
			}
			return true;
		}
		return false;
	}

	public bool disableByHighlight;

	public bool disableByInteractivity;

	protected virtual void OnEnable()
	{
		SingletonBehaviour<TutorialController>.Instance.activeHooksByType.ObserveKey(TutorialHook.HookType.HIGHLIGHT_GAMEOBJECT, OnObjectHighlightTutorialHook);
		// Applies whatever hooks already exist, with null as the old set, so the flags are correct
		// right away and not only after the next change. A missing key gives null, which both
		// handlers treat as no hooks.
		OnObjectHighlightTutorialHook(null, SingletonBehaviour<TutorialController>.Instance.activeHooksByType.BackingDictionary().GetValueOrNull(TutorialHook.HookType.HIGHLIGHT_GAMEOBJECT));
		SingletonBehaviour<TutorialController>.Instance.activeHooksByType.ObserveKey(TutorialHook.HookType.DISABLE_ALL_INTERACTIVITY, OnDisableInteractivityTutorialHook);
		OnDisableInteractivityTutorialHook(null, SingletonBehaviour<TutorialController>.Instance.activeHooksByType.BackingDictionary().GetValueOrNull(TutorialHook.HookType.DISABLE_ALL_INTERACTIVITY));
	}

	protected virtual void OnDisable()
	{
		// Skips unsubscribing when the TutorialController singleton is already gone.
		if (SingletonBehaviour<TutorialController>.Instance != null)
		{
			SingletonBehaviour<TutorialController>.Instance.activeHooksByType.RemoveObservationOnKey(TutorialHook.HookType.HIGHLIGHT_GAMEOBJECT, OnObjectHighlightTutorialHook);
			SingletonBehaviour<TutorialController>.Instance.activeHooksByType.RemoveObservationOnKey(TutorialHook.HookType.DISABLE_ALL_INTERACTIVITY, OnDisableInteractivityTutorialHook);
		}
	}

	/// <summary>
	/// Highlight blocking turns on only when a string hook names a key with at least one registered
	/// tutorial UI item. Other hook types are skipped, and the search stops at the first item
	/// found.
	/// </summary>
	public void OnObjectHighlightTutorialHook(HashSet<TutorialHook> oldHooks, HashSet<TutorialHook> newHooks)
	{
		TutorialUIItem tutorialUIItem = null;
		if (newHooks != null)
		{
			foreach (TutorialHook newHook in newHooks)
			{
				if (!(newHook is StringTutorialHook stringTutorialHook))
				{
					continue;
				}
				HashSet<TutorialUIItem> tutorialUIItems = SingletonBehaviour<TutorialController>.Instance.GetTutorialUIItems(stringTutorialHook.strParameter);
				if (tutorialUIItems != null)
				{
					foreach (TutorialUIItem item in tutorialUIItems)
					{
						tutorialUIItem = item;
						break;
					}
					if (tutorialUIItem != null)
					{
						break;
					}
				}
			}
		}
		disableByHighlight = tutorialUIItem != null;
		// Both flags are combined, so clearing one hook type leaves input blocked while the other
		// is still active.
		inputBlocked = disableByHighlight || disableByInteractivity;
	}

	public void OnDisableInteractivityTutorialHook(HashSet<TutorialHook> oldHooks, HashSet<TutorialHook> newHooks)
	{
		// Any non-empty hook set disables input, whatever the hooks contain.
		disableByInteractivity = newHooks != null && newHooks.Count > 0;
		inputBlocked = disableByHighlight || disableByInteractivity;
	}
}
