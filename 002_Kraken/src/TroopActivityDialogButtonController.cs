/*
 * Keeps the badge equal to the count of RealmStore.userMarches by observing that collection from
 * Setup until the object is destroyed; the observing flag makes repeated Setup calls register once
 * and lets OnDestroy remove only a registration it made.
 */
using JALMELIO.Observation;
using UnityEngine;

/// <summary>
/// Bottom HUD button opening the troop activity dialog, with a badge counting the player's
/// marches under way.
/// </summary>
public class TroopActivityDialogButtonController : MonoBehaviour
{
    public BadgeController badge;

    private bool observing;

    public void Setup()
    {
        if (!observing && Singleton<RealmStore>.Instance != null)
        {
            Singleton<RealmStore>.Instance.userMarches.Observe(OnUserMarchesUpdate);
            observing = true;
        }
        // Run directly so the badge is right before the first change notice.
        OnUserMarchesUpdate();
    }

    private void OnDestroy()
    {
        if (observing && Singleton<RealmStore>.Instance != null)
        {
            Singleton<RealmStore>.Instance.userMarches.RemoveObservation(OnUserMarchesUpdate);
        }
        observing = false;
    }

    private void OnUserMarchesUpdate()
    {
        if (badge != null && Singleton<RealmStore>.Instance != null)
        {
            badge.BadgeCount = Singleton<RealmStore>.Instance.userMarches.Count;
        }
    }

    public void OnClick()
    {
        KrakenScreenController.Instance.ShowDialog<TroopActivityDialogController>();
    }
}
