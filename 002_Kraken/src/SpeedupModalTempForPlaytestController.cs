/*
 * A reduced speedup modal that offers only a purchase for a running timer. Showing it closes it at
 * once unless the tracker is set and in a state other than unused, finished or cleaned. The timer
 * button's first two actions purchase, the other two dismiss, and token speedup is off.
 */
using JALMELIO.Observation;
using JALMELIO.Utility;

public class SpeedupModalTempForPlaytestController : KrakenModalController
{
	public ButtonStyleTimerDriver timerButton; 

	private AbstractTimerTracker tracker;
	private PurchaseButtonCallback purchaseCallback;

	public override void Setup(params object[] args)
	{
		if (args.Length != 2)
		{
			// With the wrong argument count, the previous tracker and callback stay in place.
			Logging.LogError("{0}: 2 parameters expected [(AbstractTimerTracker)tracker, (PurchaseButtonCallback) purchaseCallback], got {1}", Logging.GetLogPrefix(this), args.Length);
		}
		else
		{
			tracker = (AbstractTimerTracker) args[0];
			purchaseCallback = (PurchaseButtonCallback) args[1];
		}
	}

	public override void OnShow()
	{
		base.OnShow();

		if (tracker == null)
		{
			Dismiss();
		}
		else if(tracker.State == TimerState.STATE_UNUSED)
		{
			Dismiss();
		}
		else if (tracker.State == TimerState.STATE_FINISHED ||
		         tracker.State == TimerState.STATE_CLEANED) 
		{
			Dismiss();
		}
		else
		{
			timerButton.Setup(tracker, null, null, Purchase, Purchase, Dismiss, Dismiss, false);
		}
	}

	public override void OnHide()
	{
		timerButton.Setup(null);

		if (tracker != null)
		{
			tracker.CancelIconLoading(this);
		}
		
		base.OnHide();
	}

	public void OnCloseButtonClicked()
	{
		Dismiss();
	}

	public void Dismiss()
	{
		KrakenScreenController.Instance.HideModal<SpeedupModalTempForPlaytestController>();
		tracker = null;
	}

	public void Purchase()
	{
		KrakenScreenController.Instance.HideModal<SpeedupModalTempForPlaytestController>();
		tracker = null;
		
		if (purchaseCallback != null)
		{
			// The purchase callback runs once and is then cleared; Dismiss runs no callback.
			purchaseCallback();
			purchaseCallback = null;
		}
	}
}
