/*
 * Drives the on-map presentation of one combat activity. It observes the combat result in the
 * combat store, keyed by the activity's object id, and routes every update through OnCombatUpdate.
 * That method does one of three things: it schedules a refresh for the start time, deploys and
 * syncs attacker and defender characters while the fight runs, or plays the end sequence and
 * schedules teardown once the combat is completed and the activity has ended. Defenders are handed
 * over from the site or a gathering activity, and attackers come from arrived offensive marches or
 * are rebuilt from combat data. Destroy resets all shared state, and delayed refreshes and
 * teardown go through Invoke by method name.
 */
using JALMELIO;
using JALMELIO.Extension;
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Awake fetches this component without a null check, so this attribute is what makes
/// audioController usable in UpdateModel, Destroy and OnCombatUpdate.
/// </summary>
[RequireComponent(typeof(CombatAudioController))]
public class CombatActivityController : ActivityController
{
	public static readonly float IDLE_CHARACTER_REACTION_DELAY = 1.0f;
	/// <summary>
	/// Values in seconds, because DestroyWithDelay passes them to Invoke. Win, lose or other is
	/// chosen from the combat result and then shortened by the time already elapsed since the
	/// combat ended.
	/// </summary>
	public static readonly float COMBAT_COMPLETION_DELAY_WIN = 18.0f;
	public static readonly float COMBAT_COMPLETION_DELAY_LOSE = 8.0f;
	public static readonly float COMBAT_COMPLETION_DELAY_OTHER = 5.0f;
	/// <summary>
	/// Start and complete colours share their RGB values and differ only in alpha. The tween in
	/// AnimatePveHpLoss therefore fades the label out without changing its hue, and ResetPveHpLoss
	/// restores full opacity.
	/// </summary>
	private static readonly Color PVE_HP_LOSS_START_COLOR = new Color(1.0f, 1.0f, 0.298039228f); // #FFFF4C
	private static readonly Color PVE_HP_LOSS_COMPLETE_COLOR = new Color(1.0f, 1.0f, 0.298039228f, 0.0f); // #FFFF4C
	
	/// <summary>
	/// Latest combat snapshot for combatInstanceId, replaced on every OnCombatUpdate. It is null
	/// when the activity has no positive object id, and again after Destroy.
	/// </summary>
	public Combat combat { get; private set; }
    /// <summary>
    /// Set only when a PVE site already owns a titan. The titan is then killed on attacker victory,
    /// or celebrates on defender victory, and no troops are handed over from the site.
    /// </summary>
    public RealmTitanController titan { get; private set; }
    public CombatAudioController audioController { get; private set; }

    private AssetStore assetStore { get { return AssetStore.Instance; } }

    /// <summary>
    /// Copied from activity.objectId in UpdateModel. Values above zero mean OnCombatUpdate is
    /// registered as an observer for that key; Destroy sets it to -1.
    /// </summary>
    private int combatInstanceId;
    /// <summary>
    /// Holds the id of a combat the player attacked that has just turned completed with the target
    /// gone. The completion branch plays the victory banner once when the id matches, then clears
    /// it.
    /// </summary>
    private int pveVictoryCombatId;

    /// <summary>
    /// Blocks ShowTent from starting a second asynchronous load while one is pending.
    /// </summary>
    private bool tentLoading;
    private GameObject tent;
    /// <summary>
    /// Taken from the realm store's activity positions, defaulting to the tile's lower centre.
    /// Besides placing the tent, it is the spawn point for new attacker characters.
    /// </summary>
    private Vector2 tentPosition;

    /// <summary>
    /// Combat-side characters created by, or handed over to, this controller. OnCombatUpdate maps
    /// the offensive and defensive pairs onto winner and loser roles, and Destroy clears all four
    /// lists.
    /// </summary>
    public readonly List<RealmDragonController> offensiveDragons = new List<RealmDragonController>();
    public readonly List<RealmCharacterController> offensiveTroops = new List<RealmCharacterController>();

    public readonly List<RealmDragonController> defensiveDragons = new List<RealmDragonController>();
    public readonly List<RealmCharacterController> defensiveTroops = new List<RealmCharacterController>();

    private ParticleSystem lootingEffect;
    private ParticleSystem goreEffect;

    /// <summary>
    /// Assigned outside code. ResetPveHpLoss checks it for null, but AnimatePveHpLoss uses it
    /// directly.
    /// </summary>
    public Text pveHpLoss;

    /// <summary>
    /// True from the moment a delayed Destroy is scheduled with Invoke until Destroy runs and
    /// clears the flag.
    /// </summary>
    public override bool IsDestroying { get { return destroyInvokeScheduled; } }
    
    /// <summary>
    /// Resolves the activity's site, then looks up a tech-tree PVE entry by the site's level; it is
    /// false when either lookup finds nothing. An elite PVE makes GetDisplayTroops return no
    /// troops, and lets the titan celebrate in Destroy after a failed attack.
    /// </summary>
    private bool IsElitePve
    {
        get
        {
            Site site = null;
            if (Singleton<RealmStore>.Instance.sites.TryGetValue(activity.siteKey, out site))
            {
                WorldPve pve = Singleton<TechTreeStore>.Instance.techTree.pves.GetValueOrDefault(site.level.Value);
                if (pve != null && pve.isElite)
                {
                    return true;
                }
            }
            return false;
        }
    }

    void Awake()
    {
		audioController = GetComponent<CombatAudioController>();
    }

    /// <summary>
    /// Keeps the previous activity to detect when this controller is reused for a different combat
    /// instance. A changed object id tears down the old observation, tent and audio, and is then
    /// handled like a first setup: the targeted site is notified, the new key is observed, its
    /// current combat is loaded, the tent is considered and an existing combat is replayed through
    /// RefreshCombat.
    /// </summary>
    public override void UpdateModel(Activity activity)
    {
        Activity oldActivity = this.activity;
        base.UpdateModel(activity);

        combatInstanceId = activity.objectId;
        tentPosition = Singleton<RealmStore>.Instance.activityPositions.GetValueOrDefault(activity.key, RealmLayoutTileController.TILE_LOWER_CENTER);

        if (oldActivity != null && oldActivity.objectId != combatInstanceId)
        {
			Singleton<CombatStore>.Instance.combatResults.RemoveObservationOnKey(oldActivity.objectId, OnCombatUpdate);
            DestroyTent();
            // Clearing the local makes the first-setup block below run for the new combat
            // instance.
            oldActivity = null;
            audioController.Reset();
        }

        if (oldActivity == null)
        {
            SiteController siteController = SingletonBehaviour<RealmController>.Instance.GetSiteController(activity.siteKey);
            if (siteController != null)
            {
                siteController.OnTargetedInCombat();
            }

            // Only positive ids are observed. Zero or negative ids leave combat null, so
            // RefreshCombat is skipped.
            if (combatInstanceId > 0)
            {
				Singleton<CombatStore>.Instance.combatResults.ObserveKey(combatInstanceId, OnCombatUpdate);
                combat = Singleton<CombatStore>.Instance.combatResults.GetValueOrDefault(combatInstanceId);
            }
            else
            {
                combat = null;
            }

            InitializeTent();

            if (combat != null)
            {
                RefreshCombat();
            }
        }

        // Runs on every model update, including updates for the same combat instance that skip the
        // setup block.
        if (combat != null)
        {
			audioController.OnCombatUpdate(combat);
        }
    }

