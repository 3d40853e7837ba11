using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queue of toasts shown one group at a time: every queued toast of the first toast's category is
/// shown together, for displayDuration seconds or until dismissed. Categories can be disabled
/// (counted, so nested disables need as many enables; toasts arriving meanwhile are dropped) or
/// dismissed (removed from the queue and from view). A paused overlay keeps its queue.
/// </summary>
public abstract class ToastOverlayController<T> : MonoBehaviour
{
    public class ToastNotification
    {
        public T type;
        public object[] arguments = new object[0];
        public Sprite iconOverride;
        /// <summary>
        /// What the toast is about, for its click callback.
        /// </summary>
        public object data;
        public Action<ToastNotification> callback;

        /// <summary>
        /// The overlay the toast was queued on; null until queued.
        /// </summary>
        public ToastOverlayController<T> overlay { get; internal set; }

        public ToastNotification(T type, Action<ToastNotification> callback = null)
        {
            this.type = type;
            this.callback = callback;
        }

        /// <summary>
        /// Takes the toast off its overlay, queued or shown.
        /// </summary>
        public void Dismiss()
        {
            if (overlay != null)
            {
                overlay.Dismiss(this);
            }
        }
    }

    public float displayDuration = 3f;

    protected readonly List<ToastNotification> queue = new List<ToastNotification>();
    protected List<ToastNotification> shownToasts;

    private readonly Dictionary<T, int> disabledCategories = new Dictionary<T, int>();
    private bool paused;
    private float shownTime;

    #region Lifecycle

    protected virtual void Awake()
    {
        SetToastShown(false);
    }

    protected virtual void OnDisable()
    {
        // A toast on screen when the overlay goes away is finished rather than left half shown.
        if (shownToasts != null)
        {
            HideShown();
        }
    }

    protected virtual void Update()
    {
        if (shownToasts != null)
        {
            shownTime += Time.unscaledDeltaTime;
            if (shownTime >= displayDuration)
            {
                HideShown();
            }
        }
        if (shownToasts == null && !paused)
        {
            ShowNext();
        }
    }

    #endregion

    #region Public

    public virtual void EnqueueToast(ToastNotification toast)
    {
        if (toast == null || !IsCategoryEnabled(toast.type))
        {
            return;
        }
        toast.overlay = this;
        queue.Add(toast);
    }

    /// <summary>
    /// Removes one toast; a shown group left empty is hidden.
    /// </summary>
    public void Dismiss(ToastNotification toast)
    {
        if (queue.Remove(toast))
        {
            OnDismiss(toast);
            return;
        }
        if (shownToasts != null && shownToasts.Contains(toast))
        {
            if (shownToasts.Count == 1)
            {
                HideShown();
            }
            else
            {
                shownToasts.Remove(toast);
                OnDismiss(toast);
            }
        }
    }

    public void SetPaused(bool paused)
    {
        this.paused = paused;
    }

    public void DisableCategory(T category)
    {
        int count;
        disabledCategories.TryGetValue(category, out count);
        disabledCategories[category] = count + 1;
    }

    public void EnableCategory(T category)
    {
        int count;
        if (disabledCategories.TryGetValue(category, out count))
        {
            if (count <= 1)
            {
                disabledCategories.Remove(category);
            }
            else
            {
                disabledCategories[category] = count - 1;
            }
        }
    }

    public bool IsCategoryEnabled(T category)
    {
        return !disabledCategories.ContainsKey(category);
    }

    /// <summary>
    /// Drops the queued toasts of a category and hides the shown group if it is of that category.
    /// </summary>
    public void DismissCategory(T category)
    {
        EqualityComparer<T> comparer = EqualityComparer<T>.Default;
        for (int i = queue.Count - 1; i >= 0; i--)
        {
            if (comparer.Equals(queue[i].type, category))
            {
                ToastNotification toast = queue[i];
                queue.RemoveAt(i);
                OnDismiss(toast);
            }
        }
        if (shownToasts != null && comparer.Equals(shownToasts[0].type, category))
        {
            HideShown();
        }
    }

    /// <summary>
    /// Pressing the toast runs the first shown toast's callback and hides the group.
    /// </summary>
    public void OnToastClicked()
    {
        if (shownToasts == null)
        {
            return;
        }
        ToastNotification first = shownToasts[0];
        HideShown();
        if (first.callback != null)
        {
            first.callback(first);
        }
    }

    /// <summary>
    /// Hides the shown group at once.
    /// </summary>
    public void DismissShown()
    {
        if (shownToasts != null)
        {
            HideShown();
        }
    }

    public virtual void OnDismiss(ToastNotification toast)
    {
    }

    #endregion

    #region Showing

    protected abstract void UpdateUI(T type, List<ToastNotification> toasts);

    protected virtual void OnReveal()
    {
    }

    protected virtual void OnHidden()
    {
    }

    private void ShowNext()
    {
        if (queue.Count == 0)
        {
            return;
        }
        T type = queue[0].type;
        EqualityComparer<T> comparer = EqualityComparer<T>.Default;
        List<ToastNotification> group = queue.FindAll(toast => comparer.Equals(toast.type, type));
        queue.RemoveAll(toast => comparer.Equals(toast.type, type));

        shownToasts = group;
        shownTime = 0f;
        UpdateUI(type, group);
        SetToastShown(true);
        OnReveal();
    }

    private void HideShown()
    {
        List<ToastNotification> hidden = shownToasts;
        shownToasts = null;
        SetToastShown(false);
        OnHidden();
        foreach (ToastNotification toast in hidden)
        {
            OnDismiss(toast);
        }
    }

    /// <summary>
    /// The overlay's children make up the toast's view; they are shown only while a group is.
    /// </summary>
    private void SetToastShown(bool shown)
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(shown);
        }
    }

    #endregion
}
