/*
 * Shows an add-pin or remove-pin button for one realm location and keeps the choice current by
 * observing the realm store's bookmarks. Setup stores the coordinate, plus the site when one is
 * given, refreshes the buttons, then subscribes; OnDestroy unsubscribes. Clicking add opens the
 * pin creation dialog. Clicking remove deletes the bookmark at that coordinate and refreshes the
 * buttons once the request succeeds.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using JALMELIO;
using TMPro;

public class RealmPinSiteButtonController : MonoBehaviour
{
	public Button addPinButton;
	public Button removePinButton;

	/// <summary>
	/// Null until Setup runs; the refresh and click handlers return early while it is null.
	/// </summary>
	RealmCoordinate? coordinates;
	string coordinatesName;

	Site site;

	private void Awake()
	{
		Clean();
	}

	private void OnDestroy()
	{
		if (Singleton<RealmStore>.Instance != null)
		{
			Singleton<RealmStore>.Instance.bookmarks.RemoveObservation(OnBookmarkUpdate);
		}
	}

	/// <summary>
	/// Setup for a particular site. This assumes the site has a location.
	/// </summary>
	public void Setup(Site site)
	{
		this.site = site;
		InternalSetup(site.Coordinate, site.displayName);
	}

	/// <summary>
	/// Setup for just a coordinate.
	/// </summary>
	public void Setup(RealmCoordinate coordinates, string coordinatesName)
	{
		site = null;
		InternalSetup(coordinates, coordinatesName);
	}

	private void InternalSetup(RealmCoordinate coordinates, string coordinatesName)
	{
		this.coordinates = coordinates;
		this.coordinatesName = coordinatesName;
	
		SetupBookmarkButtons();

		Singleton<RealmStore>.Instance.bookmarks.Observe(OnBookmarkUpdate);
	}

	public void Clean()
	{
		addPinButton.gameObject.SetActive(false);
		removePinButton.gameObject.SetActive(false);
	}

	#region view logic

	/// <summary>
	/// Picks one of three states. A bookmark already at the coordinate shows only remove. Otherwise
	/// add appears only if the spot can be teleported to or the site is a wonder type, and the user
	/// has a city that is not at this coordinate. In every other case both buttons stay hidden.
	/// </summary>
	void SetupBookmarkButtons()
	{
		if (coordinates == null)
		{
			return;
		}

		Bookmark bookmark = Singleton<RealmStore>.Instance.GetBookmarkAt(coordinates.Value.x, coordinates.Value.y);
		if (bookmark != null)
		{
			addPinButton.gameObject.SetActive(false);
			removePinButton.gameObject.SetActive(true);
		}
		else if ((WorldService.CanTeleport(coordinates.Value) ||
				(site != null && KrakenUtility.wonderSiteTypes.Contains(site.siteType))) &&
					Singleton<RealmStore>.Instance.UserCitySite != null &&
					Singleton<RealmStore>.Instance.UserCitySite.Coordinate != coordinates.Value)
		{
			addPinButton.gameObject.SetActive(true);
			removePinButton.gameObject.SetActive(false);
		}
		else
		{
			addPinButton.gameObject.SetActive(false);
			removePinButton.gameObject.SetActive(false);
		}
	}

	private void OnBookmarkUpdate()
	{
		if (coordinates == null)
		{
			return;
		}

		SetupBookmarkButtons();
	}

	#endregion

	#region clientside business

	public void OnAddPinClicked()
	{
		if (coordinates == null)
		{
			return;
		}

		// Falls back to the name "Realm Location" when no name was given.
		KrakenScreenController.Instance.ShowDialog<CreatePinDialogController>(coordinates.Value.x, coordinates.Value.y, !string.IsNullOrEmpty(coordinatesName) ? coordinatesName : "Realm Location", site);
	}

	public void OnRemovePinClicked()
	{
		if (coordinates == null)
		{
			return;
		}

		Bookmark bookmark = Singleton<RealmStore>.Instance.GetBookmarkAt(coordinates.Value.x, coordinates.Value.y);
		if (bookmark != null)
		{
			// Disabled while the delete request is in flight so it cannot be sent twice; both
			// callbacks turn it back on.
			removePinButton.interactable = false;
			WorldManager.DeleteBookmark(bookmark.bookmarkId, delegate (JObject data)
			{
				removePinButton.interactable = true;
				// Re-reads the store, so if the bookmark is gone, remove hides and add may
				// reappear.
				SetupBookmarkButtons();
			}, KrakenUtility.GetDefaultFailureCallback(null, delegate (JObject data, string message)
			{
				removePinButton.interactable = true;
				KrakenScreenController.Instance.ShowAlertModal("Cannot Delete Pin", message);
			}, null, true), true);
		}
		else
		{
			KrakenScreenController.Instance.ShowAlertModal("Cannot Delete Pin", "Pin does not exist.");
		}
	}

	#endregion
}
