/*
 * Turns touches in the city view into actions. A touch-down decides whether the next tap is
 * ignored, a tap is raycast into the 2D scene and sent to the first target that matches, and
 * swipes go to the camera controller's Pan and PanRelease. A tutorial hook that highlights land
 * sets a flag that blocks swiping and most tap targets but leaves land and land-bubble taps
 * working. Back pops UI first and asks to quit only when nothing was popped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JALMELIO.Extension;

public class CityInputController : KrakenInputController {

	public CityCameraController cityCamera;
	private Boolean skipNextTap;
	private Boolean inputBlockedOnLand = false;

	/// <summary>
	/// After subscribing, the handler is called once with the current hook set, so the block flag
	/// reflects hooks that were already active before this component was enabled.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable ();

		if (SingletonBehaviour<TutorialController>.Instance != null) {
			SingletonBehaviour<TutorialController>.Instance.activeHooksByType.ObserveKey (TutorialHook.HookType.HIGHLIGHT_LAND, OnLandHighlightTutorialHook);
			OnLandHighlightTutorialHook (null, SingletonBehaviour<TutorialController>.Instance.activeHooksByType.BackingDictionary ().GetValueOrNull (TutorialHook.HookType.HIGHLIGHT_LAND));
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable ();

		if (SingletonBehaviour<TutorialController>.Instance != null) {
			SingletonBehaviour<TutorialController>.Instance.activeHooksByType.RemoveObservationOnKey (TutorialHook.HookType.HIGHLIGHT_LAND, OnLandHighlightTutorialHook);
		}
	}

	/// <summary>
	/// The flag is set only if some IntTutorialHook in the new set names a land id that
	/// GetLandController resolves. A null or empty set, or ids with no land, clear the flag.
	/// </summary>
	public void OnLandHighlightTutorialHook(HashSet<TutorialHook> oldHooks, HashSet<TutorialHook> newHooks){

		CityLayoutLandController hooked = null;
		if(newHooks != null)
		{
			IntTutorialHook hook = null;
			foreach(TutorialHook newHook in newHooks)
			{
				hook = newHook as IntTutorialHook;	
				if (hook != null && SingletonBehaviour<CityLayoutController>.Instance != null) {
					hooked = SingletonBehaviour<CityLayoutController>.Instance.GetLandController (hook.intParameter);
					if (hooked != null) {
						break;
					}
				}
			}
		}

		inputBlockedOnLand = hooked != null;
	}
	
	protected override void OnTouchDown(Vector3 downPosition) {
		// First take away a touch.  If we're not panning and not focused, we want that touch next time.
		// however, if we stop panning/focusing, we want them to tap
		bool wasPanning = !cityCamera.IsStopping;
		// Because of the &&, StopPanning runs only when the camera is not focused. It zeroes the
		// pan inertia and returns whether any was left, so a tap that halts a drifting unfocused
		// camera is swallowed.
		bool wasFocused = !cityCamera.IsFocused && cityCamera.StopPanning();
		skipNextTap = wasPanning && wasFocused; // unless both are true, we keep the tap.
	}

	protected override void OnTap(Vector3 downPosition) {
		if (skipNextTap) {
			return;
		}
		Ray ray = cityCamera.cityCamera.ScreenPointToRay(downPosition);
		RaycastHit2D uiHit = Physics2D.GetRayIntersection(ray);
		CityLayoutLandController hitLand = GetCityHitLand (uiHit);
		LandContextBubble contextBubble = GetCityHitLandContextBubble (uiHit);
		WallContextBubble wallContextBubble = GetHitCompenent<WallContextBubble>(uiHit);
		CityLayoutWallController wall = GetHitCompenent<CityLayoutWallController> (uiHit);
		BaseCharacterController hitCharacterController = GetCityHitVillager (uiHit);
		// The order is villager, land context bubble, wall bubble, wall, land, then empty ground;
		// the first hit wins. A land bubble takes the tap only when OnBubbleClicked returns true,
		// otherwise checking continues.
		if (hitCharacterController && !inputBlockedOnLand) {
			hitCharacterController.OnClicked ();
		} else if (contextBubble && contextBubble.OnBubbleClicked ()) {
		} else if (wallContextBubble && !inputBlockedOnLand) {
			wallContextBubble.OnClick ();
		} else if (wall && !inputBlockedOnLand) {
			wall.OnClick ();
		} else if (hitLand) {
			SingletonBehaviour<CityLayoutController>.Instance.OnLandClicked (hitLand.landId);
		} else if (!inputBlockedOnLand) {
			// Empty ground clears the selection by sending -1, but only if the hit carries no
			// UICollider.
			UICollider uiCollider = GetCityHitUI (uiHit);
			if (uiCollider == null) {
				SingletonBehaviour<CityLayoutController>.Instance.OnLandClicked (-1);
			}
		}
	}

	protected override void OnSwipe(Vector3 fromPosition, Vector3 toPosition) {
		if (!inputBlockedOnLand) {
			cityCamera.Pan (fromPosition, toPosition);
		}
	}

	protected override void OnSwipeRelease(Vector3 finalPosition) {
		if (!inputBlockedOnLand) {
			cityCamera.PanRelease(finalPosition);
		}
	}

	/// <summary>
	/// GetComponentInParent also searches the collider's ancestors, while the land, villager and UI
	/// helpers below look only on the hit object itself.
	/// </summary>
	private static T GetHitCompenent<T>(RaycastHit2D uiHit) where T : MonoBehaviour {
		return (uiHit.collider != null) ? uiHit.collider.GetComponentInParent<T> () : null;
	}

	protected CityLayoutLandController GetCityHitLand(RaycastHit2D uiHit) {
		if (uiHit.collider) {
			return uiHit.collider.GetComponent<CityLayoutLandController> ();
		}
		return null;
	}

	protected LandContextBubble GetCityHitLandContextBubble(RaycastHit2D uiHit) {
		if (uiHit.collider) {
			return uiHit.collider.GetComponentInParent<LandContextBubble>();
		}
		return null;
	}

	protected BaseCharacterController GetCityHitVillager(RaycastHit2D uiHit) {
		if (uiHit.collider) {
			return uiHit.collider.GetComponent<BaseCharacterController> ();
		}
		return null;
	}

	protected UICollider GetCityHitUI(RaycastHit2D uiHit) {
		if (uiHit.collider) {
			return uiHit.collider.GetComponent<UICollider>();
		}
		return null;
	}

	protected override void OnBack(Boolean inputBlocked)
	{
		Boolean resultedInUiPop = PopUi (inputBlocked);
		if(!resultedInUiPop){
            KrakenScreenController.Instance.ShowConfirmationModal("Leave Game?", "Your villagers will be missing you.", null, () =>
            {
                Application.Quit();
            }, null, null, null);
		}
	}
}
