/*
 * Recall and speed-up buttons for the player's own march, shown when no site is selected.
 * RefreshButtons sets the buttons from the march. While the arrival time is still ahead, it
 * schedules itself to run again at that time. Setup and OnDisable cancel any pending call, so a
 * new selection does not inherit an old timer.
 */
using JALMELIO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RealmContextControlMarchButtonItemController : RealmContextControlItemController
{

    public GradientButton recallButton;
    public GradientButton speedupButton;

    private void OnDisable()
    {
        CancelInvoke("RefreshButtons");
    }

    public override void Setup(RealmContextControlController parent)
    {
        InternalSetup(parent);

        CancelInvoke("RefreshButtons");
        if (parent.site == null && parent.march != null && parent.march.OwnedByMe)
        {
            this.gameObject.SetActive(true);

            RefreshButtons();
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    private void RefreshButtons()
    {

        if (parent.march == null)
        {
            return;
        }

        // Recall is hidden while the march is returning.
        recallButton.gameObject.SetActive(!parent.march.returning);

        recallButton.Actionable = parent.march.recallable;
        speedupButton.Actionable = parent.march.speedable;

        // Seconds until DestinationDateTime on the server clock. For example, 42.5 seconds left
        // reruns this method 42.5 seconds later; by then the value is no longer positive, so
        // nothing more is scheduled.
        var remainingSeconds = (float)((this.parent.march.DestinationDateTime - Singleton<TimeSyncStore>.Instance.CurrentServerTime).TotalSeconds);
        if (remainingSeconds > 0f)
        {
            Invoke("RefreshButtons", remainingSeconds);
        }
    }

    private void OnMarchArrival()
    {
        recallButton.Actionable = false;
        speedupButton.Actionable = false;
    }

    public void OnRecallButtonClicked()
    {
        // Passes the parent's game object to the recall call.
        WorldService.RecallUserMarchCall(parent.gameObject, parent.march);
    }

    public void OnSpeedupButtonClicked()
    {
        WorldService.SpeedupUserMarchCall(parent.gameObject, parent.march, (UserMarchPacket data) =>
        {
            // On success, stops the activity indicator on the parent's game object and plays the
            // speed-up sound.
            ActivityIndicatorController.StopActivityIndicator(this.parent.gameObject);
            AudioController.Instance.PlayInterfaceSpeedupCompleted("march");
        }, null);
    }
}
