using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Wrapper class for UI tutorial behavior. Gives UI game objects the ability
/// as tutorial items. Inserted/Removed from the base UI game objects rectTransform.
///
/// This class wil work in tandem with its component TutorialUITrigger and TutorialController
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class TutorialUIItem : MonoBehaviour, IPoolableLifecycleListener, ISelectableListener
{
    // -------------------------------------------------- //
    // Public Variables
    // -------------------------------------------------- //
    public string tutorialItemName;

    // -------------------------------------------------- //
    // Component Variables
    // -------------------------------------------------- //
    private PoolableObject poolEntry;
    private Selectable selectable;

    // -------------------------------------------------- //
    // Protected Variables
    // -------------------------------------------------- //
    protected HashSet<TutorialHook> appliedHooks = new HashSet<TutorialHook>();

    // -------------------------------------------------- //
    // Private Variables
    // -------------------------------------------------- //
    private RectTransform _rectTransform;
    private CanvasGroup _canvasGroup;
    private CanvasGroup _selectableCanvasGroup;

    private bool interactable = true;
    private bool ignoreParent = false;
    private bool? shouldBeForcedActive = null;
    private bool? activeBeforeForced = null;
    private bool? selectableActiveBeforeForced = null;


    private float forcedAlpha = 1;

    protected IComparer hookComparer = new UIHookPriorityComparer();

    // -------------------------------------------------- //
    // MonoBehaviour Functions
    // -------------------------------------------------- //
    private void Awake()
    {
        // Registers with the controller as soon as the object exists, so hooks naming this item
        // can reach it before it is first enabled.
        SingletonBehaviour<TutorialController>.Instance.AddTutorialUIItem(this);
    }

    private void OnDestroy()
    {
        // Unregisters on destroy so the controller drops this item and clears its hooks.
        Clean();
    }

    public void Clean()
    {
        appliedHooks.Clear();
        // The controller may already be gone while the scene tears down, so the removal only runs
        // if it still exists.
        if (SingletonBehaviour<TutorialController>.Instance != null)
        {
            SingletonBehaviour<TutorialController>.Instance.RemoveTutorialUIItem(this);
        }
    }

    public void SetTutorialItemName(string tutorialItemName)
    {
        // On a rename, hooks aimed at the old name are cleared and the canvas groups are reset to
        // the unflagged defaults before the item registers again under the new name.
        if (tutorialItemName != this.tutorialItemName)
        {
            Clean();
            OnAppliedHooksUpdate();
        }
        this.tutorialItemName = tutorialItemName;
        // Registration runs even when the name is unchanged, so the controller may receive this
        // item more than once.
        SingletonBehaviour<TutorialController>.Instance.AddTutorialUIItem(this);
    }

    // -------------------------------------------------- //
    // Pool Functions
    // -------------------------------------------------- //
    public void OnInitialized()
    {

    }

    public void OnGrantedFromPool()
    {
        // Pooled instances are reused, so hooks left from an earlier use are dropped before the
        // item registers again.
        appliedHooks.Clear();
        SingletonBehaviour<TutorialController>.Instance.AddTutorialUIItem(this);
    }

    public void OnReturnToPool()
    {
        Clean();
        // Resets interactivity, parent-ignoring and alpha so the next user of the pooled object
        // does not inherit tutorial state.
        OnAppliedHooksUpdate();
    }

    // -------------------------------------------------- //
    // Component Functions
    // -------------------------------------------------- //
    public void SetSelectableComponent(Selectable selectableComponent)
    {
        selectable = selectableComponent;
        // Clearing the cache makes the getter look up, or add, a CanvasGroup on the new
        // selectable. The current flags are then copied onto it straight away.
        selectableCanvasGroup = null;

        // SetUpdate the canvas group settings if we built a new one
        if (selectableCanvasGroup != null)
        {
            selectableCanvasGroup.interactable = interactable;
            selectableCanvasGroup.ignoreParentGroups = ignoreParent;
        }
    }

    /// <summary>
    /// Returns the recttransform for this object. This will be stored at the time of
    /// first retrieval
    /// </summary>
    /// <value>The rect transform.</value>
    public RectTransform rectTransform
    {
        get
        {
            // cache rect transform the first time it's requested
            if (_rectTransform == null)
            {
                _rectTransform = this.transform as RectTransform;
            }
            return _rectTransform;
        }
    }

    /// <summary>
    /// Returns the canvas group for this rectTransform set
    /// </summary>
    /// <value>The canvas group.</value>
    public CanvasGroup canvasGroup
    {
        get
        {
            if (_canvasGroup == null)
            {
                // Reuses an existing CanvasGroup and adds one only if none is present. The getter
                // therefore never returns null.
                _canvasGroup = gameObject.GetComponent<CanvasGroup>();
                if (_canvasGroup == null)
                {
                    _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }
            return _canvasGroup;
        }
    }

    /// <summary>
    /// Returns the canvas group of the selectable component set on this UI,
    /// if any. This will be stored the first time it is retrieved.
    /// </summary>
    /// <value>The selectable canvas group.</value>
    public CanvasGroup selectableCanvasGroup
    {
        get
        {
            // Returns null while no selectable is set. Otherwise a CanvasGroup is added to the
            // selectable's object if it has none.
            if (_selectableCanvasGroup == null && selectable != null)
            {
                _selectableCanvasGroup = selectable.gameObject.GetComponent<CanvasGroup>();
                if (_selectableCanvasGroup == null)
                {
                    _selectableCanvasGroup = selectable.gameObject.AddComponent<CanvasGroup>();
                }
            }
            return _selectableCanvasGroup;
        }
        private set
        {
            _selectableCanvasGroup = value;
        }
    }

    // -------------------------------------------------- //
    // Applying and revoking hooks
    // -------------------------------------------------- //

    /// <summary>
    /// Apply the given hook to this tutorial object.
    /// </summary>
    /// <param name="hook">Hook.</param>
    public void ApplyHook(TutorialHook hook)
    {
        // HashSet.Add returns false for a duplicate, so applying the same hook twice does not
        // re-run the update.
        if (appliedHooks.Add(hook))
        {
            OnAppliedHooksUpdate();
        }
    }

    /// <summary>
    /// Revoke the given hook from this tutorial object.
    /// </summary>
    /// <param name="hook">Hook.</param>
    public void RevokeHook(TutorialHook hook)
    {
        if (appliedHooks.Remove(hook))
        {
            OnAppliedHooksUpdate();
        }
    }

    /// <summary>
    /// Applies hooks given to the rectTransform of this object
    /// </summary>
    public void OnAppliedHooksUpdate()
    {
        TutorialHook highestPriorityHook = null;
        // Keeps the hook the comparer ranks highest; ties keep the one met first. Only that hook
        // decides the state.
        foreach (var hook in appliedHooks)
        {
            if (highestPriorityHook == null)
            {
                highestPriorityHook = hook;

            }
            else if (hookComparer.Compare(hook, highestPriorityHook) > 0)
            {
                highestPriorityHook = hook;
            }
        }

        // Default settings set to 'unflagged'
        if (highestPriorityHook == null)
        {
            this.interactable = true;
            this.ignoreParent = false;
            this.shouldBeForcedActive = null;
        }
        else
        {
            // Each type sets all four values so nothing carries over from the previous winner. The
            // default branch leaves forcedAlpha as it was.
            switch (highestPriorityHook.hookType)
            {
                case TutorialHook.HookType.DISABLE_INTERACTIVITY:

                    this.interactable = false;
                    this.ignoreParent = false;
                    this.shouldBeForcedActive = null;
                    this.forcedAlpha = 1;
                    break;
                case TutorialHook.HookType.FORCE_INTERACTIVITY:

                    this.interactable = true;
                    // ignoreParentGroups lets this item stay usable while an ancestor group is
                    // locked, for example by TutorialUIRoot.
                    this.ignoreParent = true;
                    this.shouldBeForcedActive = null;
                    this.forcedAlpha = 1;
                    break;
                case TutorialHook.HookType.DISABLE_GAMEOBJECT:

                    this.interactable = true;
                    this.ignoreParent = false;
                    this.shouldBeForcedActive = false;
                    this.forcedAlpha = 1;
                    break;
                case TutorialHook.HookType.HIGHLIGHT_GAMEOBJECT:

                    this.interactable = true;
                    this.ignoreParent = true;
                    this.shouldBeForcedActive = true;
                    this.forcedAlpha = 1;
                    break;
                default:
                    this.interactable = true;
                    this.ignoreParent = false;
                    this.shouldBeForcedActive = null;
                    break;
            }
        }

        // Apply the highest priority settings to our canvas groups
        canvasGroup.interactable = this.interactable;
        canvasGroup.ignoreParentGroups = this.ignoreParent;
        canvasGroup.alpha = this.forcedAlpha;

        // Apply the highest priority settigns to the selectable canvas group
        if (selectableCanvasGroup != null)
        {
            selectableCanvasGroup.interactable = this.interactable;
            selectableCanvasGroup.ignoreParentGroups = this.ignoreParent;
            selectableCanvasGroup.alpha = this.forcedAlpha;
        }

        // see if we need to force the game object to be active
        if (shouldBeForcedActive != null)
        {
            // Only DISABLE_GAMEOBJECT and HIGHLIGHT_GAMEOBJECT change the active state. With no
            // such hook, the active state from before the forcing is restored.
            if (activeBeforeForced == null)
            {
                activeBeforeForced = gameObject.activeSelf;
                selectableActiveBeforeForced = selectable != null ? selectable.gameObject.activeSelf : (bool?)null;
            }
            gameObject.SetActive((bool)shouldBeForcedActive);
            if (selectable != null)
            {
                selectable.gameObject.SetActive((bool)shouldBeForcedActive);
            }
        }
        else if (activeBeforeForced != null)
        {
            gameObject.SetActive((bool)activeBeforeForced);
            if (selectable != null && selectableActiveBeforeForced != null)
            {
                selectable.gameObject.SetActive((bool)selectableActiveBeforeForced);
            }
            activeBeforeForced = null;
            selectableActiveBeforeForced = null;
        }
    }

    /// <summary>
    /// Ranks hooks by their position in hookPriority, with later entries winning;
    /// HIGHLIGHT_GAMEOBJECT beats DISABLE_INTERACTIVITY. A type not in the list gets index -1 and
    /// loses to every listed type.
    /// </summary>
    protected class UIHookPriorityComparer : IComparer
    {
        private List<TutorialHook.HookType> hookPriority = new List<TutorialHook.HookType>()
        {
            TutorialHook.HookType.DISABLE_INTERACTIVITY,
            TutorialHook.HookType.FORCE_INTERACTIVITY,
            TutorialHook.HookType.DISABLE_GAMEOBJECT,
            TutorialHook.HookType.HIGHLIGHT_GAMEOBJECT,
        };

        public int Compare(object x, object y)
        {
            TutorialHook hookX = x as TutorialHook;
            TutorialHook hookY = y as TutorialHook;

            // Both arguments must be TutorialHook instances, because the casts are not
            // null-checked.
            if (hookX.hookType == hookY.hookType)
            {
                return 0;
            }
            else
            {
                return hookPriority.IndexOf(hookX.hookType) - hookPriority.IndexOf(hookY.hookType);
            }
        }
    }
}
