using System.Collections.Generic;

/// <summary>
/// Dialog listing marches in a table of TableViewMarchItemController rows: holds the listed
/// marches, the row controller shown for each march (by march id) and the speed-up of a march.
/// </summary>
public abstract class TableViewMarchItemControllerParentBaseController : KrakenDialogController
{
    protected readonly List<March> marches = new List<March>();
    protected readonly Dictionary<int, TableViewMarchItemController> marchItemControllers = new Dictionary<int, TableViewMarchItemController>();

    /// <summary>
    /// Drops the row controllers of marches no longer listed, or whose cell was reused for
    /// another march.
    /// </summary>
    protected void UpdateMarchItemControllerDict()
    {
        HashSet<int> listed = new HashSet<int>();
        foreach (March march in marches)
        {
            listed.Add(march.objectId);
        }

        List<int> stale = new List<int>();
        foreach (KeyValuePair<int, TableViewMarchItemController> pair in marchItemControllers)
        {
            if (!listed.Contains(pair.Key) || pair.Value == null || pair.Value.march == null || pair.Value.march.objectId != pair.Key)
            {
                stale.Add(pair.Key);
            }
        }
        foreach (int key in stale)
        {
            marchItemControllers.Remove(key);
        }
    }

    /// <summary>
    /// Speeds the march up, with the spinner on this dialog while the request runs.
    /// </summary>
    public virtual void SpeedupMarch(March march)
    {
        if (march == null)
        {
            return;
        }
        WorldService.SpeedupUserMarchCall(gameObject, march, (UserMarchPacket data) =>
        {
            ActivityIndicatorController.StopActivityIndicator(gameObject);
            AudioController.Instance.PlayInterfaceSpeedupCompleted("march");
        }, KrakenUtility.GetDefaultFailureCallback(gameObject));
    }
}
