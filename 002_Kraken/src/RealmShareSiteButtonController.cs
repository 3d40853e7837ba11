/*
 * Shows a realm location's coordinates and a share button that is visible only while the user is
 * in a group; pressing it sends the coordinate and its name to chat. Setup records the location,
 * subscribes to group info changes, then fills in the text and the button, and OnDestroy
 * unsubscribes. Both UI references are optional, and each step skips a null one.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using JALMELIO;
using TMPro;

public class RealmShareSiteButtonController : MonoBehaviour
{
	public TMP_Text coordinatesText;
	public Button shareButton;

	RealmCoordinate? coordinates;
	string coordinatesName;

	Site site;

	private void Awake()
	{
		Clean();
	}

	private void OnDestroy()
	{
		if (Singleton<GroupStore>.Instance != null)
		{
			Singleton<GroupStore>.Instance.groupInfo.RemoveObservation(OnGroupUpdate);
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

	public void InternalSetup(RealmCoordinate coordinates, string coordinatesName)
	{
		this.coordinates = coordinates;
		this.coordinatesName = coordinatesName;
		
		Singleton<GroupStore>.Instance.groupInfo.Observe(OnGroupUpdate);

		SetupCoordinates();

		SetupShareButton();
	}

	public void Clean()
	{
		if (shareButton != null)
		{
			shareButton.gameObject.SetActive(false);
		}

		if (coordinatesText != null)
		{
			coordinatesText.gameObject.SetActive(false);
		}
	}

	#region view logic

	void SetupCoordinates()
	{
		if (coordinatesText != null)
		{
			if (coordinates != null)
			{
				coordinatesText.gameObject.SetActive(true);
				// Formats through the nullable's ToString, which gives the coordinate's own
				// ToString when a value is present.
				coordinatesText.text = coordinates.ToString();
			}
		}
	}

	void SetupShareButton()
	{
		if (shareButton != null)
		{
			// With no group store the button is hidden.
			bool isInGroup = Singleton<GroupStore>.Instance != null ? Singleton<GroupStore>.Instance.isInGroup : false;
			shareButton.gameObject.SetActive(isInGroup);
		}
	}

	private void OnGroupUpdate()
	{
		SetupShareButton();
	}

	#endregion

	#region clientside business

	public void OnShareButtonClicked()
	{
		if (shareButton != null && coordinates != null)
		{
			// Disabled during the request and re-enabled by both the success and failure
			// callbacks, so a failure only restores the button.
			shareButton.interactable = false;
			ChatService.ShareCoordinate(coordinates.Value.x, coordinates.Value.y, coordinatesName, delegate (GroupChat data)
			{
				shareButton.interactable = true;
			}, KrakenUtility.GetDefaultFailureCallback(null, delegate (JObject data, string message)
			{
				shareButton.interactable = true;
			}, null, false));
		}
	}

	#endregion
}
