/*
 * Row showing where a march is heading or returning from, with a progress timer, for any march
 * when no site is selected. Tapping the coordinate navigates to the realm; once there, the menu
 * closes and the camera centers on that coordinate.
 */
using System.Linq;
using JALMELIO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RealmContextControlMarchDetailItemController : RealmContextControlItemController
{
    public TMP_Text action;
    public TMP_Text coordinate;
    public ProgressBarTimerDriver timer;

    public override void Setup(RealmContextControlController parent)
    {
        InternalSetup(parent);

        if (parent.site == null && parent.march != null)
        {
            this.gameObject.SetActive(true);

            // A returning march shows its source; an outbound march shows its destination.
            if (parent.march.returning)
            {
                this.action.text = "Returning from";
                this.coordinate.text = RealmCoordinate.ToString(parent.march.sourceX, parent.march.sourceY);
            }
            else
            {
                this.action.text = "Marching to";
                this.coordinate.text = RealmCoordinate.ToString(parent.march.destinationX, parent.march.destinationY);
            }

            // Maps the march type to a timer type, then gets the tracker for this march's object
            // id.
            var timerType = TimerTrackingController.marchToTimer[parent.march.marchType];
            var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(timerType, parent.march.objectId);
            this.timer.Setup(tracker);
            // Shows "0s" once the timer has finished.
            this.timer.finishedOverride = "0s";
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    public void OnCoordinateClicked()
    {
        if (parent.march == null) { return; }

        var x = 0;
        var y = 0;

        if (parent.march.returning)
        {
            x = parent.march.sourceX;
            y = parent.march.sourceY;
        }
        else
        {
            x = parent.march.destinationX;
            y = parent.march.destinationY;
        }

        // The camera move runs in the navigation callback, after the realm view is reached.
        SingletonBehaviour<NavigationController>.Instance.NavigateToRealm(null, ()=> {
            KrakenScreenController.Instance.HideRealmMenu();
            SingletonBehaviour<NavigationController>.Instance.realmCameraController.CenterAt(x, y, true);
        });
    }
}
