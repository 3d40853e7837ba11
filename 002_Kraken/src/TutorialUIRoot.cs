/*
 * Locks this UI object's CanvasGroup, turning off both interactivity and raycast blocking, while
 * the tutorial controller holds certain active hooks. Three flags are tracked: a game object
 * highlight hook that names a registered TutorialUIItem, any land highlight hook, and any
 * disable-all hook. While enabled it observes those three keys of the controller's
 * activeHooksByType and pulls their current values at once. It drops the observations on disable,
 * and CheckUILock combines the flags after each update.
 */
using System.Collections.Generic;
using JALMELIO.Extension;
using JALMELIO.Observation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Addon for a UI game object to listen to tutorial hooks that disable their UI
/// (ex, Building land exploration should disable the UI ... )
/// </summary>
public class TutorialUIRoot : MonoBehaviour
{
    private CanvasGroup _canvasGroup;

    /// <summary>
    /// The first OnEnable comes before Start and does nothing; Start sets this and calls OnEnable,
    /// and every later re-enable subscribes directly.
    /// </summary>
    private bool started;

    /// <summary>
    /// One flag per hook key; any of them being true locks the UI.
    /// </summary>
    private bool lockByGameObject;
    private bool lockByLand;
    private bool lockByDisableAll;

    /// <summary>
    /// Reuses a CanvasGroup already on the object or adds one, then caches it.
    /// </summary>
    public CanvasGroup canvasGroup
    {
        get
        {
            if (_canvasGroup == null)
            {
                _canvasGroup = gameObject.GetComponent<CanvasGroup>();
                if (_canvasGroup == null)
                {
                    _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }
            return _canvasGroup;
        }
    }


    private void Start()
    {
        started = true;
        OnEnable();
    }

    private void OnEnable()
    {
        if (started)
        {
            // Each key is observed and then its handler is called right away with the current set,
            // with oldHooks null, so hooks that were already active before subscribing still lock
            // the UI. GetValueOrNull yields null for an absent key, which the handlers treat as no
            // hooks.
            SingletonBehaviour<TutorialController>.Instance.activeHooksByType.ObserveKey(
                TutorialHook.HookType.HIGHLIGHT_GAMEOBJECT,
                OnGameObjectHighlightHooksUpdated);
            OnGameObjectHighlightHooksUpdated(null, SingletonBehaviour<TutorialController>.Instance.activeHooksByType.BackingDictionary()
                .GetValueOrNull(TutorialHook.HookType.HIGHLIGHT_GAMEOBJECT));

            SingletonBehaviour<TutorialController>.Instance.activeHooksByType.ObserveKey(
                TutorialHook.HookType.HIGHLIGHT_LAND,
                OnLandtHighlightHooksUpdated);
            OnLandtHighlightHooksUpdated(null, SingletonBehaviour<TutorialController>.Instance.activeHooksByType.BackingDictionary()
                .GetValueOrNull(TutorialHook.HookType.HIGHLIGHT_LAND));

            SingletonBehaviour<TutorialController>.Instance.activeHooksByType.ObserveKey(
                TutorialHook.HookType.DISABLE_ALL_INTERACTIVITY,
                OnDisableInteractivityHooksUpdated);
            OnDisableInteractivityHooksUpdated(null, SingletonBehaviour<TutorialController>.Instance.activeHooksByType.BackingDictionary()
    .GetValueOrNull(TutorialHook.HookType.DISABLE_ALL_INTERACTIVITY));

        }
    }

    private void OnDisable()
    {
        // Unsubscribing is skipped when no TutorialController instance exists.
        if (SingletonBehaviour<TutorialController>.Instance != null)
        {
            SingletonBehaviour<TutorialController>.Instance.activeHooksByType.RemoveObservationOnKey(
                TutorialHook.HookType.HIGHLIGHT_GAMEOBJECT,
                OnGameObjectHighlightHooksUpdated);
            SingletonBehaviour<TutorialController>.Instance.activeHooksByType.RemoveObservationOnKey(
                TutorialHook.HookType.HIGHLIGHT_LAND,
                OnLandtHighlightHooksUpdated);
            SingletonBehaviour<TutorialController>.Instance.activeHooksByType.RemoveObservationOnKey(
                TutorialHook.HookType.DISABLE_ALL_INTERACTIVITY,
                OnDisableInteractivityHooksUpdated);
        }
    }

    /// <summary>
    /// The lock here depends only on the hook count: any land highlight hook locks, whether or not
    /// a land controller is found for it.
    /// </summary>
    public void OnLandtHighlightHooksUpdated(HashSet<TutorialHook> oldHooks, HashSet<TutorialHook> newHooks)
    {
        CityLayoutLandController highlightedLand = null;
        if (newHooks != null)
        {
            IntTutorialHook hook = null;
            // Find the first highlighted land controller
            foreach (TutorialHook newHook in newHooks)
            {
                // Hooks that aren't IntTutorialHook are skipped, and the search stops at the first
                // intParameter that resolves to a land controller.
                hook = newHook as IntTutorialHook;
                if (hook != null && SingletonBehaviour<CityLayoutController>.Instance != null)
                {
                    highlightedLand = SingletonBehaviour<CityLayoutController>.Instance.GetLandController(hook.intParameter);
                    if (highlightedLand != null)
                    {
                        break;
                    }
                }
            }
        }

        // set the lock status to be true only if there are any land highlight hooks
        lockByLand = newHooks != null && newHooks.Count > 0;

        CheckUILock();
    }

    /// <summary>
    /// Locks only if some StringTutorialHook's strParameter names at least one registered
    /// TutorialUIItem. For example, a hook naming "CityContextControlButton-Build" locks while such
    /// a button is registered, but a hook naming an unregistered item leaves this flag false.
    /// </summary>
    public void OnGameObjectHighlightHooksUpdated(HashSet<TutorialHook> oldHooks, HashSet<TutorialHook> newHooks)
    {

        TutorialUIItem highlightedUIItem = null;
        if (newHooks != null)
        {
            StringTutorialHook hook = null;
            // Find the first tutorialUIItem
            foreach (TutorialHook newHook in newHooks)
            {
                hook = newHook as StringTutorialHook;
                if (hook != null)
                {
                    // Get the first tutorialUIItem with the tutorialUIItemID
                    var items = SingletonBehaviour<TutorialController>.Instance.GetTutorialUIItems(hook.strParameter);
                    if (items != null)
                    {
                        // Takes the first item in the enumeration and leaves the inner loop; the
                        // check below then stops the outer loop once an item is found.
                        foreach (TutorialUIItem item in items)
                        {
                            highlightedUIItem = item;
                            break;
                        }

                        if (highlightedUIItem != null)
                        {
                            break;
                        }
                    }
                }
            }
        }

        // set the lock status to be true only if there is any tutorial items highlighted
        lockByGameObject = highlightedUIItem != null;

        CheckUILock();
    }

    public void OnDisableInteractivityHooksUpdated(HashSet<TutorialHook> oldHooks, HashSet<TutorialHook> newHooks)
    {
        // Any disable-all hook at all locks the UI.
        lockByDisableAll = newHooks != null && newHooks.Count > 0;
        CheckUILock();
    }

    private void CheckUILock()
    {
        // A child CanvasGroup with ignoreParentGroups set is not affected by this lock, which is
        // how a forced-interactive tutorial item can stay usable inside a locked root.
        var locked = lockByGameObject || lockByLand || lockByDisableAll;

        canvasGroup.interactable = !locked;
        canvasGroup.blocksRaycasts = !locked;
    }
}
