/*
 * Shows one bank account's amount on a HUD meter. It observes that account's key in BankStore
 * while enabled and shows the value held at the moment it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HUD meter of a bank account (jewels by default): its icon and the amount held, kept current
/// from the bank store.
/// </summary>
public class BankMeterController : MonoBehaviour
{
    public Image icon;
    public TMPro.TMP_Text amountText;
    public BankStore.BankType bankType = BankStore.BankType.Points;

    private bool observing;

    private void OnEnable()
    {
        if (Singleton<BankStore>.Instance != null)
        {
            // Observes before reading so no update is missed between the two; TryGetValue leaves
            // amount at 0 for an account not yet received, so the meter shows zero until the first
            // update.
            Singleton<BankStore>.Instance.bankAccountAmounts.ObserveKey((int)bankType, OnAmountUpdate);
            observing = true;
            int amount;
            Singleton<BankStore>.Instance.bankAccountAmounts.TryGetValue((int)bankType, out amount);
            ShowAmount(amount);
        }
    }

    private void OnDisable()
    {
        if (observing && Singleton<BankStore>.Instance != null)
        {
            Singleton<BankStore>.Instance.bankAccountAmounts.RemoveObservationOnKey((int)bankType, OnAmountUpdate);
        }
        observing = false;
    }

    private void OnAmountUpdate(int oldAmount, int newAmount)
    {
        ShowAmount(newAmount);
    }

    private void ShowAmount(int amount)
    {
        if (amountText != null)
        {
            amountText.text = KrakenUtility.FormatDecimal(amount, true, true);
        }
    }
}