    /// <summary>
    /// While the realm store is paused, every activity change is dropped. A deletion (null new
    /// value) stops this controller's base observation. It then hands the best known last state,
    /// from the store's lastActivities or else the current activity, to OnActivityDeleted. Non-null
    /// updates go straight to the base handler.
    /// </summary>
    public override void OnActivityUpdate(Activity oldValue, Activity newValue)
    {
        if (Singleton<RealmStore>.Instance.Paused)
            return;
            
        if (newValue == null)
        {
            RealmKey oldActivityKey = activity.key;
            RealmStore realmStore = Singleton<RealmStore>.Instance;

            // Removed first so the deletion is not delivered again while the end sequence runs.
            realmStore.activities.RemoveObservationOnKey(oldActivityKey, base.OnActivityUpdate);

            Activity lastActivity = realmStore.lastActivities.GetValueOrDefault(oldActivityKey);
            if (lastActivity == null)
            {
                lastActivity = activity;
            }
            
            if (lastActivity != null)
            {
                OnActivityDeleted(lastActivity);
            }
            else
            {
                base.OnActivityUpdate(oldValue, newValue);
            }
        }
        else
        {
            base.OnActivityUpdate(oldValue, newValue);
        }
    }

    /// <summary>
    /// Marks the activity as ending, then decides how to finish. A completed combat already in the
    /// store is pushed through OnCombatUpdate so the end sequence plays. Otherwise any pending
    /// refresh is cancelled, but the combat-result observation stays registered, so a later
    /// completed result still reaches OnCombatUpdate. The controller is destroyed at once only when
    /// there is no activity at all.
    /// </summary>
    private void OnActivityDeleted(Activity oldActivity)
    {
        IsActivityEnding = true;

        Combat completedCombat = Singleton<CombatStore>.Instance.combatResults.GetValueOrDefault(combatInstanceId);

        if (completedCombat != null && completedCombat.completed)
        {
			// Passing the held combat as the old value means attackerWinPveBattle is true only if
			// that held copy was not yet completed.
			OnCombatUpdate(combat, completedCombat);
        }
        else if (oldActivity != null)
        {
            CancelInvoke("RefreshCombat");
        }
        else
        {
            Destroy();
        }
    }

    /// <summary>
    /// Full teardown, used both for immediate and for Invoke-delayed destruction. It cancels both
    /// named invokes so no pending refresh or second destroy fires on a reset controller. It also
    /// resets the march and deployment flags, disposes the tent, effects and HP label, and clears
    /// the character lists before the base class runs.
    /// </summary>
    public override bool Destroy()
    {
        if (combatInstanceId > 0)
        {
			Singleton<CombatStore>.Instance.combatResults.RemoveObservationOnKey(combatInstanceId, OnCombatUpdate);
        }
        pveVictoryCombatId = 0;

        base.CancelInvoke("Destroy");
        base.CancelInvoke("RefreshCombat");

        offensiveMarchArrived = false;
        arrivedOffensiveMarchController = null;
        charactersDeployed = false;
        destroyInvokeScheduled = false;

        DestroyTent();

        if (lootingEffect != null)
        {
            GameObject.Destroy(lootingEffect.gameObject);
        }

        if (goreEffect != null)
        {
            GameObject.Destroy(goreEffect.gameObject);
        }
        
        ResetPveHpLoss();

        // Site-side consequences are judged from the combat still held. A won attack that leaves
        // no PVE target removes the site and its canvas; a failed attack on an elite PVE lets the
        // titan celebrate.
        if (this.combat != null)
        {
            if (activity != null &&
                this.combat.defenderType == SiteType.WORLD_PVE &&
                this.combat.attackerSuccess &&
                !this.combat.targetSurvival)
            {
                RealmKey siteKey = activity.siteKey;

                SiteController siteController = SingletonBehaviour<RealmController>.Instance.GetSiteController(siteKey);
                if (siteController != null)
                {
                    siteController.Destroy();
                }

                SiteCanvasController siteCanvasController = SingletonBehaviour<RealmController>.Instance.GetSiteCanvasController(siteKey);
                if (siteCanvasController != null)
                {
                    siteCanvasController.Destroy();
                }
            }

            if (this.combat.defenderType == SiteType.WORLD_PVE &&
                !this.combat.attackerSuccess &&
                IsElitePve &&
                titan != null)
            {
                titan.Celebrate();
            }
        }

        // Releases assets that were requested with this controller as owner, such as the tent and
        // effect prefabs.
        assetStore.ClearQueriedAssets(this);
        // Setting -1 stops later Destroy calls from removing the observation again, since only
        // positive ids are unobserved.
        combatInstanceId = -1;
        this.combat = null;

        offensiveTroops.Clear();
        offensiveDragons.Clear();

        defensiveTroops.Clear();
        defensiveDragons.Clear();

        audioController.Reset();

        return base.Destroy();
    }

    /// <summary>
    /// Picks a linger time by result and subtracts the time since the combat ended, so late viewers
    /// do not wait the full length. Example: a win that ended 5 seconds ago gives 18 - 5 = 13; one
    /// that ended 20 seconds ago gives -2, and the overload destroys at once. A missing or
    /// unfinished combat falls back to the win delay with nothing subtracted.
    /// </summary>
    public void DestroyWithDelay()
    {
        float delay = COMBAT_COMPLETION_DELAY_WIN;
        if (combat != null && combat.completed)
        {
            if (combat.attackerSuccess)
            {
                delay = COMBAT_COMPLETION_DELAY_WIN;
            }
            else if (combat.result == CombatResult.NORMAL)
            {
                delay = COMBAT_COMPLETION_DELAY_LOSE;
            }
            else
            {
                delay = COMBAT_COMPLETION_DELAY_OTHER;
            }

            delay -= (float)(Singleton<TimeSyncStore>.Instance.CurrentServerTimestamp - combat.endTime);
        }

        DestroyWithDelay(delay);
    }

    /// <summary>
    /// If the initiating march is returning, its sourceTime minus the current server timestamp
    /// replaces the given delay. A positive delay is scheduled through Invoke by method name, which
    /// only works while Destroy keeps that name. Zero or a negative delay destroys now.
    /// </summary>
    public void DestroyWithDelay(float delay)
    {
        March initiatorMarch = Singleton<RealmStore>.Instance.marches.GetValueOrDefault(activity.initiatorMarchKey);
        if (initiatorMarch != null && initiatorMarch.returning)
        {
            // Exact end time
            delay = (float)(initiatorMarch.sourceTime - Singleton<TimeSyncStore>.Instance.CurrentServerTimestamp);
        }

        if (delay > 0f)
        {
            // Set before Invoke so IsDestroying reports true for the whole wait.
            destroyInvokeScheduled = true;
            Invoke("Destroy", delay);
        }
        else
        {
            Destroy();
        }
    }

