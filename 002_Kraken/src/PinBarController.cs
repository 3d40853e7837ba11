/*
 * Shows the realm camera's current center coordinate in two text fields, and opens the pin list or
 * a coordinate dialog for that center. While enabled it observes the navigation controller's
 * camera changes. CameraUpdate attaches OnCameraCoordinateUpdate to the realm camera's coordinate
 * event while the realm view is active and detaches it on leaving. cameraSubscribed records
 * whether the handler is attached. OnDisable undoes both subscriptions, so each enable needs a
 * matching disable.
 */
using JALMELIO.Extension;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PinBarController : JALMELIO.UI.AbstractViewController {

    public Button pinsButton;
    public Button locateButton;
    public Text xText;
    public Text yText;

    /// <summary>
    /// Prevents attaching the coordinate handler twice; CameraUpdate sets it, and leaving realm
    /// view or disabling clears it.
    /// </summary>
    private bool cameraSubscribed;

    protected override void OnEnable()
    {
        base.OnEnable();
        SingletonBehaviour<NavigationController>.Instance.ObserveCamera(CameraUpdate);
        // Runs once straight away so the fields and the subscription match the current view
        // without waiting for the first camera change.
        CameraUpdate();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Detaches whenever the handler is still attached, if the camera controller is still live.
        if (cameraSubscribed)
        {
            var realmCamera = SingletonBehaviour<NavigationController>.Instance.realmCameraController;
            if (realmCamera != null)
            {
                SingletonBehaviour<NavigationController>.Instance.realmCameraController.OnCoordinateChanged -= OnCameraCoordinateUpdate;
            }
            cameraSubscribed = false;
        }
        SingletonBehaviour<NavigationController>.Instance.RemoveCameraObservation(CameraUpdate);
    }

    private void CameraUpdate()
    {
        if (SingletonBehaviour<NavigationController>.Instance.inRealmView)
        {
            if (!cameraSubscribed && (SingletonBehaviour<NavigationController>.Instance.realmCameraController != null))
            {
                SingletonBehaviour<NavigationController>.Instance.realmCameraController.OnCoordinateChanged += OnCameraCoordinateUpdate;
                // Fills the fields at once on attach, since the event only fires on later
                // coordinate changes.
                OnCameraCoordinateUpdate();
            }
            cameraSubscribed = true;
        }
        else
        {
            // Leaving realm view detaches the handler and clears the flag, so a later entry attaches
            // it once again.
            if (cameraSubscribed && (SingletonBehaviour<NavigationController>.Instance.realmCameraController != null))
            {
                SingletonBehaviour<NavigationController>.Instance.realmCameraController.OnCoordinateChanged -= OnCameraCoordinateUpdate;
            }
            cameraSubscribed = false;
        }
    }


    private void OnCameraCoordinateUpdate()
    {
        if (SingletonBehaviour<NavigationController>.Instance.inRealmView)
        {
            // Writes x and y with plain ToString, so a center of (12, 340) shows "12" and "340".
            var currentCoord = SingletonBehaviour<NavigationController>.Instance.realmCameraController.currentUiCenter;
            xText.text = currentCoord.x.ToString();
            yText.text = currentCoord.y.ToString();
        }
    }

    public void OnPinsButtonClicked()
    {
        KrakenScreenController.Instance.ShowDialog<PinDialogController>();
    }

    public void OnSearchButtonClicked()
    {
        if (SingletonBehaviour<NavigationController>.Instance.inRealmView && (SingletonBehaviour<NavigationController>.Instance.realmCameraController != null))
        {
            var currentCoord = SingletonBehaviour<NavigationController>.Instance.realmCameraController.currentUiCenter;
            // Opens the coordinate dialog seeded with the current center; outside realm view or
            // without a camera controller the click does nothing.
            KrakenScreenController.Instance.ShowDialog<CoordinateDialogController>(currentCoord.x, currentCoord.y);
        }
    }
}
