/*
 * Maps each game cue to an audio hook by a fixed dotted name, so the rest of the game calls a
 * method instead of spelling hook strings. Most cues are one-shots, while the hero level-up
 * progress bar roll is a held event. That event is started by one method and ended by its matching
 * TriggerCue method, both using the same name. Master volume follows the preference store: Start
 * subscribes once, OnDestroy unsubscribes, and SetInitialMasterVolume pushes the stored amount on
 * demand.
 */
using System.Collections.Generic;
using JALMELIO.Audio;
using UnityEngine;

/// <summary>
/// The game's sound cues: each named cue plays the hook of the same meaning from the event map
/// loaded by BaseAudioController ("interface.*", "notification.*", "dialogue.*"). Cues that run until
/// a later cue (progress bars rolling) are played as held events and cued off by name.
/// </summary>
public class AudioController : BaseAudioController
{
    /// <summary>
    /// Shared by the start and the cue of the rolling sound so both name one event; changing one
    /// string without the other would cue an event that was never started.
    /// </summary>
    private const string HERO_LEVEL_UP_PROGRESS_BAR_ROLLING = "interface.hero.level_up.progress_bar_rolling";

    /// <summary>
    /// Hides the base Instance with a typed view; the 'as' cast gives null when the base singleton
    /// is some other BaseAudioController, so callers check for null as
    /// BackgroundAudioSequenceController does.
    /// </summary>
    public static new AudioController Instance
    {
        get { return BaseAudioController.Instance as AudioController; }
    }

    /// <summary>
    /// True only while ChangeMasterVolume is subscribed to MasterVolumeChanged; it blocks a second
    /// subscription and tells OnDestroy whether there is one to remove.
    /// </summary>
    private bool observingVolume;

    private void Start()
    {
        // Start runs once, so if the preference store is not up yet the volume is never observed
        // from here; SetInitialMasterVolume can still apply the stored value when called.
        if (PreferenceStore.Instance != null && !observingVolume)
        {
            PreferenceStore.Instance.MasterVolumeChanged += ChangeMasterVolume;
            observingVolume = true;
        }
    }

    protected override void OnDestroy()
    {
        // Unsubscribes before the base teardown so the store keeps no handler on a destroyed
        // object; the store check skips the removal if the store has already gone.
        if (observingVolume && PreferenceStore.Instance != null)
        {
            PreferenceStore.Instance.MasterVolumeChanged -= ChangeMasterVolume;
        }
        observingVolume = false;
        base.OnDestroy();
    }

    /// <summary>
    /// Applies the stored master volume once the audio system is up.
    /// </summary>
    public void SetInitialMasterVolume()
    {
        // The subscription reacts to change events only; this pushes the stored amount directly,
        // for example right after the audio system starts, and does nothing without a preference
        // store.
        if (PreferenceStore.Instance != null)
        {
            ChangeMasterVolume(PreferenceStore.Instance.masterVolumeAmount);
        }
    }

    /// <summary>
    /// Plays a held event, kept until it is cued or stopped by name.
    /// </summary>
    public void PlayEvent(string name)
    {
        // Always asks for a held event; the two-argument PlayEvent of the base is the one the
        // background sequence and the rolling cue call directly.
        PlayEvent(name, true);
    }

    public void PlayDialogueGobbledyGook(string audioAsset, string message)
    {
        // A null or empty asset name plays nothing, so a character without a dialogue sound stays
        // silent instead of playing a bare "dialogue." hook.
        if (string.IsNullOrEmpty(audioAsset))
        {
            return;
        }
        // The murmur lasts as long as the message; the length drives it.
        float length = message != null ? message.Length : 0f;
        // Sent as the "length" parameter counted in characters: "Hello there" gives 11, and a null
        // message gives 0.
        PlayOneshot("dialogue." + audioAsset, new Dictionary<string, float> { { "length", length } });
    }

    #region Notifications

    /// <summary>
    /// One-shot cues with no parameters; none of them keeps state here, so they can be called in
    /// any order and as often as needed.
    /// </summary>
    public void PlayNotificationToast() { PlayOneshot("notification.toast"); }
    public void PlayNotificationConfirm() { PlayOneshot("notification.confirm"); }
    public void PlayNotificationLowRes() { PlayOneshot("notification.low_resources"); }
    public void PlayNotificationLowJewel() { PlayOneshot("notification.low_jewels"); }

