/*
 * Lays out notification buttons next to a HUD and opens the troop activity dialog. Highlighted
 * buttons slide out into successive slots from buttonPositions, in array order. Every other button
 * slides back to the button container's position and hides on arrival. Button subclasses call
 * RecalculateButtonPositions after changing their own state.
 */
using UnityEngine;
using JALMELIO.UI;

public class SlidingNotificationMenuController : MonoBehaviour {
	[Header("Subcomponents")]
	public RectTransform slidingMenuContainer;
	public Vector2 menuOffsetLeft;
	public Vector2 menuOffsetRight;
	
	[Header("Button Positions")]
	public RectTransform buttonPositionContainer;
	public RectTransform[] buttonPositions;
	
	[Header("Buttons")]
	public RectTransform buttonContainer;
	public SlidingNotificationButtonController[] buttons;

	[Header("Animation Controls")]
	public float animationDuration = 0.25f;
	public AnimationCurve slideOutCurve;
	public AnimationCurve slideInCurve;

	/// <summary>
	/// Places the sliding container at the left or right offset depending on which side it is on.
	/// </summary>
	public void Setup(bool onLeft) {
		if (onLeft) {
			slidingMenuContainer.anchoredPosition = menuOffsetLeft;
		} else {
			slidingMenuContainer.anchoredPosition = menuOffsetRight;
		}
	}

	public void RecalculateButtonPositions() {
		int counter = 0;
		for (int i = 0; i < buttons.Length; ++i) {
			if (buttonPositionContainer != null) {
				buttonPositionContainer = null;
			}
			
			Vector3 buttonPosition = buttonContainer.position;
			AnimationCurve curve = slideInCurve;
			
			bool shouldUnhide = true;

			if (buttons[i].State == SlidingNotificationButtonController.VisibilityState.HIGHLIGHT) {
				curve = slideOutCurve;
				Vector3 currMenuPosition = buttons[i].transform.position;
				// Keeps the button's own x and z and takes only the slot's y. For example, with
				// buttons 1 and 2 highlighted, button 1 gets slot 0's height and button 2 slot
				// 1's, so buttonPositions needs one slot per highlighted button.
				buttonPosition = new Vector3(currMenuPosition.x, buttonPositions[counter].position.y, currMenuPosition.z);
				counter++;
				shouldUnhide = false;
			}

			// The flag is true for non-highlighted buttons, which hide once back at the container.
			buttons[i].AnimateToPosition(buttonPosition, curve, shouldUnhide);
		}
	}

	public void OnMarchButtonClick() {
		var krakenController = KrakenScreenController.Instance;
		// Closes the realm menu before the troop activity dialog opens.
		krakenController.HideRealmMenu();
		krakenController.ShowDialog<TroopActivityDialogController>();
	}
}
