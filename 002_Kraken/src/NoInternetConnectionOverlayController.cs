using JALMELIO.Observation;
using JALMELIO.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller for the no internet connection overlay widget.
/// </summary>
public class NoInternetConnectionOverlayController : AbstractViewController {
    /// <summary>
    /// Configuration class for the no internet connection overlay display.
    /// </summary>
    [System.Serializable]
    public class DisplayConfig {
        /// <summary>
        /// Title of the overlay.
        /// </summary>
        public string title;
        /// <summary>
        /// Message detailing why the overlay has been displayed.
        /// </summary>
        public string message;
    }

    /// <summary>
    /// Configuration for the no connection overlay when there is no connection.
    /// </summary>
    public DisplayConfig internetConfig;
    /// <summary>
    /// Configuration for the no connection overlay when there is a subscription issue.
    /// </summary>
    public DisplayConfig subscriptionConfig;

    /// <summary>
    /// Title text field.
    /// </summary>
    public Text title;
    /// <summary>
    /// Message text field.
    /// </summary>
    public Text message;

    /// <summary>
    /// Whether to display the overlay message or to allow the player to continue in a read only mode.
    /// </summary>
    public readonly ObservableObject<bool> showOverlayMessage = new ObservableObject<bool>(){val = true};

    /// <summary>
    /// Setup observers for internet and subscription status.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        ConnectivityStore store = Singleton<ConnectivityStore>.Instance;

        // Both stores call the same handler, so either change re-evaluates visibility and text
        // together.
        store.Internet.Observe(OnConnectivityUpdate);
        store.Subscription.Observe(OnConnectivityUpdate);

        // Runs once right away so the overlay matches the current state before any change
        // notification arrives.
        OnConnectivityUpdate();
    }

    /// <summary>
    /// Sets whether to display the overlay message or allow the player to continue in read only mode.
    /// Invoked by purchase verification observer.
    /// </summary>
    /// <param name="showMessage">True to show the overlay message, false to hide the overlay and allow the player to continue in read only mode.</param>
    public void setShowOverlayMessage(bool showMessage) {
        showOverlayMessage.val = showMessage;
        OnConnectivityUpdate();
    }

    /// <summary>
    /// Dismisses the no internet connection overlay.
    /// </summary>
    public void onClickDismiss() {
        // Clearing the flag keeps later connectivity updates from reactivating the overlay until
        // setShowOverlayMessage(true) is called.
        showOverlayMessage.val = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Updates the no internet connection overlay based on internet and subscription connectivity.
    /// </summary>
    private void OnConnectivityUpdate() {
        // The stores outlive this overlay; ignore updates once it has been destroyed.
        if (this == null) {
            return;
        }
        bool hasInternet = Singleton<ConnectivityStore>.Instance.InternetConnected;
        bool hasSubscription = Singleton<ConnectivityStore>.Instance.SubscriptionConnected;
        // Shown only while a connection is missing and the message is not suppressed. Internet
        // loss takes priority over subscription loss when choosing the text.
        gameObject.SetActive((!hasInternet || !hasSubscription) && showOverlayMessage.val);

        if (!hasInternet) {
            SetupDisplay(internetConfig);
        }
        else if (!hasSubscription) {
            SetupDisplay(subscriptionConfig);
        }
    }

    /// <summary>
    /// Setups title and message text using given config.
    /// </summary>
    /// <param name="config">Configuration data to derive title and message text.</param>
    private void SetupDisplay(DisplayConfig config) {
        title.text = config.title;
        message.text = config.message;
    }
}
