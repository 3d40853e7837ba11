/*
 * Wraps a FollowingHUDController as a view. It passes follow calls through to that controller.
 * When enabled, it hands the controller the root canvas and keeps its camera matched to the
 * navigation controller's current view.
 */
using JALMELIO.UI;
using JALMELIO.Observation;

public class KrakenFollowingHUDController : AbstractViewController {

    public FollowingHUDController controller;

    public bool FollowTarget(IFollowingHUDClient client, UnityEngine.Transform target)
    {
        return this.controller.FollowTarget(client, target);
    }

    public bool StopFollowing(IFollowingHUDClient client)
    {
        return this.controller.StopFollowing(client);
    }

    public void UpdateFollowers()
    {
        this.controller.UpdateFollowers();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The canvas is set before the first camera callback, which runs straight away so
        // followers have a camera without waiting for a change.
        this.controller.canvas = KrakenScreenController.Instance.rootCanvas;

        // Observe the camera
        NavigationController.Instance.ObserveCamera(OnCameraChanged);
        // Run the Callback
        this.OnCameraChanged();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Skips removal when no navigation instance is left.
        if (SingletonBehaviour<NavigationController>.Instance != null)
        {
            SingletonBehaviour<NavigationController>.Instance.RemoveCameraObservation(OnCameraChanged);
        }
    }

    private void OnCameraChanged()
    {
        // City view takes precedence over realm view; with neither, the null camera makes
        // UpdateFollowers do nothing.
        NavigationController nc = NavigationController.Instance;
        // Want to perform some logic to decide which camera we should use
        if (nc.inCityView && nc.cityCameraController != null)
        {
            this.controller.camera = nc.cityCameraController.cityCamera;
        }
        else if (nc.inRealmView && nc.realmCameraController != null)
        {
            this.controller.camera = nc.realmCameraController.realmCamera;
        }
        else
        {
            this.controller.camera = null;
        }
    }
}