    /// <summary>
    /// Central handler for store updates and self-refreshes, with at most one of three branches
    /// running. A completed combat whose activity is gone or ended plays the end sequence. A
    /// started, live activity where either side has troops deploys and syncs characters. An
    /// unstarted activity schedules a refresh for the start time. Audio is updated after the
    /// branches in every case.
    /// </summary>
    public void OnCombatUpdate(Combat oldValue, Combat newValue)
    {
        if (newValue == null)
        {
            return;
        }

        // True only on the update where the combat first turns completed with the target not
        // surviving. It is used at the end of this method to arm pveVictoryCombatId.
        bool attackerWinPveBattle = (oldValue == null || !oldValue.completed) && newValue.completed && !newValue.targetSurvival;

        combat = newValue;

        if ((activity == null || activity.IsEnded) && combat.completed)
        {
            // Once the activity is ending, no more refreshes or store updates are needed, so both
            // are cut off. Otherwise the observation stays in place.
            if (IsActivityEnding)
            {
                CancelInvoke("RefreshCombat");
                Singleton<CombatStore>.Instance.combatResults.RemoveObservationOnKey(combat.combatInstanceId, OnCombatUpdate);
            }

            RealmKey siteKey = combat.SiteKey;
            if (goreEffect != null)
            {
                goreEffect.gameObject.SetActive(false);
            }

            // Instant combats skip the troop choreography. PlayInstantCombat gets no previous
            // activity here, so its elapsed-time correction stays zero.
            if (combat.IsInstant)
            {
                PlayInstantCombat(null);
            }
            else
            {
                List<RealmCharacterController> winningTroops = null;
                List<RealmDragonController> winningDragons = null;
                List<RealmCharacterController> losingTroops = null;
                List<RealmDragonController> losingDragons = null;

                // Maps the four lists onto winner and loser roles by the result, so all code below
                // handles both outcomes the same way.
                if (combat.attackerSuccess)
                {
                    winningTroops = offensiveTroops;
                    winningDragons = offensiveDragons;
                    losingTroops = defensiveTroops;
                    losingDragons = defensiveDragons;
                }
                else
                {
                    winningTroops = defensiveTroops;
                    winningDragons = defensiveDragons;
                    losingTroops = offensiveTroops;
                    losingDragons = offensiveDragons;
                }

                // Losers are killed first, skipping any already killed, so the later Celebrate and
                // Idle calls act on a settled field.
                foreach (RealmCharacterController troopController in losingTroops)
                {
                    if (!troopController.IsKilled)
                    {
                        troopController.OnKilled();
                    }
                }

                foreach (RealmDragonController dragonController in losingDragons)
                {
                    if (!dragonController.IsKilled)
                    {
                        dragonController.OnKilled();
                    }
                }

                if (combat.attackerSuccess && titan != null)
                {
                    titan.OnKilled();
                }

                // Set when the site-specific or gathering-specific ending has handled the winners,
                // so the generic celebration below is skipped.
                bool playedSpecialEnd = false;
                // Failed attack on a world PVE. Winners matching the site's displayed troop id are
                // offered back to the site through TakeOverCharacter; accepted ones celebrate with
                // false at a computed position. All other winners celebrate with true toward the
                // upper tile centre.
                if (!combat.attackerSuccess && combat.defenderType == SiteType.WORLD_PVE)
                {
                    SiteController siteController = SingletonBehaviour<RealmController>.Instance.GetSiteController(siteKey);
                    if (siteController != null && siteController.site.pve != null)
                    {
                        List<RealmCharacterController> winningSiteTroops = null;
                        foreach (RealmCharacterController troopController in winningTroops)
                        {
                            if (troopController.troop.troopId == siteController.site.pve.displayedTroopId)
                            {
                                // The modulo wraps the index. For example, with 3 site defensive
                                // troops and 6 angles it picks angle 4; with 5 troops it wraps to
                                // angle 0.
                                float angle = siteController.SpawnAngles[(siteController.defensiveTroops.Count + 1) % siteController.SpawnAngles.Length];
                                Vector2 position = RealmHelper.CalculateCharacterPosition(
                                    RealmLayoutTileController.TILE_UPPER_CENTER,
                                    RealmLayoutTileController.TILE_LOWER_CENTER,
                                    angle,
                                    RealmHelper.PVE_CHARACTER_DISTANCE_MULTIPLIER,
                                    true);
                                
                                if (siteController.TakeOverCharacter(troopController))
                                {
                                    if (winningSiteTroops == null)
                                    {
                                        winningSiteTroops = new List<RealmCharacterController>();
                                    }
                                    winningSiteTroops.Add(troopController);

                                    troopController.Celebrate(false, position);
                                }
                                else
                                {
                                    troopController.Celebrate(true, RealmLayoutTileController.TILE_UPPER_CENTER);
                                }
                            }
                            else
                            {
                                troopController.Celebrate(true, RealmLayoutTileController.TILE_UPPER_CENTER);
                            }
                        }

                        // Removed after the foreach, because changing winningTroops during its own
                        // enumeration would throw. Since winningTroops is the defensiveTroops list
                        // itself here, the taken-over troops also leave this controller's lists.
                        if (winningSiteTroops != null && winningSiteTroops.Count > 0)
                        {
                            foreach (RealmCharacterController troopController in winningSiteTroops)
                            {
                                winningTroops.Remove(troopController);
                            }
                        }

                        foreach (RealmDragonController dragonController in winningDragons)
                        {
                            dragonController.Celebrate(true, RealmLayoutTileController.TILE_UPPER_CENTER);
                        }

                        if (titan != null)
                        {
                            titan.Celebrate();
                        }

                        // The defeat banner is shown only when the local player was the attacker.
                        if (combat.IsPlayerAttacker)
                        {
                            PlayPveCombatResultAnimation(false, siteController.transform);
                        }
                        playedSpecialEnd = true;
                    }
                }
                else if (!combat.attackerSuccess && combat.siteType == SiteType.RESOURCE_NODE)
                {
                    Dictionary<RealmKey, ActivityController> activityControllers =
                        SingletonBehaviour<RealmController>.Instance.GetSiteActivityControllers(siteKey);

                    GatheringActivityController gatheringActivityController = null;
                    if (activityControllers != null)
                    {
                        foreach (ActivityController controller in activityControllers.Values)
                        {
                            if (controller.activity != null &&
                                controller.activity.activityType == ActivityType.RESOURCE_GATHERING)
                            {
                                int? ownerUserId = controller.activity.ownerUserId;
                                if (ownerUserId == combat.defenderId && ownerUserId != null)
                                {
                                    gatheringActivityController = controller as GatheringActivityController;
                                    break;
                                }
                            }
                        }
                    }

                    if (gatheringActivityController != null)
                    {
                        List<RealmCharacterController> winningGatheringTroops = new List<RealmCharacterController>();
                        // Uses an indexed loop and removes afterwards, so i stays aligned with
                        // GetTroopPosition(i) for each winner.
                        for (int i = 0; i < winningTroops.Count; i++)
                        {
                            RealmCharacterController winningTroopController = winningTroops[i];
                            if (gatheringActivityController.TakeOverCharacter(winningTroopController))
                            {
                                winningGatheringTroops.Add(winningTroopController);

                                Vector2 position = gatheringActivityController.GetTroopPosition(i);
                                winningTroopController.Celebrate(false, position);
                            }
                            else
                            {
                                winningTroopController.Celebrate(true, RealmLayoutTileController.TILE_UPPER_CENTER);
                            }
                        }

                        foreach (RealmCharacterController troopController in winningGatheringTroops)
                        {
                            winningTroops.Remove(troopController);
                        }

                        List<RealmDragonController> winningGatheringDragons = new List<RealmDragonController>();
                        // Same handover for dragons, with each accepted dragon placed at the
                        // gathering slot for its index.
                        for (int i = 0; i < winningDragons.Count; i++)
                        {
                            RealmDragonController winningDragonController = winningDragons[i];
                            if (gatheringActivityController.TakeOverCharacter(winningDragonController))
                            {
                                winningGatheringDragons.Add(winningDragonController);

                                Vector2 position = gatheringActivityController.GetDragonGatheringPosition(i);
                                winningDragonController.Celebrate(false, position);
                            }
                            else
                            {
                                winningDragonController.Celebrate(true, RealmLayoutTileController.TILE_UPPER_CENTER);
                            }
                        }

                        foreach (RealmDragonController dragonController in winningGatheringDragons)
                        {
                            winningDragons.Remove(dragonController);
                        }

                        playedSpecialEnd = true;
                    }
                }

                // Generic ending. Surviving winners are hidden on a PVP teleport result and
                // otherwise celebrate. Winning attacker dragons celebrate with false at their
                // current spot, while defender dragons celebrate with true toward the upper
                // centre.
                if (!playedSpecialEnd)
                {
                    foreach (RealmCharacterController troopController in winningTroops)
                    {
                        if (troopController.IsKilled)
                            continue;

                        if (combat.result == CombatResult.PVP_TELEPORT)
                        {
                            troopController.gameObject.SetActive(false);
                        }
                        else
                        {
                            troopController.Celebrate(true, RealmLayoutTileController.TILE_UPPER_CENTER);
                        }
                    }
                    foreach (RealmDragonController dragonController in winningDragons)
                    {
                        if (combat.result == CombatResult.PVP_TELEPORT)
                        {
                            dragonController.gameObject.SetActive(false);
                        }
                        else if (combat.attackerSuccess)
                        {
                            dragonController.Celebrate(false, dragonController.transform.localPosition);
                        }
                        else
                        {
                            dragonController.Celebrate(true, RealmLayoutTileController.TILE_UPPER_CENTER);
                        }
                    }
                }

                // Losing dragons already received OnKilled above and are set to Idle after the
                // winners are handled.
                foreach (RealmDragonController dragonController in losingDragons)
                {
                    dragonController.Idle();
                }

                // The victory banner needs pveVictoryCombatId to have been armed by an earlier
                // update for this same combat, because arming happens only after these branches.
                // The id is cleared right away so the banner plays once.
                if (combat.attackerSuccess && combat.IsWorldPve)
                {
                    AnimatePveHpLoss();

                    if (pveVictoryCombatId == combat.combatInstanceId)
                    {
                        pveVictoryCombatId = 0;

                        // Call after Combat calls OnKilled to some NPC.
                        SiteController siteController = SingletonBehaviour<RealmController>.Instance.GetSiteController(siteKey);
                        if (siteController != null)
                        {
                            PlayPveCombatResultAnimation(true, siteController.transform);
                        }
                    }
                }

                // Every non-instant completion ends with a scheduled teardown.
                DestroyWithDelay();
            }
        }
        else if (activity != null && activity.IsStarted && !IsActivityEnding && (combat.processedData.attacker.HasTroops || combat.processedData.defender.HasTroops))
        {
            // The first live pass gathers the characters and deploys them once. Troops deploy at
            // their current positions, and dragons at fixed slots indexed by list order, so the
            // dragon lists must not outgrow those position arrays.
            if (!charactersDeployed)
            {
                InitializeCharacters();

                foreach (RealmCharacterController controller in offensiveTroops)
                {
                    controller.Deploy(controller.transform.localPosition, CombatSide.ATTACKER);
                }
                for (int i = 0; i < offensiveDragons.Count; i++)
                {
                    RealmDragonController controller = offensiveDragons[i];
                    controller.Deploy(RealmHelper.OFFENSIVE_DRAGON_POSITIONS[i], CombatSide.ATTACKER);
                }

                foreach (RealmCharacterController controller in defensiveTroops)
                {
                    controller.Deploy(controller.transform.localPosition, CombatSide.DEFENDER);
                }
                for (int i = 0; i < defensiveDragons.Count; i++)
                {
                    RealmDragonController controller = defensiveDragons[i];
                    controller.Deploy(RealmHelper.DEFENSIVE_DRAGON_POSITIONS[i], CombatSide.DEFENDER);
                }

                charactersDeployed = true;
            }

            // Every live pass, including the first, reconciles both sides with the combat's
            // current troop counts and heroes. New entries get characters and surplus ones are
            // marked for removal.
            UpdateCharacters(CombatSide.ATTACKER, combat.processedData.attacker, offensiveTroops, offensiveDragons, false);
            UpdateCharacters(CombatSide.DEFENDER, combat.processedData.defender, defensiveTroops, defensiveDragons, false);
        }
        else if (activity != null && !activity.IsStarted)
        {
            // Seconds until the combat starts, clamped at zero. For example, a start 3.2 s away
            // schedules RefreshCombat in 3.2 s, and a past start schedules it with no delay.
            float delay = Mathf.Max(0f, (float)(combat.StartDateTime - Singleton<TimeSyncStore>.Instance.CurrentServerTime).TotalSeconds);
            
            // Cancelling first keeps repeated updates from stacking several pending refreshes.
            CancelInvoke("RefreshCombat");
            Invoke("RefreshCombat", delay);
        }
        
        // Armed after the branches, so a later completion pass uses it, not this one.
        if (attackerWinPveBattle && combat.IsPlayerAttacker)
        {
            pveVictoryCombatId = combat.combatInstanceId;
        }

		audioController.OnCombatUpdate(newValue);
	}
    
