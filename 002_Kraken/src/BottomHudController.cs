/*
 * Wires the bottom HUD's action menu to its closing area and to back handling. It sets up the
 * sliding menu, troop button and notification menu at start, and tracks the menu's state. An open
 * menu turns on the closing area, and tapping that area closes the menu. Back closes both the left
 * HUD and the action menu.
 */
using UnityEngine;
using JALMELIO.UI;

public class BottomHudController : AbstractViewController {
	[Header("Controlled Entities")]
	public RealmButtonController realmMenuButton;
	public ActionMenuController actionMenuController;
	public TroopActivityDialogButtonController troopActivityButton;
	public SlidingNotificationMenuController notificationMenuController;
	public HudClosingAreaController bottomHudClosingArea;
	public LeftHudController leftHud;

	[Header("Locations")]
	public Transform leftButtonLocation;
	public Transform rightButtonLocation;

	protected override void Start() {
		base.Start();

		actionMenuController.Setup();
		// Observing again in OnEnable is harmless, because the observer set ignores a duplicate
		// callback.
		actionMenuController.ObserveState(OnActionMenuStateUpdate);

		troopActivityButton.Setup();
		notificationMenuController.Setup(false);
	}

	protected override void OnEnable() {
		base.OnEnable();
		actionMenuController.ObserveState(OnActionMenuStateUpdate);
	}

	protected override void OnDisable() {
		base.OnDisable();
		actionMenuController.RemoveStateObservation(OnActionMenuStateUpdate);
	}

	/// <summary>
	/// Back is only claimed while the action menu is open.
	/// </summary>
	public bool CanBack() {
		return actionMenuController.GetState() == BaseMovingHUDController.State.OPEN;
	}

	public bool OnBack() {
		return CloseMovingHud();
	}

	public void OnActionMenuStateUpdate(BaseMovingHUDController.State state) {
		if (state == BaseMovingHUDController.State.OPEN) {
			bottomHudClosingArea.Use();
		} else {
			bottomHudClosingArea.StopUsing();
		}
	}

	public void OnButtomHudClosingAreaClick() {
		actionMenuController.Close();
	}

	public bool CloseMovingHud() {
		bool state = leftHud.OnBack();
		// Close() is evaluated first so the menu is closed even when the left HUD already handled
		// back.
		state = actionMenuController.Close() || state;
		return state;
	}
}
