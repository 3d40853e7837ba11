using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spinner shown over a view while a request made for it runs. Starts and stops are counted per
/// view, so nested requests keep the spinner until the last one ends. A blocking spinner also turns
/// on its blocker, which swallows touches on the view.
/// </summary>
public class ActivityIndicatorController : MonoBehaviour
{
    private const string PREFAB_PATH = "UI/ActivityIndicator";

    private class Entry
    {
        public ActivityIndicatorController indicator;
        public int count;
    }

    private static readonly Dictionary<GameObject, Entry> indicators = new Dictionary<GameObject, Entry>();

    /// <summary>
    /// Shown while the indicator runs.
    /// </summary>
    public GameObject spinner;
    /// <summary>
    /// Shown only for a blocking start; it takes touches meant for the view beneath.
    /// </summary>
    public GameObject blocker;

    public bool blocking { get; private set; }

    /// <summary>
    /// True while any indicator is shown.
    /// </summary>
    public static bool IsRunning
    {
        get
        {
            Prune();
            return indicators.Count > 0;
        }
    }

    /// <summary>
    /// Returns the indicator shown over the target (the running one when it already has one).
    /// </summary>
    public static ActivityIndicatorController StartActivityIndicator(GameObject target, bool allowBlocking = false)
    {
        Prune();
        Entry entry;
        if (target != null && indicators.TryGetValue(target, out entry))
        {
            entry.count++;
            if (allowBlocking)
            {
                entry.indicator.SetBlocking(true);
            }
            return entry.indicator;
        }

        ActivityIndicatorController indicator = CreateIndicator(target);
        indicator.SetBlocking(allowBlocking);
        indicators[target != null ? target : indicator.gameObject] = new Entry { indicator = indicator, count = 1 };
        return indicator;
    }

    public static void StopActivityIndicator(GameObject target)
    {
        Prune();
        Entry entry;
        if (target == null || !indicators.TryGetValue(target, out entry))
        {
            return;
        }
        entry.count--;
        if (entry.count <= 0)
        {
            indicators.Remove(target);
            if (entry.indicator != null)
            {
                entry.indicator.gameObject.SetActive(false);
                Destroy(entry.indicator.gameObject);
            }
        }
    }

    private static ActivityIndicatorController CreateIndicator(GameObject target)
    {
        ActivityIndicatorController prefab = Resources.Load<ActivityIndicatorController>(PREFAB_PATH);
        ActivityIndicatorController indicator;
        if (prefab != null)
        {
            indicator = Instantiate(prefab.gameObject).GetComponent<ActivityIndicatorController>();
        }
        else
        {
            indicator = new GameObject("ActivityIndicator").AddComponent<ActivityIndicatorController>();
        }
        indicator.name = "ActivityIndicator";
        if (target != null)
        {
            indicator.transform.SetParent(target.transform, false);
            indicator.transform.SetAsLastSibling();
        }
        indicator.gameObject.SetActive(true);
        if (indicator.spinner != null)
        {
            indicator.spinner.SetActive(true);
        }
        return indicator;
    }

    /// <summary>
    /// Drops the spinners whose view or indicator was destroyed meanwhile.
    /// </summary>
    private static void Prune()
    {
        List<GameObject> gone = null;
        foreach (KeyValuePair<GameObject, Entry> pair in indicators)
        {
            if (pair.Key == null || pair.Value.indicator == null)
            {
                if (gone == null)
                {
                    gone = new List<GameObject>();
                }
                gone.Add(pair.Key);
            }
        }
        if (gone != null)
        {
            foreach (GameObject key in gone)
            {
                Entry entry = indicators[key];
                indicators.Remove(key);
                if (entry.indicator != null)
                {
                    Destroy(entry.indicator.gameObject);
                }
            }
        }
    }

    private void SetBlocking(bool value)
    {
        blocking = value;
        if (blocker != null)
        {
            blocker.SetActive(value);
        }
    }
}