    #endregion

    #region Interface: generic

    public void PlayInterfaceGenericBack() { PlayOneshot("interface.generic.back"); }
    public void PlayInterfaceGenericForward() { PlayOneshot("interface.generic.forward"); }
    public void PlayInterfaceGenericInfoButton() { PlayOneshot("interface.generic.info_button"); }
    public void PlayInterfaceGenericDetailExpand() { PlayOneshot("interface.generic.detail_expand"); }
    public void PlayInterfaceGenericDetailCollapse() { PlayOneshot("interface.generic.detail_collapse"); }

    #endregion

    #region Interface: HUD

    public void PlayInterfaceHudMenuOpen() { PlayOneshot("interface.hud.menu_open"); }
    public void PlayInterfaceHudMenuClose() { PlayOneshot("interface.hud.menu_close"); }
    public void PlayInterfaceHudTransitionCity() { PlayOneshot("interface.hud.transition_city"); }
    public void PlayInterfaceHudTransitionRealm() { PlayOneshot("interface.hud.transition_realm"); }

    #endregion

    #region Interface: city

    /// <summary>
    /// Context button cues come in plain, free and speedup variants, each with its own hook, so
    /// callers pick the method matching the button actually pressed.
    /// </summary>
    public void PlayInterfaceCityCollect() { PlayOneshot("interface.city.collect"); }
    public void PlayInterfaceCityTileCollect() { PlayOneshot("interface.city.tile_collect"); }
    public void PlayInterfaceCityTileCollectClick() { PlayOneshot("interface.city.tile_collect_click"); }
    public void PlayInterfaceCityExplore() { PlayOneshot("interface.city.explore"); }
    public void PlayInterfaceCityUpgrade() { PlayOneshot("interface.city.upgrade"); }
    public void PlayInterfaceCityConstructionStarted() { PlayOneshot("interface.city.construction_started"); }
    public void PlayInterfaceCityCombatVictory() { PlayOneshot("interface.city.combat_victory"); }
    public void PlayInterfaceCityCombatDefeat() { PlayOneshot("interface.city.combat_defeat"); }
    public void PlayInterfaceCityContextGenericButton() { PlayOneshot("interface.city.context.generic_button"); }
    public void PlayInterfaceCityContextUpgradeButtonSpeedup() { PlayOneshot("interface.city.context.upgrade_button_speedup"); }
    public void PlayInterfaceCityContextUpgradeButtonSpeedupFree() { PlayOneshot("interface.city.context.upgrade_button_speedup_free"); }
    public void PlayInterfaceCityContextUpgradeButtonCompleted() { PlayOneshot("interface.city.context.upgrade_button_completed"); }
    public void PlayInterfaceCityContextExploreButton() { PlayOneshot("interface.city.context.explore_button"); }
    public void PlayInterfaceCityContextExploreButtonFree() { PlayOneshot("interface.city.context.explore_button_free"); }
    public void PlayInterfaceCityContextExploreButtonSpeedup() { PlayOneshot("interface.city.context.explore_button_speedup"); }
    public void PlayInterfaceCityContextExploreButtonSpeedupFree() { PlayOneshot("interface.city.context.explore_button_speedup_free"); }

    /// <summary>
    /// Each kind of timer (march, troop_training, troop_healing...) has its own completion sound.
    /// </summary>
    public void PlayInterfaceSpeedupCompleted(string timerKind) { PlayOneshot("interface.speedup.completed." + timerKind); }

    #endregion

    #region Interface: troops, tasks, store, inventory

