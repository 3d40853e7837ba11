/*
 * Keeps a notification button highlighted while the resource store holds recovery resources. On
 * click it shows a modal that lists them, with a collect action. The observer is added in Awake,
 * Start applies the current state once, and OnDestroy removes the observer. Each update re-lays
 * out the notification menu.
 */
using System;
using UnityEngine;

public class SlidingNotificationRecoveryResourcesButtonController : SlidingNotificationButtonController
{
    protected override void Awake()
    {
        base.Awake();
        Singleton<ResourceStore>.Instance.recoveryResources.Observe(OnRecoveryResourcesUpdate);
    }

    private void Start()
    {
        OnRecoveryResourcesUpdate();
    }

    private void OnRecoveryResourcesUpdate()
    {
        RecoveryResources val = Singleton<ResourceStore>.Instance.recoveryResources.val;
        // A null value or all four counts at zero leaves the button NORMAL.
        if (val != null && (val.res1 > 0 || val.res2 > 0 || val.res3 > 0 || val.res4 > 0))
        {
            State = VisibilityState.HIGHLIGHT;
        }
        else
        {
            State = VisibilityState.NORMAL;
        }
        notificationMenuController.RecalculateButtonPositions();
    }

    public void OnClick()
    {
        RecoveryResources val = Singleton<ResourceStore>.Instance.recoveryResources.val;
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(32);
        // Slot i maps to ResourceType i+1. With counts only in slots 1 and 3, the text lists types
        // 2 and 4 joined by ", ".
        for (int i = 0; i < 4; i++)
        {
            if (val.resources[i] > 0)
            {
                if (stringBuilder.Length != 0)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(string.Format("{0} {1}", (object)KrakenUtility.FormatTruncatedDecimal((long)val.resources[i], abbreviate: true, addCommaDivider: true), (object)SingletonBehaviour<StringContainerController>.Instance.resourceStringContainer.AssetByType((ResourceType)(i + 1)).title));
            }
        }
        // The claim runs only when the modal's Collect button is pressed. Only a failure callback
        // is given.
        Action onCollect = () =>
        {
            ResourceManager.ClaimRecoveryResources(null, KrakenUtility.GetDefaultFailureCallback());
        };
        KrakenScreenController.Instance.ShowAlertModalAsync("Resource Chest", $"You've been attacked!\n\nHere's {stringBuilder.ToString()}\nto get back on your feet.", ((object caller, Action<Sprite> OnIconUpdate) => AssetStore.Instance.GetChestSpriteAsync(caller, "Gold_Chest", OnIconUpdate, "Icon")), onCollect, "Collect");
    }

    private void OnDestroy()
    {
        Singleton<ResourceStore>.Instance.recoveryResources.RemoveObservation(OnRecoveryResourcesUpdate);
    }
}
