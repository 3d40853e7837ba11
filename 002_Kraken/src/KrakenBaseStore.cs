using JALMELIO.UI;

/// <summary>
/// Base of the game's stores: a BaseStore (one registered singleton per store type, joining the
/// response hook transactions) for the game's own store classes.
/// </summary>
public abstract class KrakenBaseStore<T> : BaseStore<T> where T : KrakenBaseStore<T>
{
	/// <summary>
	/// True once the game screen has started; before that, updates are the start-up state and
	/// announce nothing (no completion toasts).
	/// </summary>
	protected bool gameLoaded = false;

	public override void OnScreenStarted(BaseScreenController screen)
	{
		base.OnScreenStarted(screen);
		if (screen is KrakenScreenController)
		{
			gameLoaded = true;
		}
	}

	/// <summary>
	/// Shows a store's toast on the screen's toast overlay; nothing happens while no screen is up.
	/// </summary>
	protected void EnqueueToast(ToastOverlayController<ToastType>.ToastNotification toast)
	{
		var screen = KrakenScreenController.Instance;
		if (screen != null && screen.toastOverlay != null)
		{
			screen.toastOverlay.EnqueueToast(toast);
		}
	}
}