    /// <summary>
    /// Started and finished cues are separate hooks with no link between them; nothing here checks
    /// that a finished cue follows a started one.
    /// </summary>
    public void PlayInterfaceTroopTrainingStarted() { PlayOneshot("interface.troop.training_started"); }
    public void PlayInterfaceTroopTrainingFinished() { PlayOneshot("interface.troop.training_finished"); }
    public void PlayInterfaceTroopHealingStarted() { PlayOneshot("interface.troop.healing_started"); }
    public void PlayInterfaceTroopHealingFinished() { PlayOneshot("interface.troop.healing_finished"); }
    public void PlayInterfaceTasksCollectButton() { PlayOneshot("interface.tasks.collect_button"); }
    public void PlayInterfaceTasksViewDetailsButton() { PlayOneshot("interface.tasks.view_details_button"); }
    public void PlayInterfaceTasksStartButton() { PlayOneshot("interface.tasks.start_button"); }
    public void PlayInterfaceTasksStartButtonStarted() { PlayOneshot("interface.tasks.start_button_started"); }
    public void PlayInterfaceTasksCancelButton() { PlayOneshot("interface.tasks.cancel_button"); }
    public void PlayInterfaceQuestHudBubbleAppear() { PlayOneshot("interface.quest_hud.bubble_appear"); }
    public void PlayInterfaceQuestHudBubbleDisappear() { PlayOneshot("interface.quest_hud.bubble_disappear"); }
    public void PlayInterfaceStoreShow() { PlayOneshot("interface.store.show"); }
    public void PlayInterfaceStorePurchaseIap() { PlayOneshot("interface.store.purchase_iap"); }
    /// <summary>
    /// Inventory cues are one per item kind; a new kind of usable item needs its own method and
    /// hook.
    /// </summary>
    public void PlayInterfaceInventorySpeedupUsed() { PlayOneshot("interface.inventory.speedup_used"); }
    public void PlayInterfaceInventoryFoodUsed() { PlayOneshot("interface.inventory.food_used"); }
    public void PlayInterfaceInventoryGoldUsed() { PlayOneshot("interface.inventory.gold_used"); }
    public void PlayInterfaceInventoryOreUsed() { PlayOneshot("interface.inventory.ore_used"); }
    public void PlayInterfaceInventoryEnergyUsed() { PlayOneshot("interface.inventory.energy_used"); }
    public void PlayInterfaceSetupMarchSelectHero() { PlayOneshot("interface.setup_march.select_hero"); }
    public void PlayInterfaceSetupMarchDeselectHero() { PlayOneshot("interface.setup_march.deselect_hero"); }

    #endregion

    #region Interface: registration and settings

    /// <summary>
    /// Registration results use separate hooks for errors and for information, so callers choose by
    /// the outcome they show.
    /// </summary>
    public void PlayInterfaceRegistrationCreateUser() { PlayOneshot("interface.registration.create_user"); }
    public void PlayInterfaceRegistrationThirdPartyLogin() { PlayOneshot("interface.registration.third_party_login"); }
    public void PlayInterfaceRegistrationErrorResult() { PlayOneshot("interface.registration.error_result"); }
    public void PlayInterfaceRegistrationInfoResult() { PlayOneshot("interface.registration.info_result"); }
    public void PlayInterfaceSettingsLinkUser() { PlayOneshot("interface.settings.link_user"); }

    #endregion

    #region Interface: dragons

    /// <summary>
    /// Dragon cues use the "interface.hero" hook names; PlayInterfaceDragonLevelUpOpen plays
    /// "interface.hero.level_up.open" whatever its method name says.
    /// </summary>
    public void PlayInterfaceHeroHireStarted() { PlayOneshot("interface.hero.hire_started"); }
    public void PlayInterfaceHeroTierUpCompleted() { PlayOneshot("interface.hero.tier_up_completed"); }
    public void PlayInterfaceHeroRankUpCompleted() { PlayOneshot("interface.hero.rank_up_completed"); }
    public void PlayInterfaceHeroRelicEquipCompleted() { PlayOneshot("interface.hero.relic_equip_completed"); }
    public void PlayInterfaceDragonLevelUpOpen() { PlayOneshot("interface.hero.level_up.open"); }
    /// <summary>
    /// Plays once when the bar fills, unlike the rolling sound below, which is held until cued.
    /// </summary>
    public void PlayInterfaceHeroLevelUpProgressBarFilled() { PlayOneshot("interface.hero.level_up.progress_bar_filled"); }

    /// <summary>
    /// Starts the rolling sound, held until TriggerCueInterfaceHeroLevelUpProgressBarRolling.
    /// </summary>
    public void PlayInterfaceHeroLevelUpProgressBarRolling() { PlayEvent(HERO_LEVEL_UP_PROGRESS_BAR_ROLLING, true); }

    /// <summary>
    /// Cues the held rolling event by the shared name to end it once the bar stops; if the roll was
    /// never started there is no event of that name for the cue to reach.
    /// </summary>
    public void TriggerCueInterfaceHeroLevelUpProgressBarRolling() { CueEvent(HERO_LEVEL_UP_PROGRESS_BAR_ROLLING, false); }

    #endregion
}
