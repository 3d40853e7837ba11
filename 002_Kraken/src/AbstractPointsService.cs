using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Shared steps of the game's services (land, research, troops, dragons...): ask the player to
/// confirm a jewel price, make sure the resources are there (offering the store for what is
/// missing), hold back completion toasts while a request runs, and the request callbacks that end
/// an operation (activity indicator off, toasts back on, the sound of a finished speedup, the
/// next step).
/// </summary>
public class AbstractPointsService
{
	/// <summary>
	/// The next step of an operation, run once the player agreed or the request succeeded.
	/// </summary>
	public delegate void OperationContinueCallback();

	protected static AssetStore assetStore
	{
		get { return AssetStore.Instance; }
	}

	/// <summary>
	/// A price of 0 or less continues at once. Otherwise the player confirms the price; with too few
	/// jewels the jewel store opens instead of the operation.
	/// </summary>
	public static void ConfirmPoints(GameObject requestingController, int cost, string action, string task, OperationContinueCallback continueCallback, OperationContinueCallback cancelCallback = null)
	{
		if (cost <= 0)
		{
			Continue(continueCallback);
			return;
		}

		JewelConfirmationModalController.JewelActionCallback onAction = () =>
		{
			int jewels;
			if (Singleton<BankStore>.Instance.bankAccountAmounts.TryGetValue(BanksType.CURRENT_JEWELS, out jewels) && jewels < cost)
			{
				StoreService.JewelStoreLink(cost - jewels);
				return;
			}
			Continue(continueCallback);
		};
		JewelConfirmationModalController.JewelActionCallback onCancel = () => Continue(cancelCallback);

		KrakenScreenController.Instance.ShowModal<JewelConfirmationModalController>(action, task, cost, onAction, onCancel);
	}

	/// <summary>
	/// Continues at once when the displayed resources cover the costs (res1..res4 as
	/// ResourceType 1..4). Otherwise the resource store is given the amounts needed and offers what
	/// is missing of them: buying them continues, giving up runs cancelCallback.
	/// </summary>
	public static void ConfirmResources(GameObject requestingController, float cost1, float cost2, float cost3, float cost4, OperationContinueCallback continueCallback, OperationContinueCallback cancelCallback = null)
	{
		int missing1 = Missing(ResourceType.GOLD, cost1);
		int missing2 = Missing(ResourceType.FOOD, cost2);
		int missing3 = Missing(ResourceType.STONE, cost3);
		int missing4 = Missing(ResourceType.VILLAGER, cost4);

		if (missing1 <= 0 && missing2 <= 0 && missing3 <= 0 && missing4 <= 0)
		{
			Continue(continueCallback);
			return;
		}

		StoreService.ResourceStoreLink(Mathf.CeilToInt(cost1), Mathf.CeilToInt(cost2), Mathf.CeilToInt(cost3), Mathf.CeilToInt(cost4), false,
			() => Continue(continueCallback),
			() => Continue(cancelCallback));
	}

	private static int Missing(ResourceType type, float cost)
	{
		if (cost <= 0)
		{
			return 0;
		}
		Resource owned;
		float amount = Singleton<ResourceStore>.Instance.displayedResources.TryGetValue((int)type, out owned) && owned != null ? owned.amount : 0f;
		return Mathf.CeilToInt(cost - amount);
	}

	private static void Continue(OperationContinueCallback callback)
	{
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Holds back toasts of these kinds (e.g. "construction complete" while it is being sped up)
	/// until the callbacks below release them.
	/// </summary>
	public static void BeginToastBlocks(ToastType[] toastTypes)
	{
		KrakenToastOverlayController overlay = ToastOverlay();
		if (overlay == null || toastTypes == null)
		{
			return;
		}
		foreach (ToastType toastType in toastTypes)
		{
			overlay.DisableCategory(toastType);
		}
	}

	private static void EndToastBlocks(ToastType[] toastTypes)
	{
		KrakenToastOverlayController overlay = ToastOverlay();
		if (overlay == null || toastTypes == null)
		{
			return;
		}
		foreach (ToastType toastType in toastTypes)
		{
			overlay.EnableCategory(toastType);
		}
	}

	private static KrakenToastOverlayController ToastOverlay()
	{
		KrakenScreenController screen = KrakenScreenController.Instance;
		return screen != null ? screen.toastOverlay : null;
	}

	/// <summary>
	/// Success of a request: activity indicator off, blocked toasts released, then the next step.
	/// </summary>
	public static RemoteSuccessCallback<JObject> OperationSuccessRemoteCallback(GameObject requestingController, OperationContinueCallback continueCallback, ToastType[] toastTypes = null)
	{
		return (JObject data) =>
		{
			ActivityIndicatorController.StopActivityIndicator(requestingController);
			EndToastBlocks(toastTypes);
			Continue(continueCallback);
		};
	}

	/// <summary>
	/// Success of a speedup bought with jewels or tokens: as OperationSuccessRemoteCallback, with
	/// the finished-speedup sound of the timer kind (e.g. "construction").
	/// </summary>
	public static RemoteSuccessCallback<JObject> PointsOperationSuccessRemoteCallback(GameObject requestingController, OperationContinueCallback continueCallback, string timerKind, ToastType[] toastTypes = null)
	{
		return (JObject data) =>
		{
			ActivityIndicatorController.StopActivityIndicator(requestingController);
			EndToastBlocks(toastTypes);
			if (AudioController.Instance != null && !string.IsNullOrEmpty(timerKind))
			{
				AudioController.Instance.PlayInterfaceSpeedupCompleted(timerKind);
			}
			Continue(continueCallback);
		};
	}

	/// <summary>
	/// Failure of a request: blocked toasts released, the usual error shown (which also ends the
	/// activity indicator), then failureCallback.
	/// </summary>
	public static RemoteFailureCallback<JObject> OperationFailureRemoteCallback(GameObject requestingController, OperationContinueCallback failureCallback, ToastType[] toastTypes = null)
	{
		RemoteFailureCallback<JObject> defaultFailure = KrakenUtility.GetDefaultFailureCallback(requestingController);
		return (JObject data, string message) =>
		{
			EndToastBlocks(toastTypes);
			ActivityIndicatorController.StopActivityIndicator(requestingController);
			if (defaultFailure != null)
			{
				defaultFailure(data, message);
			}
			Continue(failureCallback);
		};
	}
}
