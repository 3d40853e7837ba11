/*
 * Lets the player pick one rally duration for a site and passes the chosen value to a continue
 * callback. Setup builds one pooled item per configured duration and preselects the first one. The
 * items report checks back so that only one stays chosen. Disabling the modal returns the items to
 * the pool.
 */
using System;
using System.Collections.Generic;
using JALMELIO.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RallyTimeModalController : KrakenModalController
{
    public TextMeshProUGUI coordinates;
    public GameObject rallyTimeList;
    public ObjectPool rallyTimeItemPool;

    private Action<int> continueCallback;

    private Site site;
    private RallyTimeItemController chosenRallyTimeItem;

    private List<RallyTimeItemController> rallyTimeItems = new List<RallyTimeItemController>();
    
    public override void Setup(params object[] args)
    {
        if (args.Length != 2)
        {
            Logging.LogError("{0}: 1 parameter expected [(Site site), (Action) continueCallback], got {1}", Logging.GetLogPrefix(this),
                args.Length);
            return;
        }

        // Both arguments are cast with as, so a wrongly typed one becomes null. The site must be a
        // Site because its coordinates are read below.
        site = args[0] as Site;
        continueCallback = args[1] as Action<int>;
        chosenRallyTimeItem = null;

        coordinates.text = KrakenUtility.FormatCoordinate(site.x, site.y);

        foreach (var rallyTime in ConfigStore.Instance.rallyDurations)
        {
            RallyTimeItemController rallyTimeItem = rallyTimeItemPool.GetObject<RallyTimeItemController>();

            rallyTimeItem.Setup(rallyTime, this);
            rallyTimeItem.transform.SetParent(rallyTimeList.transform, false);

            rallyTimeItems.Add(rallyTimeItem);
        }

        // With no configured durations nothing is chosen, and Continue only hides the modal.
        if (rallyTimeItems.Count > 0)
        {
            rallyTimeItems[0].Check();
            chosenRallyTimeItem = rallyTimeItems[0];
        }
    }

    protected override void OnDisable()
    {
        // Returning every item to the pool and emptying the list keeps the next Setup from adding
        // to the old items.
        rallyTimeItemPool.Reset();
        rallyTimeItems.Clear();
    }

    public void OnContinueButtonClicked()
    {
        KrakenScreenController.Instance.HideModal<RallyTimeModalController>();

        if (continueCallback != null && chosenRallyTimeItem != null)
        {
            continueCallback(chosenRallyTimeItem.RallyTime);
        }
    }

    public void OnRallyTimeItemChecked(RallyTimeItemController rallyTimeItem)
    {
        // Unchecks the previous pick so that a single item stays checked.
        if (chosenRallyTimeItem != null)
        {
            chosenRallyTimeItem.UnCheck();
        }

        chosenRallyTimeItem = rallyTimeItem;
    }

    public void OnCloseButtonClicked()
    {
        KrakenScreenController.Instance.HideModal<RallyTimeModalController>();
    }
}
