/*
 * Turns each action-menu button click into one call that opens the matching screen. Most buttons
 * go through a service's link method, and the reports and settings buttons ask the shared screen
 * controller to show a dialog. Sliding open and closed comes from the base class.
 */
using UnityEngine;

public class ActionMenuController : BaseMovingHUDController {
	public void OnAlliesButtonClick() {
		AllyService.AllyLink();
	}

	public void OnChestsButtonClick() {
		ClanRewardService.ClanChestLink();
	}

	public void OnDragonButtonClick() {
		HeroService.HeroDialogLink();
	}

	public void OnReportsButtonClick() {
		KrakenScreenController.Instance.ShowDialog<CombatDialogController>();
	}

	public void OnResearchButtonClick() {
		ResearchService.ResearchLink();
	}

	public void OnShopButtonClick() {
		StoreService.StoreLink();
	}

	public void OnTimerQuestButtonClick() {
		QuestService.TimerQuestLink();
	}

	public void OnTrainingButtonClick() {
		TroopService.TrainingLink();
	}

	public void OnShieldButtonClicked() {
		InventoryService.ShieldLink();
	}

	public void OnSettingsButtonClick() {
		KrakenScreenController.Instance.ShowDialog<SettingsDialogController>();
	}
}
