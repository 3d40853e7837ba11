/*
 * Table header cell that describes the shield state. Setup stores the tracker and observes its
 * state. Clean removes that observation and detaches the timer driver, so a reused cell keeps no
 * old tracker. Each state change picks one of three displays: shielding not allowed, shield
 * running with its countdown, or city vulnerable.
 */
using Tacticsoft;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShieldInventoryHeaderController : TableViewCell
{
	public Color positiveColor;
	public Color negativeColor;
	public TMP_Text label;
	public Image icon;
  public TMPTimerDriver shieldTimerDriver;
  

  private AbstractTimerTracker tracker;
  private bool canShield;

  public void Setup(AbstractTimerTracker shieldTracker, bool canShield)
  {
      tracker = shieldTracker;
      // canShield is stored before observing, because the state callback reads it.
      this.canShield = canShield;

      tracker.ObserveState(OnShieldExpiryStateUpdate, true);

      shieldTimerDriver.Setup(tracker);
  }

    public override void Clean()
    {
        if (tracker != null)
        {
            tracker.RemoveStateObservation(OnShieldExpiryStateUpdate);
        }

        shieldTimerDriver.Setup(null);
        tracker = null;
        canShield = false;

        base.Clean();
    }

    private void OnShieldExpiryStateUpdate(TimerState state)
    {
        // The not-allowed message overrides any timer state.
        if (!canShield)
        {
            label.text = "You cannot shield here!";
            label.color = negativeColor;
            icon.gameObject.SetActive(false);
            shieldTimerDriver.gameObject.SetActive(false);
        }
        else if (state == TimerState.STATE_RUNNING)
    {
      label.text = "Expires in";
      label.color = positiveColor;
      icon.gameObject.SetActive(true);
	  shieldTimerDriver.gameObject.SetActive(true);
    }
    else
    {
      label.text = "Your city is vulnerable!";
      label.color = negativeColor;
      icon.gameObject.SetActive(false);
      shieldTimerDriver.gameObject.SetActive(false);
    }
  }
}
