using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Badge state of a button: enabled, locked and a count (null when the badge shows no number).
/// Observers hear every change.
/// </summary>
public class BasicBadgeController : MonoBehaviour
{
    public delegate void BadgeStateObserver(bool enabled, bool locked, int badgeCount);

    private readonly List<BadgeStateObserver> observers = new List<BadgeStateObserver>();

    private bool enabledState = true;
    private bool lockedState;
    private int? badgeCount;

    public bool Enabled
    {
        get { return enabledState; }
        set
        {
            if (enabledState != value)
            {
                enabledState = value;
                OnStateChanged();
            }
        }
    }

    public bool Locked
    {
        get { return lockedState; }
        set
        {
            if (lockedState != value)
            {
                lockedState = value;
                OnStateChanged();
            }
        }
    }

    public int? BadgeCount
    {
        get { return badgeCount; }
        set
        {
            if (badgeCount != value)
            {
                badgeCount = value;
                OnStateChanged();
            }
        }
    }

    /// <summary>
    /// Whether the badge is to be seen: enabled, not locked, with a count above zero.
    /// </summary>
    public bool Shown
    {
        get { return enabledState && !lockedState && badgeCount.HasValue && badgeCount.Value > 0; }
    }

    public void ObserveState(BadgeStateObserver callback)
    {
        if (callback != null && !observers.Contains(callback))
        {
            observers.Add(callback);
        }
    }

    public void RemoveStateObservation(BadgeStateObserver callback)
    {
        observers.Remove(callback);
    }

    protected virtual void OnStateChanged()
    {
        int count = badgeCount.HasValue ? badgeCount.Value : 0;
        foreach (BadgeStateObserver observer in new List<BadgeStateObserver>(observers))
        {
            observer(enabledState, lockedState, count);
        }
    }
}
