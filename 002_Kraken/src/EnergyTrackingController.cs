/*
 * Shows one energy type's amount, cap and time until full in a title, a progress bar and a
 * countdown label, and keeps them current by observing the user's energy store. StartObservation
 * registers a key observer and renders once without animation. Each store change cancels any
 * pending timed refresh and refreshes again with a one-second tween. Every refresh also schedules
 * itself after the energy's TimeToRefresh, so the countdown keeps moving without store events. The
 * animated setter writes currentEnergyAmount on each step, so a new tween always starts from the
 * value on screen.
 */
using UnityEngine;
using TMPro;
using System;
using DG.Tweening;
using JALMELIO.Observation;
using JALMELIO.Utility;
using JALMELIO.Extension;

public class EnergyTrackingController : MonoBehaviour
{
    #region exposed to inspector

    public TextMeshProUGUI titleText;
    public ProgressBarStyleController progressBar;
    public TextMeshProUGUI timeUntilFullText;

    #endregion

    #region properties

    /// <summary>
    /// Both start at float.MinValue so the first refresh always sees a change and sets up the bar
    /// and text.
    /// </summary>
    private float currentEnergyCap = float.MinValue, currentEnergyAmount = float.MinValue;
    private string displayFormat;
    private EnergyType energyType;
    private Energy actualEnergy;
    private Tweener tweener = null;

    #endregion

    #region private methods

    /* edge cases to handle:
     * 1. gaining/losing energy while the screen is running
     * 2. avoid double refresh (when we have client time between calls to refresh).
     * 3. should show time till next full
     * 4. gain/leave screen
     * 5. cap resets at different times
     */
    public void SetRequiredAmount(float requiredAmount)
    {
    }

    public void StartObservation(EnergyType energyType)
    {
        // The default format rounds both values to whole numbers, so 37.6 of a 100 cap shows as
        // "38/100".
        StartObservation(energyType, "{0:F0}/{1:F0}");
    }

    public void StartObservation(EnergyType energyType, string displayFormat)
    {
        this.energyType = energyType;
        this.displayFormat = displayFormat;
        // The observer is keyed by the enum's int value, so StopObservation must run with the same
        // energyType to remove it.
        ResourceStore.Instance.userEnergy.ObserveKey((int)energyType, OnUserEnergyUpdated);

        RefreshEnergy(true); // render once at beginning
    }

    public void StopObservation()
    {
        ResourceStore.Instance.userEnergy.RemoveObservationOnKey((int)energyType, OnUserEnergyUpdated);
    }

    private void OnUserEnergyUpdated(Energy oldValue, Energy newValue)
    {
        // Drops the timed refresh scheduled by the previous pass so a store update does not leave
        // two refresh chains running.
        CancelInvoke("RefreshEnergy"); // cancel last one, refresh
        RefreshEnergy();
    }

    private void RefreshEnergy()
    {
        RefreshEnergy(false);
    }

    private void RefreshEnergy(bool immediate)
    {
        actualEnergy = ResourceStore.Instance.userEnergy[(int)energyType];

        float energyCap = actualEnergy.cap;
        // The bar is set up again only when the cap changes, so regular timed refreshes do not
        // reset its range.
        if (energyCap != currentEnergyCap)
        {
            if (progressBar != null)
            {
                progressBar.Setup(energyCap);
            }

            currentEnergyCap = energyCap;
        }

        float displayedAmount = actualEnergy.DisplayedAmount;
        if (displayedAmount != currentEnergyAmount)
        {
            if (immediate)
            {
                SetDisplayedEnergyAmount(displayedAmount);
            }
            else
            {
                // no matter what kill it, we use lastest one.
                if (tweener != null)
                {
                    // Killing mid-flight leaves currentEnergyAmount at the last tweened value,
                    // which becomes the start of the new tween.
                    tweener.Kill();
                    tweener = null;
                }

                // show animation
                tweener = DOTween.To(() => currentEnergyAmount, SetDisplayedEnergyAmount, displayedAmount, 1.0f);
                tweener.SetEase(Ease.OutQuad);
                // Clears the field once the tween finishes or is killed, so the next refresh sees
                // no running tween.
                tweener.OnKill(() => { tweener = null; });
                tweener.Play();
            }
        }

        // update time regularly
        float timeToNextRefresh = actualEnergy.TimeToRefresh;
        // A negative time means no further timed refresh is scheduled.
        if (timeToNextRefresh >= 0)
        {
            Invoke("RefreshEnergy", timeToNextRefresh);
        }
    }

    private void SetDisplayedEnergyAmount(float amount)
    {
        if (titleText != null)
        {
            titleText.text = string.Format(displayFormat, amount, actualEnergy.cap);
        }

        if (progressBar != null)
        {
            progressBar.SetProgress(amount);
        }

        if (timeUntilFullText != null)
        {
            // The countdown uses the animated amount rather than the stored one, so it moves with
            // the tween; a result of zero or less shows FULL.
            float timeToFull = actualEnergy.TimeToFullFromAmount(amount);
            if(timeToFull > 0)
            {
                timeUntilFullText.text = KrakenUtility.FormatAbbreviatedTimeSpan(TimeSpan.FromSeconds(timeToFull), true);
            }
            else
            {
                timeUntilFullText.text = "FULL";
            }
        }

        // save the number as true number setter above sets the number with int
        currentEnergyAmount = amount;
    }

    #endregion
}