    /// <summary>
    /// Loads the victory or defeat banner asynchronously. It then places the banner over the given
    /// transform in the realm controller's local space, offset by -1.5 on z, and plays the matching
    /// interface sound.
    /// </summary>
    private void PlayPveCombatResultAnimation(bool attackerSuccess, Transform parent)
    {
        string resultPrefabName = attackerSuccess ? "PVE_BattleResult_Victory" : "PVE_BattleResult_Defeat";
        AssetStore.Instance.GetManagedAssetAsync(AssetStore.GetAssetName(AssetChannel.MapFx, resultPrefabName), instance =>
        {
            // After async download, this instance was possibly destroyed.
            if (this != null && gameObject != null)
            {
                Transform viewport = SingletonBehaviour<RealmController>.Instance.transform;
                
                // Converting the world position keeps the banner over the site even though it is
                // parented to the realm controller rather than to parent.
                Vector3 localPosition = viewport.InverseTransformPoint(parent.position);
                instance.transform.SetParent(viewport, false);
                instance.transform.localPosition = localPosition + new Vector3(0f, 0f, -1.5f);

                if (attackerSuccess)
                {
                    AudioController.Instance.PlayInterfaceCityCombatVictory();
                }
                else
                {
                    AudioController.Instance.PlayInterfaceCityCombatDefeat();
                }
            }
        });
    }

