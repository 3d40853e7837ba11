/*
 * Offers to speed up or pay to finish a running timer, shown with a building model, a research
 * widget or an icon for what the timer belongs to. Setup stores the tracker and three callbacks.
 * Showing either closes at once for trackers that are absent or not running, or fills the content
 * and wires the timer button to Speedup and Purchase. Dismiss, Speedup and Purchase each hide the
 * modal and forget the tracker; if that method's own callback is set, it runs it and then clears
 * all three callbacks.
 */
using System;
using JALMELIO.Extension;
using JALMELIO.Observation;
using JALMELIO.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpeedupModalController : KrakenModalController
{
	[Header("Content")]
	public TextMeshProUGUI titleText;
	public TextMeshProUGUI contentText;
	public Image contentIcon;
	
	[Space]
	public Transform buildingPerspectiveTarget;
	public Transform buildingLocation;
	public RectTransform clipRectTransform;
	public ResearchIconWidget researchWidget;

	[Space]
	public ButtonStyleTimerDriver timerButton; 

	private BuildingController buildingController;
	
	private AbstractTimerTracker tracker;
	private bool canSpeedupWithToken;
	
	private Action speedupCallback;
	private Action purchaseCallback;
	private Action cancelCallback;

	public override void Setup(params object[] args)
	{
		// Any count other than exactly five only logs an error, leaving the previous tracker and
		// callbacks in place.
		if (args.Length != 5)
		{
			Logging.LogError("{0}: 5 parameters expected [(AbstractTimerTracker)tracker, (bool)canSpeedupWithToken, (System.Action) speedupCallback, (System.Action) purchaseCallback, (System.Action) cancelCallback], got {1}", Logging.GetLogPrefix(this), args.Length);
		}
		else
		{
			tracker = (AbstractTimerTracker) args[0];
			canSpeedupWithToken = (bool) args[1];
			speedupCallback = (Action) args[2];
			purchaseCallback = (Action) args[3];
			cancelCallback = (Action) args[4];
		}
	}

	void OnPrefabLoaded(GameObject prefab)
	{
		if (prefab != null)
		{
			// Only one building model is kept: any earlier one is destroyed before the new prefab
			// is instantiated.
			if (buildingController != null)
			{
				Destroy(buildingController.gameObject);
				buildingController = null;
			}

			GameObject instance = Instantiate<GameObject>(prefab);
			buildingController = instance.GetComponent<BuildingController>();

			buildingController.SetupForUI(buildingPerspectiveTarget.position, Color.white);

			Transform transform = buildingController.transform; 
			// Parents without keeping the world position, so the model takes its placement from
			// buildingLocation.
			transform.SetParent(buildingLocation, false);
			transform.SetToIndentity();
		}
	}

	public override void OnShow()
	{
		base.OnShow();

		// A missing tracker or a finished or cleaned timer goes to Purchase, and an unused one
		// goes to Dismiss; only the remaining states show the content.
		if (tracker == null)
		{
			Purchase();
		}
		else if(tracker.State == TimerState.STATE_UNUSED)
		{
			Dismiss();
		}
		else if (tracker.State == TimerState.STATE_FINISHED ||
		         tracker.State == TimerState.STATE_CLEANED) 
		{
			Purchase();
		}
		else
		{
			
			titleText.text = tracker.SpeedupTitle;
			contentText.text = tracker.SpeedupMessage;

			if (buildingController != null)
			{
				Destroy(buildingController.gameObject);
				buildingController = null;
			}

			if(tracker.GetTimerType() == TimerType.CONSTRUCTION)
			{
				contentIcon.enabled = false;
				researchWidget.gameObject.SetActive(false);

				// Construction timers hand a building prefab to OnPrefabLoaded. Research timers
				// fill the widget, and all other types load an icon into contentIcon.
				tracker.GetSpeedupPrefab(this, OnPrefabLoaded);
			}
			else if(tracker.GetTimerType() == TimerType.RESEARCH)
			{
				contentIcon.enabled = false;
				researchWidget.gameObject.SetActive(true);

				researchWidget.Setup(tracker as ResearchTimerTracker);
			}
			else
			{
				researchWidget.gameObject.SetActive(false);
				contentIcon.enabled = true;

				tracker.GetSpeedupIcon(this, (Sprite icon) => {
					contentIcon.sprite = icon;
				});
			}

			timerButton.Setup(tracker, null, null, Speedup, Purchase, Purchase, Purchase, canSpeedupWithToken);
		}
	}

	public override void OnHide()
	{
		// Clears the timer button and, while the tracker is still known, cancels any icon load
		// this modal started.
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
		KrakenScreenController.Instance.HideModal<SpeedupModalController>();
		tracker = null;
		
		if (cancelCallback != null)
		{
			cancelCallback();

			speedupCallback = null;
			purchaseCallback = null;
			cancelCallback = null;
		}
	}

	public void Speedup()
	{
		KrakenScreenController.Instance.HideModal<SpeedupModalController>();
		tracker = null;
		
		if (speedupCallback != null)
		{
			speedupCallback();

			speedupCallback = null;
			purchaseCallback = null;
			cancelCallback = null;
		}
	}

	public void Purchase()
	{
		KrakenScreenController.Instance.HideModal<SpeedupModalController>();
		tracker = null;
		
		if (purchaseCallback != null)
		{
			purchaseCallback();

			speedupCallback = null;
			purchaseCallback = null;
			cancelCallback = null;
		}
	}
}