    /// <summary>
    /// Resolves an instant combat. A won attack waits until the offensive march has arrived;
    /// OnOffensiveMarchArrived then replays it through RefreshCombat. Zero-length PVE withdrawals
    /// and failed PVP withdrawals destroy at once. A win rebuilds attackers if needed, places them,
    /// kills defenders and schedules the win delay; any other result schedules the lose delay. Both
    /// delays are reduced by the seconds since the previous activity ended.
    /// </summary>
    private void PlayInstantCombat(Activity oldActivity)
    {
        if (combat.attackerSuccess && !offensiveMarchArrived)
            return;

        float delay = 0.0f;
        if (oldActivity != null && oldActivity.endTime != null)
        {
            delay = (float)(Singleton<TimeSyncStore>.Instance.CurrentServerTime - oldActivity.EndDateTime.Value).TotalSeconds;
        }

        if ((combat.result == CombatResult.PVE_WITHDRAW && combat.startTime >= combat.endTime) ||
            (combat.result == CombatResult.PVP_WITHDRAW && !combat.attackerSuccess))
        {
            Destroy();
        }
        else if (combat.attackerSuccess)
        {
            if (arrivedOffensiveMarchController != null)
            {
                arrivedOffensiveMarchController.SetCharactersActive(false);
            }
            
            // Stays null when attacker troops already exist, in which case deployment keeps their
            // current positions.
            float[] offensiveAngles = null;
            
            if (offensiveTroops.Count <= 0)
            {
                if (combat.processedData.attacker.HasTroops)
                {
                    Dictionary<int, long> troops = combat.processedData.attacker.currentTroops;
                    List<DisplayedTroop> displayTroops = GetDisplayTroops(troops);
                    
                    for (int i = 0; i < displayTroops.Count; i++)
                    {
                        RealmCharacterController controller = RealmHelper.CreateCharacter(gameObject, characterContainer, displayTroops[i], null, CombatSide.ATTACKER, tentPosition);
                    
                        controller.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.ACTIVITY);
                    
                        offensiveTroops.Add(controller);
                    }
                }

                // Angles are computed for the final troop count, so each created troop gets its
                // own slot around the tile.
                offensiveAngles = RealmHelper.CalculateCharacterAngles(offensiveTroops.Count);
            }

            if (offensiveDragons.Count <= 0)
            {
                TechTreeDictionary<int, Dictionary<int, HeroRank>> heroRanks = Singleton<TechTreeStore>.Instance.techTree.heroRanks;

                List<DisplayedHero> offensiveHeroes = new List<DisplayedHero>();
                foreach (CombatHero hero in combat.processedData.attacker.initiator.heroes)
                {
                    offensiveHeroes.Add(new DisplayedHero
                    {
                        heroType = hero.heroType,
                        heroRank = hero.heroRank,
                        heroTier = hero.heroTier,
                        level = hero.level,
                        stats = heroRanks[hero.heroType][hero.heroRank]
                    });
                }

                for (int i = 0; i < offensiveHeroes.Count; i++)
                {
                    RealmCharacterController controller = RealmHelper.CreateCharacter(gameObject, characterContainer, null, offensiveHeroes[i], CombatSide.ATTACKER, tentPosition);
                    
                    controller.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.ACTIVITY);
                    
                    // The as cast yields null if the created controller is not a
                    // RealmDragonController.
                    offensiveDragons.Add(controller as RealmDragonController);
                }
            }

            if (!charactersDeployed)
            {
                for (int i = 0; i < offensiveTroops.Count; i++)
                {
                    Vector2 position = offensiveAngles == null ? offensiveTroops[i].transform.localPosition : RealmHelper.CalculateCharacterPosition(RealmLayoutTileController.TILE_LOWER_CENTER, RealmLayoutTileController.TILE_UPPER_CENTER, offensiveAngles[i]);
                    offensiveTroops[i].Deploy(position, CombatSide.ATTACKER, 0f, true);
                }
                for (int i = 0; i < offensiveDragons.Count; i++)
                {
                    Vector2 position = RealmHelper.OFFENSIVE_DRAGON_POSITIONS[i];
                    offensiveDragons[i].Deploy(position, CombatSide.ATTACKER, 0f, true);
                }
                
                // charactersDeployed guards this block, so repeated refreshes neither deploy again
                // nor reschedule teardown.
                charactersDeployed = true;

                DestroyWithDelay(COMBAT_COMPLETION_DELAY_WIN - delay);

                foreach (RealmCharacterController controller in defensiveTroops)
                {
                    if (!controller.IsKilled)
                    {
                        controller.OnKilled();
                    }
                }
            }
        }
        else
        {
            DestroyWithDelay(COMBAT_COMPLETION_DELAY_LOSE - delay);
        }
    }

    /// <summary>
    /// Invoked by name from OnCombatUpdate and cancelled by name elsewhere. Passing the same
    /// snapshot as old and new keeps attackerWinPveBattle false, so a refresh never arms the
    /// victory banner.
    /// </summary>
    private void RefreshCombat()
    {
		OnCombatUpdate(combat, combat);
    }

    /// <summary>
    /// Fills the defensive lists from whoever currently shows the defenders. For a world PVE, it
    /// either adopts the site's titan or takes the site's handed-off characters, splitting them
    /// into troops and dragons. For a user city at a resource node, it takes them from the
    /// gathering activity owned by the defender. It then picks the attacker march.
    /// </summary>
    private void InitializeCharacters()
    {
        if (combat.defenderType == SiteType.WORLD_PVE)
        {
            SiteController siteController = SingletonBehaviour<RealmController>.Instance.GetSiteController(activity.siteKey);
            if (siteController != null)
            {
                if (siteController.titan != null)
                {
                    titan = siteController.titan;
                }
                else
                {
                    List<RealmCharacterController> handoffCharacters = siteController.HandoffCharacters(this);
                    foreach (RealmCharacterController controller in handoffCharacters)
                    {
                        // Characters that are neither troop nor dragon controllers are not listed,
                        // but still get their sorting order changed.
                        if (controller as RealmTroopController != null)
                        {
                            defensiveTroops.Add(controller as RealmTroopController);
                        }
                        else if (controller as RealmDragonController != null)
                        {
                            defensiveDragons.Add(controller as RealmDragonController);
                        }
                    
                        controller.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.ACTIVITY);
                    }
                }
            }
        }
        else if (combat.defenderType == SiteType.USER_CITY && combat.siteType == SiteType.RESOURCE_NODE)
        {
            Dictionary<RealmKey, ActivityController> activityControllers =
                SingletonBehaviour<RealmController>.Instance.GetSiteActivityControllers(activity.siteKey);

            GatheringActivityController gatheringActivityController = null;
            if (activityControllers != null)
            {
                foreach (ActivityController controller in activityControllers.Values)
                {
                    if (controller.activity.activityType == ActivityType.RESOURCE_GATHERING)
                    {
                        int? ownerUserId = controller.activity.ownerUserId;
                        if (ownerUserId == combat.defenderId && ownerUserId != null)
                        {
                            gatheringActivityController = controller as GatheringActivityController;
                            break;
                        }
                    }
                }
            }

            if (gatheringActivityController != null)
            {
                List<RealmCharacterController> handoffCharacters = gatheringActivityController.HandoffCharacters(this);
                foreach (RealmCharacterController controller in handoffCharacters)
                {
                    if (controller as RealmTroopController != null)
                    {
                        defensiveTroops.Add(controller as RealmTroopController);
                    }
                    else if (controller as RealmDragonController != null)
                    {
                        defensiveDragons.Add(controller as RealmDragonController);
                    }

                    controller.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.ACTIVITY);
                }
            }
        }

        // Starts from any march already recorded by OnOffensiveMarchArrived. Among arrived static
        // offensive marches, the first one found is chosen when none is set. Later ones replace it
        // only if their owner matches the activity owner. Every march that is not chosen has its
        // characters hidden, so only one attacker group stays visible.
        MarchController arrivedMarchController = arrivedOffensiveMarchController;

        foreach (March march in Singleton<RealmStore>.Instance.GetMarchesWithTargetActivity(activity.key))
        {
            if (march.marchType == MarchType.USER_OFFENSIVE_STATIC && march.ArrivalDateTime <= Singleton<TimeSyncStore>.Instance.CurrentServerTime)
            {
                MarchController marchController =
                    SingletonBehaviour<RealmController>.Instance.GetMarchController(march.key);

                if (marchController != null)
                {
                    bool takeOver = true;
                    if (arrivedMarchController != null)
                    {
                        int? controllerOwnerUserId = marchController.march.ownerUserId;
                        int? marchOwnerUserId = activity.ownerUserId;

                        takeOver = controllerOwnerUserId == marchOwnerUserId;
                    }

                    if (takeOver)
                    {
                        if (arrivedMarchController != null)
                        {
                            arrivedMarchController.SetCharactersActive(false);
                        }

                        arrivedMarchController = marchController;
                    }
                    
                    if (marchController != arrivedMarchController)
                    {
                        marchController.SetCharactersActive(false);
                    }
                }
            }
        }

        if (arrivedMarchController != null)
        {
            // Copies the chosen march's characters into the offensive lists immediately and hides
            // the march's own copies.
            UpdateCharacters(CombatSide.ATTACKER, arrivedMarchController, offensiveTroops, offensiveDragons, true);
        }
    }

    /// <summary>
    /// Hands a march's visible characters over to this combat. Troop types and current positions
    /// are captured and passed to InternalUpdateTroops, and dragons are created starting at the
    /// march dragons' positions. Finally the march's characters are hidden so nothing appears
    /// twice. Does nothing without a march controller.
    /// </summary>
    private void UpdateCharacters(CombatSide side, MarchController marchController, List<RealmCharacterController> troops, List<RealmDragonController> dragons, bool immediate)
    {
        if (marchController == null)
            return;

        List<RealmTroopController> marchTroops = new List<RealmTroopController>();
        foreach (RealmCharacterController character in marchController.characters)
        {
            RealmTroopController marchTroop = character as RealmTroopController;
            if (marchTroop != null)
            {
                marchTroops.Add(marchTroop);
            }
        }

        List<DisplayedTroop> displayTroops = new List<DisplayedTroop>();
        // Positions are recorded in the march's troop order, one per troop.
        Vector2[] deployPositions = new Vector2[marchTroops.Count];
        foreach (RealmTroopController marchTroop in marchTroops)
        {
            displayTroops.Add(marchTroop.troop);
            deployPositions[displayTroops.Count - 1] = marchTroop.transform.localPosition;
        }

        InternalUpdateTroops(side, displayTroops, deployPositions, troops, immediate);

        List<DisplayedHero> displayDragons = new List<DisplayedHero>();
        Vector2[] startPositions = new Vector2[marchController.dragons.Count];
        foreach (RealmDragonController dragon in marchController.dragons)
        {
            displayDragons.Add(dragon.hero);
            startPositions[displayDragons.Count - 1] = dragon.transform.localPosition;
        }

        InternalUpdateDragons(side, displayDragons, startPositions, dragons, false);

        marchController.SetCharactersActive(false);
    }

    /// <summary>
    /// Builds display data from combat counts. Troops fan out by angle between the two tile ends:
    /// attackers from the bottom toward the upper centre, defenders the other way. Dragons are the
    /// initiator's heroes, topped up with reinforcer heroes. An empty troop list returns before the
    /// dragons are touched.
    /// </summary>
    private void UpdateCharacters(CombatSide side, CombatSideCollection sideCollection, List<RealmCharacterController> troops, List<RealmDragonController> dragons, bool immediate)
    {
        List<DisplayedTroop> displayTroops = GetDisplayTroops(sideCollection.currentTroops);
        if (displayTroops == null || displayTroops.Count <= 0)
            return;
        
        float[] angles = RealmHelper.CalculateCharacterAngles(displayTroops.Count);
        Vector2[] positions = new Vector2[displayTroops.Count];
        for (int i = 0; i < angles.Length; i++)
        {
            positions[i] = RealmHelper.CalculateCharacterPosition(
                side == CombatSide.ATTACKER ? RealmLayoutTileController.TILE_BOTTOM : RealmLayoutTileController.TILE_UPPER_CENTER,
                side == CombatSide.ATTACKER ? RealmLayoutTileController.TILE_UPPER_CENTER : RealmLayoutTileController.TILE_BOTTOM,
                angles[i],
                1f,
                immediate);
        }

        InternalUpdateTroops(side, displayTroops, positions, troops, immediate);

        TechTreeDictionary<int, Dictionary<int, HeroRank>> heroRanks = Singleton<TechTreeStore>.Instance.techTree.heroRanks;

        List<DisplayedHero> displayDragons = new List<DisplayedHero>();
        foreach (CombatHero hero in sideCollection.initiator.heroes)
        {
            displayDragons.Add(new DisplayedHero
            {
                heroType = hero.heroType,
                heroRank = hero.heroRank,
                heroTier = hero.heroTier,
                level = hero.level,
                stats = heroRanks[hero.heroType][hero.heroRank]
            });
        }

        // Reinforcers only fill the slots left below CHARACTER_COUNT. Initiator heroes are never
        // dropped here; any excess is cut in InternalUpdateDragons.
        for (
            int i = 0;
            displayDragons.Count < RealmHelper.CHARACTER_COUNT && i < sideCollection.reinforcers.heroes.Count;
            i++)
        {
            CombatHero hero = sideCollection.reinforcers.heroes[i];
            displayDragons.Add(new DisplayedHero
            {
                heroType = hero.heroType,
                heroRank = hero.heroRank,
                heroTier = hero.heroTier,
                level = hero.level,
                stats = heroRanks[hero.heroType][hero.heroRank]
            });
        }

        InternalUpdateDragons(side, displayDragons, null, dragons, false);
    }

    /// <summary>
    /// Reconciles existing troop controllers with the desired display list without recreating
    /// matches. Both lists are sorted by RealmHelper.CompareTroops and walked like a merge to flag
    /// pairs that compare equal. Surplus unmatched controllers are then flagged ShouldBeRemoved,
    /// unmatched controllers are swapped one-for-one for new ones, and any remaining entries get
    /// new controllers. When immediate is true, flagged controllers are also killed and hidden at
    /// once.
    /// </summary>
    private void InternalUpdateTroops(CombatSide side, List<DisplayedTroop> displayTroops, Vector2[] deployPositions, List<RealmCharacterController> troops, bool immediate)
    {
        bool[] displayTroopsExists = new bool[displayTroops.Count];
        displayTroops.Sort(RealmHelper.CompareTroops);
        
        // Troops which should not be removed
        List<RealmCharacterController> safeTroops = new List<RealmCharacterController>();
        foreach (RealmCharacterController troop in troops)
        {
            if (!troop.ShouldBeRemoved)
            {
                safeTroops.Add(troop);
            }
        }
        // Only controllers not already marked for removal take part, so ones being removed are
        // never reused.
        safeTroops.Sort((c1, c2) =>
        {
            return RealmHelper.CompareTroops(c1.troop, c2.troop);
        });
        
        bool[] safeTroopsExists = new bool[safeTroops.Count];
        int i = 0;
        int j = 0;
        // Example: safe controllers [A,B,D] against desired [B,C,D] match B and D, leaving A and C
        // unmatched. Advancing whichever side compares smaller relies on both lists using the same
        // order.
        while (i < safeTroops.Count && j < displayTroops.Count)
        {
            int ret = RealmHelper.CompareTroops(safeTroops[i].troop, displayTroops[j]);
            if (ret == 0)
            {
                safeTroopsExists[i] = true;
                displayTroopsExists[j] = true;
                i++;
                j++;
            }
            else if (ret < 0)
            {
                i++;
            }
            else
            {
                j++;
            }
        }

        // SafeTroopController count should be at most displayTroops count.
        i = 0;
        // Zero or negative when there are no more controllers than entries, so nothing is flagged.
        // With 5 safe controllers and 3 desired entries, the first 2 unmatched controllers are
        // flagged.
        int countToRemove = safeTroops.Count - displayTroops.Count;
        int removedCount = 0;
        while (i < safeTroops.Count && removedCount < countToRemove)
        {
            if (!safeTroopsExists[i])
            {
                if (!safeTroops[i].ShouldBeRemoved)
                {
                    safeTroops[i].ShouldBeRemoved = true;
                    if (immediate)
                    {
                        safeTroops[i].OnKilled();
                        safeTroops[i].gameObject.SetActive(false);
                    }
                    removedCount++;
                }
            }

            i++;
        }

        // New attackers spawn at the tent, and new defenders at the upper tile centre.
        Vector2 startPosition = side == CombatSide.ATTACKER ? tentPosition : RealmLayoutTileController.TILE_UPPER_CENTER;

        // Overlap exists
        i = 0;
        j = 0;
        // Pairs each unmatched desired entry with the next unmatched controller. The old
        // controller is flagged and a new one of the right type takes its place, keeping the
        // visible count steady. In the example above, C replaces A.
        while (j < safeTroops.Count && i < displayTroops.Count)
        {
            RealmCharacterController safeTroopController = safeTroops[j];
            if (displayTroopsExists[i])
            {
                i++;
            }
            else if (!safeTroopsExists[j] && !safeTroopController.ShouldBeRemoved)
            {
                safeTroopController.ShouldBeRemoved = true;

                if (immediate)
                {
                    safeTroopController.OnKilled();
                    safeTroopController.gameObject.SetActive(false);
                }

                RealmCharacterController newController = RealmHelper.CreateCharacter(gameObject, characterContainer, displayTroops[i], null, side, startPosition);
                newController.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.ACTIVITY);
                troops.Add(newController);

                DeployCharacter(newController, side, deployPositions[i], immediate);
                displayTroopsExists[i] = true;

                i++;
                j++;
            }
            else
            {
                j++;
            }
        }
        
        // Creates controllers for entries still unmatched, at most desired count minus safe count
        // of them. k counts only actual creations, while i keeps scanning entries. For example, 1
        // safe controller against 3 desired entries allows 2 more.
        for (int k = 0; k < displayTroops.Count - safeTroops.Count && i < displayTroops.Count; i++)
        {
            if (!displayTroopsExists[i])
            {
                RealmCharacterController controller = RealmHelper.CreateCharacter(gameObject, characterContainer, displayTroops[i], null, side, startPosition);
                controller.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.ACTIVITY);
                troops.Add(controller);

                k++;
                DeployCharacter(controller, side, deployPositions[i], immediate);
                displayTroopsExists[i] = true;
            }
        }
    }
    
    /// <summary>
    /// Adds dragons until the side holds CHARACTER_COUNT, reusing existing ones by hero type, and
    /// never removes any. Existing dragons are tallied per heroType. Each desired hero first uses
    /// up one tally of its type, and only the others create new controllers at the next fixed slot.
    /// A full side returns at once.
    /// </summary>
    private void InternalUpdateDragons(CombatSide side, List<DisplayedHero> displayDragons, Vector2[] startPositions, List<RealmDragonController> dragons, bool immediate)
    {
        if (dragons.Count >= RealmHelper.CHARACTER_COUNT)
            return;

        Dictionary<int, int> missingDragons = new Dictionary<int, int>();
        foreach (RealmDragonController dragon in dragons)
        {
            missingDragons[dragon.hero.heroType] = missingDragons.GetValueOrDefault(dragon.hero.heroType) + 1;
        }

        // The desired list is cut to the free slots before matching. For example, with a limit of
        // 5, 3 existing dragons and 4 desired heroes, only the first 2 desired are considered.
        int dragonCount = Mathf.Min(displayDragons.Count, RealmHelper.CHARACTER_COUNT - dragons.Count);
		if (dragonCount < displayDragons.Count)
		{
			displayDragons = displayDragons.GetRange(0, dragonCount);
		}

        Vector2[] deployPositions = side == CombatSide.ATTACKER ? RealmHelper.OFFENSIVE_DRAGON_POSITIONS : RealmHelper.DEFENSIVE_DRAGON_POSITIONS;
        Vector2 startPosition = side == CombatSide.ATTACKER ? tentPosition :  RealmLayoutTileController.TILE_UPPER_CENTER;
        foreach (DisplayedHero displayDragon in displayDragons)
        {
            int count = missingDragons.GetValueOrDefault(displayDragon.heroType);
            if (count > 0)
            {
                missingDragons[displayDragon.heroType] = count - 1;
            }
            else
            {
                // New dragons start at the tent or the upper centre. When a march supplied
                // startPositions, the entry indexed by the current dragon count is used instead.
                Vector2 position = startPositions == null ? startPosition : startPositions[dragons.Count];

                RealmDragonController controller = RealmHelper.CreateCharacter(gameObject, characterContainer, null, displayDragon, side, position) as RealmDragonController;
                controller.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.ACTIVITY);
                dragons.Add(controller);
                
                // The slot index equals the new dragon's place in the list.
                DeployCharacter(controller, side, deployPositions[dragons.Count - 1], immediate);
            }
        }
    }

    /// <summary>
    /// With updatePositionOnly, the method just sets the local position. Otherwise it measures the
    /// seconds until combat start. If the start lies more than 1 / DEFAULT_MARCH_SPEED seconds in
    /// the past, the character is first placed at its target. Deploy is then called for the side
    /// either way.
    /// </summary>
    private void DeployCharacter(RealmCharacterController character, CombatSide side, Vector2 deployPosition, bool updatePositionOnly)
    {
        if (updatePositionOnly)
        {
            character.transform.localPosition = deployPosition;
        }
        else
        {
            float delay = 0.0f;
            if (combat != null)
            {
                delay = (float)(combat.StartDateTime - Singleton<TimeSyncStore>.Instance.CurrentServerTime).TotalSeconds;
            }
            if (delay < -1.0f / March.DEFAULT_MARCH_SPEED)
            {
                // We arrived way after the move was made. Just teleport to location for now.
                character.transform.localPosition = deployPosition;
            }
            character.Deploy(deployPosition, side);
        }
    }

    /// <summary>
    /// Turns troop counts into at most CHARACTER_COUNT display entries, each at level 1 with
    /// level-1 stats. The list is then padded by repeating its own entries from the start until
    /// full. Example with a limit of 5 and counts A=900, B=300: A,B, then padded with A,B,A. Elite
    /// PVE or empty input returns an empty list.
    /// </summary>
    private List<DisplayedTroop> GetDisplayTroops(Dictionary<int, long> totalTroops)
    {
        int troopCount = RealmHelper.CHARACTER_COUNT;
        List<DisplayedTroop> displayTroops = new List<DisplayedTroop>();
        if (IsElitePve)
        {
            return displayTroops;
        }
        if (totalTroops.Count > 0)
        {
            List<KeyValuePair<int, long>> troopList = new List<KeyValuePair<int, long>>();
            foreach (KeyValuePair<int, long> data in totalTroops)
            {
                troopList.Add(data);
            }
            troopList.Sort((t1, t2) =>
            {
                // The negated comparison gives descending order, so the largest groups are shown
                // first.
                return -t1.Value.CompareTo(t2.Value);
            });

            TechTreeDictionary<int, Troop> troopStats = Singleton<TechTreeStore>.Instance.techTree.troops;

            for (int i = 0; i < troopList.Count; i++)
            {
                if (displayTroops.Count < troopCount)
                {
                    int level = 1;
                    KeyValuePair<int, long> troopKeyValuePair = troopList[i];
                    displayTroops.Add(new DisplayedTroop
                    {
                        troopId = troopKeyValuePair.Key,
                        level = level,
                        stats = troopStats[troopKeyValuePair.Key].stats[level],
                        amount = (ulong)troopKeyValuePair.Value
                    });
                }
                else
                {
                    break;
                }
            }

            int k = troopCount - displayTroops.Count;
            for (int i = 0; i < k; i++)
            {
                displayTroops.Add(displayTroops[i]);
            }
        }
        return displayTroops;
    }

    /// <summary>
    /// Shows the tent only for joinable activities that have no tent yet and no tent loading. It
    /// also needs at least one static offensive march whose arrival lies strictly before the
    /// current server time.
    /// </summary>
    private void InitializeTent()
    {
        if (activity == null || !activity.AllowJoin || tent != null || tentLoading)
            return;

        bool tentPlayerMarchArrived = false;
        List<March> targetingMarches = Singleton<RealmStore>.Instance.GetMarchesWithTargetActivity(activity.key);
        foreach (March march in targetingMarches)
        {
            if (march.marchType == MarchType.USER_OFFENSIVE_STATIC && march.ArrivalDateTime < Singleton<TimeSyncStore>.Instance.CurrentServerTime)
            {
                tentPlayerMarchArrived = true;
                break;
            }
        }

        if (tentPlayerMarchArrived)
        {
            ShowTent();
        }
    }

    /// <summary>
    /// Loads the tent prefab asynchronously, parents it under this controller at tentPosition,
    /// gives it the activity sorting order and plays the popup on it. tentLoading blocks duplicate
    /// loads until the callback runs.
    /// </summary>
    private void ShowTent()
    {
        if (tent != null || tentLoading)
            return;

        tentLoading = true;
        string tentPrefabName = AssetStore.GetAssetName(AssetChannel.RealmBuilding, "Tent");
        assetStore.GetAssetAsync(this, tentPrefabName, tentPrefab =>
        {
            tentLoading = false;
            tent = SingletonBehaviour<RealmController>.Instance.GetRealmComponent(tentPrefab);
            tent.transform.SetParent(transform);
            tent.transform.localPosition = tentPosition;
            
            tent.GetComponent<SpriteRenderer>().sortingOrder = RealmHelper.GetActivitySortingOrder();
            popup.PerformPopup(new[] { tent.transform });
        });
    }

    /// <summary>
    /// Hands the tent back through ReturnRealmComponent, the counterpart of the GetRealmComponent
    /// call in ShowTent. It also clears the loading flag so a later ShowTent can start again.
    /// </summary>
    private void DestroyTent()
    {
        tentLoading = false;
        if (tent != null)
        {
            SingletonBehaviour<RealmController>.Instance.ReturnRealmComponent(tent);
            tent = null;
        }
    }

    /// <summary>
    /// Shows the fraction of the PVE's hitpoints the defender lost as a floating label. Example:
    /// 150 killed against 1000 hitpoints gives 0.15, shown as a negative percent with two decimals.
    /// The label rises to y = 50 over 2.5 s; after 1 s it fades over the remaining 1.5 s and is
    /// hidden when the fade ends. It is reset first so a repeat starts from zero at full colour.
    /// </summary>
    private void AnimatePveHpLoss()
    {
        WorldPve pve = Singleton<TechTreeStore>.Instance.techTree.pves.GetValueOrDefault(combat.defenderGroupId.Value);
        if (pve != null)
        {
            ResetPveHpLoss();
            RectTransform rectTransform = pveHpLoss.transform as RectTransform;

            // Show
            float hpLoss = combat.processedData.defender.initiator.troopKilledCount / (float)pve.hitpoints;
            pveHpLoss.text = string.Format("-{0:P2}", hpLoss);
            pveHpLoss.gameObject.SetActive(true);

            float duration = 2.5f;
            float fadeDelay = 1.0f;
            Ease yEase = Ease.OutQuart;

            rectTransform.DOAnchorPosY(50f, duration).SetEase(yEase);
            pveHpLoss.DOColor(PVE_HP_LOSS_COMPLETE_COLOR, duration - fadeDelay)
                .SetDelay(fadeDelay)
                .SetEase(yEase)
                .OnComplete(() => { pveHpLoss.gameObject.SetActive(false); });
        }
    }

    /// <summary>
    /// Puts the label back in its starting state: opaque start colour, anchored at zero, hidden.
    /// Used before each animation and in Destroy.
    /// </summary>
    private void ResetPveHpLoss()
    {
        if (pveHpLoss != null)
        {
            pveHpLoss.color = PVE_HP_LOSS_START_COLOR;
            (pveHpLoss.transform as RectTransform).anchoredPosition = Vector2.zero;
            if (pveHpLoss.gameObject != null)
            {
                pveHpLoss.gameObject.SetActive(false);
            }
        }
    }

    #region March Interface
    /// <summary>
    /// Set by the first arrival from a march whose owner matches the activity owner; a won instant
    /// combat waits for it.
    /// </summary>
    private bool offensiveMarchArrived;
    /// <summary>
    /// The arrived march whose characters are hidden once attackers are shown. InitializeCharacters
    /// also starts its march choice from it.
    /// </summary>
    private MarchController arrivedOffensiveMarchController;
    /// <summary>
    /// Makes the one-time deploy in OnCombatUpdate and PlayInstantCombat happen once per combat;
    /// Destroy resets it.
    /// </summary>
    private bool charactersDeployed;
    private bool destroyInvokeScheduled;

    /// <summary>
    /// The first arrival from the activity owner is recorded and triggers a refresh, which can then
    /// deploy or resolve an instant combat. Arrivals from other owners before that are ignored.
    /// Later arrivals fill the offensive lists directly when there are no attacker characters yet;
    /// otherwise they only hide their own characters.
    /// </summary>
    public void OnOffensiveMarchArrived(MarchController marchController)
    {
        if (!offensiveMarchArrived)
        {
            if (marchController.march.ownerUserId == activity.ownerUserId)
            {
                offensiveMarchArrived = true;
                arrivedOffensiveMarchController = marchController;

                RefreshCombat();
            }
        }
        else if (offensiveTroops.Count <= 0 && offensiveDragons.Count <= 0)
        {
            UpdateCharacters(CombatSide.ATTACKER, marchController, offensiveTroops, offensiveDragons, true);
        }
        else
        {
            marchController.SetCharactersActive(false);
        }
    }

    /// <summary>
    /// When the activity owner's march leaves, or the controller has no march, the combat display
    /// ends at once. Any delayed Destroy is cancelled first.
    /// </summary>
    public void OnOffensiveMarchLeft(MarchController marchController)
    {
        if (marchController.march == null || marchController.march.ownerUserId == activity.ownerUserId)
        {
            CancelInvoke("Destroy");
            Destroy();
        }
    }

    /// <summary>
    /// Creates the looting particle effect at the upper tile centre. Later calls do nothing until
    /// Destroy disposes it.
    /// </summary>
    public void OnOffensiveCharacterLooting()
    {
        if (lootingEffect != null)
            return;

        GameObject lootingEffectPrefab = assetStore.GetAsset<GameObject>(this, AssetChannel.MapFx, "LootingEffect");
        GameObject instance = (GameObject) Instantiate(lootingEffectPrefab, Vector3.zero, Quaternion.identity);

        instance.transform.SetParent(transform, false);
        instance.transform.localPosition = RealmLayoutTileController.TILE_UPPER_CENTER;

        lootingEffect = instance.GetComponent<ParticleSystem>();
        lootingEffect.Play();
    }

    /// <summary>
    /// Creates one gore effect midway between the attacker's and target's local positions, flipped
    /// 180 degrees about x. It is hidden when the combat completes and destroyed in Destroy.
    /// </summary>
    public void OnCharacterFighting(Transform attacker, Transform target)
    {
        if (goreEffect != null)
            return;

        GameObject goreEffectPrefab = assetStore.GetAsset<GameObject>(this, AssetChannel.MapFx, "GoreEffect");
        GameObject instance = (GameObject) Instantiate(goreEffectPrefab, Vector3.zero, Quaternion.identity);

        instance.transform.SetParent(transform, false);
        instance.transform.localPosition = (attacker.localPosition + target.localPosition) / 2.0f;
        instance.transform.localRotation = Quaternion.Euler(new Vector3(180.0f, 0.0f, 0.0f));

        goreEffect = instance.GetComponent<ParticleSystem>();
        goreEffect.Play();
    }

    #endregion
}
