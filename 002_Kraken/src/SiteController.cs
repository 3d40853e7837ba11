/*
 * Drives one map site (a city, resource node, PVE camp or wonder) from its data in RealmStore.
 * Setup observes the site's key, and each change flows through OnSiteUpdate into UpdateModel,
 * which compares the old and new site to decide what to refresh. Teleports run as a
 * disappear/appear animation pair, and the steps between them are chained with Unity Invoke
 * timers. PVE sites also hold defending characters, spawned or cleared from combat activity state,
 * which can be handed to and taken back from combat. Destroy undoes every registration and timer
 * before the object returns to its pool.
 */
using JALMELIO.Extension;
using JALMELIO.Observation;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class SiteController : PoolableObject, IClickListener
{
    public static readonly float DEFENDER_RESPAWN_THRESHOLD = 2.5f;
    /// <summary>
    /// Seconds after a teleport's expiry during which a removed site still plays its disappear
    /// animation instead of vanishing at once.
    /// </summary>
    public static readonly double TELEPORT_MAX_DURATION = 10;

    public SpriteRenderer buildingSprite;
    public GameObject buildingPivot;
    public Transform UIPivot;

    public RealmTitanController titan { get; private set; }
    public RealmWonderController wonder { get; private set; }
    public Site site { get; private set; }

    public Transform stateContainer;
    public GameObject damageState;
    public GameObject shieldState;
    public GameObject teleportState;

    public ParticleSystem teleportParticleSystem;

    public Transform characterContainer;
    public Transform titanContainer;
    public Transform wonderContainer;
    public readonly List<RealmDragonController> defensiveDragons = new List<RealmDragonController>();
    public readonly List<RealmCharacterController> defensiveTroops = new List<RealmCharacterController>();

    /// <summary>
    /// Spawn angles are computed once per instance; NextCharacterAngle wraps by count, so with 4
    /// angles and 5 troops it returns angle index 1.
    /// </summary>
    public readonly float[] SpawnAngles = RealmHelper.CalculateCharacterAngles(RealmHelper.CHARACTER_COUNT);
    public float NextCharacterAngle { get { return SpawnAngles[defensiveTroops.Count % SpawnAngles.Length]; } }

    /// <summary>
    /// False from creation or Destroy until the first UpdateModel, so the spawn appear check runs
    /// only once per use of this object.
    /// </summary>
    private bool isSpawned;

    private Animator buildingAnimator;
    /// <summary>
    /// True from the start of either teleport animation until ClearTeleportState; while it is set,
    /// UpdateLocation is deferred to the end of the disappear animation.
    /// </summary>
    private bool isTeleporting;

    private AudioEmitter audioEmitter;

    private AssetStore assetStore { get { return AssetStore.Instance; } }

    // Setup (MonoBehaviour)

    private void Start()
    {
        audioEmitter = GetComponent<AudioEmitter>();
    }

    // Object Lifecycle

    private void UpdateModel(Site site)
    {
        // The previous site is kept so that every decision below compares old against new; on the
        // first call oldSite is null and everything is refreshed.
        Site oldSite = this.site;
        this.site = site;

        if (buildingAnimator == null) buildingAnimator = buildingPivot.GetComponent<Animator>();

        // Clear if new object
        if (oldSite != null)
        {
            // A different object type or id means this pooled controller now shows another object,
            // so the previous object's timers, characters, wonder and teleport effects are
            // dropped.
            if (oldSite.objectType != site.objectType || oldSite.objectId != site.objectId)
            {
                CancelInvoke("UpdateState");

                ClearCharacters();
                ClearWonder();
                if (isTeleporting) ClearTeleportState();
            }
        }

        // A user city that changes coordinates animates out first; OnFinishTeleportDisappear then
        // moves it and plays the appear animation.
        if (oldSite != null && (oldSite.x != site.x || oldSite.y != site.y) && site.siteType == SiteType.USER_CITY)
        {
            // Use disappear animation if teleport during gameplay
            StartTeleportDisappear();
        }
        else if (!isTeleporting)
        {
            UpdateLocation();
        }

        // Use appear animation if newly spawned
        if (!isSpawned && site.siteType == SiteType.USER_CITY)
        {
            // To avoid users from seeing appear animation when shifting from #0 to #1.
            if (site.state == (int)SiteState.TELEPORTING && site.stateExpiryTime != null)
            {
                // Appear plays only when the teleport expiry lies within 5 seconds of server time
                // in either direction. For expiry 100 and now 103 the duration is 3, so it plays;
                // at now 110 it does not.
                double currentTimeStamp = KrakenUtility.DatetimeToTimestamp(Singleton<TimeSyncStore>.Instance.CurrentServerTime);
                double duration = Math.Abs(currentTimeStamp - (int)site.stateExpiryTime);

                if (duration < 5f)
                {
                    bool isCasting = false;
                    Dictionary<RealmKey, March> marchesFrom = Singleton<RealmStore>.Instance.marchesBySource.GetValueOrDefault(site.key);

                    if (marchesFrom != null)
                    {
                        foreach (March leavingMarch in marchesFrom.Values)
                        {
                            if (leavingMarch != null && leavingMarch.marchType == MarchType.USER_CASTING)
                            {
                                ulong? effectId = leavingMarch.size;

                                // A USER_CASTING march leaving from this site's own coordinates
                                // with this size value suppresses the appear animation.
                                if (effectId != null && effectId == 1901000001 && leavingMarch.sourceX == site.x && leavingMarch.sourceY == site.y)
                                {
                                    isCasting = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (!isCasting) StartTeleportAppear();
                }
            }
        }

        isSpawned = true;

        // Update elements
        if (oldSite == null || ((site.siteType == SiteType.USER_CITY || site.siteType == SiteType.RESOURCE_NODE) && site.level != oldSite.level))
        {
            UpdateBuilding();
        }
        if (oldSite == null || site.state != oldSite.state || site.stateExpiryTime != oldSite.stateExpiryTime)
        {
            UpdateState();
        }

        // Update activity location object
        Singleton<RealmStore>.Instance.activities.Observe(OnActivityUpdate);
        OnActivityUpdate();
    }

    private static string CreateSiteName(Site site)
    {
        // Builds "Site <type> <objectId> <name>".
        StringBuilder stringBuilder = new StringBuilder(32);

        stringBuilder.Append("Site ");
        stringBuilder.Append(site.siteType.ToStringCached());
        stringBuilder.Append(" ");
        stringBuilder.Append(site.objectId);
        stringBuilder.Append(" ");
        stringBuilder.Append(site.name);

        return stringBuilder.ToString();
    }

    // Data Access

    public void Setup(Site site)
    {
        // Observation is registered before the first model update, so later changes to this key
        // reach OnSiteUpdate.
        Singleton<RealmStore>.Instance.sites.ObserveKey(site.key, OnSiteUpdate);

        UpdateModel(site);
    }

    public void Deactivate(bool force)
    {
        // HACK: Bypass direct removal flow from polling
        if (force)
        {
            Destroy();
            return;
        }

        // Check if teleporting, and leave if so (bypass if user)
        Site lastSite = Singleton<RealmStore>.Instance.lastSites.GetValueOrDefault(site.key);

        if (lastSite != null && lastSite.state != null && lastSite.state == (int)SiteState.TELEPORTING && lastSite.stateExpiryTime != null)
        {
            double expiry = Singleton<TimeSyncStore>.Instance.TimeRemained((int)lastSite.stateExpiryTime).TotalSeconds;

            // Only a teleport that expired less than TELEPORT_MAX_DURATION seconds ago animates
            // out: an expiry of -3 plays the disappear animation, while -12 falls through to the
            // ownership check.
            if (expiry < 0 && expiry > -TELEPORT_MAX_DURATION)
            {
                StartTeleportDisappear(true);
            }
            else
            {
                int? site_ownerUserId = site.ownerUserId;
                int? gameUser_userId = UserStore.Instance.gameUser.userId;
                // The current user's own site is kept; any site with a null owner or another owner
                // is destroyed.
                if (!(site_ownerUserId == gameUser_userId && site_ownerUserId != null))
                {
                    Destroy();
                }
            }
        }
        else
        {
            int? site_ownerUserId = site.ownerUserId;
            int? gameUser_userId = UserStore.Instance.gameUser.userId;
            if (!(site_ownerUserId == gameUser_userId && site_ownerUserId != null))
            {
                Destroy();
            }
        }
    }

    // IObserver

    public void OnSiteUpdate(Site oldValue, Site newValue)
    {
        // Updates that arrive while the store is paused are dropped.
        if (Singleton<RealmStore>.Instance.Paused) return;

        // A null new value means the site was removed: observation stops and its tile is marked
        // free before the removal style is chosen.
        if (newValue == null)
        {
            RealmKey siteObjectKey = site.key;

            Singleton<RealmStore>.Instance.sites.RemoveObservationOnKey(siteObjectKey, OnSiteUpdate);

            SingletonBehaviour<RealmController>.Instance.propLayoutController.SetTileOccupied(site.x, site.y, false);

            Site lastSite = Singleton<RealmStore>.Instance.lastSites.GetValueOrDefault(site.key);

            if (lastSite != null && lastSite.state != null && lastSite.state == (int)SiteState.TELEPORTING && lastSite.stateExpiryTime != null)
            {
                double expiry = Singleton<TimeSyncStore>.Instance.TimeRemained((int)lastSite.stateExpiryTime).TotalSeconds;

                if (expiry < 0 && expiry > -TELEPORT_MAX_DURATION)
                {
                    StartTeleportDisappear(true);
                }
                else
                {
                    Destroy();
                }
            }
            else
            {
                // Falls back to the current site when no last snapshot exists.
                if (lastSite == null) lastSite = site;
                if (lastSite == null || lastSite.siteType != SiteType.WORLD_PVE)
                {
                    Destroy();
                }
                else
                {
                    bool hasCombat = false;
                    var activityControllersByType = SingletonBehaviour<RealmController>.Instance.activityControllersBySite.GetValueOrNull(siteObjectKey);

                    if (activityControllersByType != null)
                    {
                        foreach (var activityController in activityControllersByType.Values)
                        {
                            // Any CombatActivityController among the site's activity controllers
                            // counts as combat.
                            var combatActivityController = activityController as CombatActivityController;
                            if (combatActivityController == null) continue;
                            hasCombat = true;
                        }
                    }

                    // Paused is already false at this point, so this reduces to whether the paused
                    // value just changed.
                    bool isPausedTransition = !Singleton<RealmStore>.Instance.Paused && Singleton<RealmStore>.Instance.PausedValueChanged;

                    // A removed PVE site stays on the map while combat is running on it, unless
                    // the store has just left a pause.
                    if (!hasCombat || isPausedTransition) Destroy();
                }
            }
        }
        else
        {
            UpdateModel(newValue);
        }
    }

    public void OnActivityUpdate()
    {
        if (Singleton<RealmStore>.Instance.Paused) return;

        // Only PVE sites with a level have defenders; the level is used later to look up their
        // data.
        if (site != null && site.siteType == SiteType.WORLD_PVE && site.level != null)
        {
            // starting stays true only while no combat on this site has started. ending stays true
            // only while no combat controller is ending. empty stays true when no combat
            // controller exists at all.
            bool starting = true;
            bool ending = true;
            bool empty = true;

            var activitiesByType = Singleton<RealmStore>.Instance.activitiesBySite.GetValueOrNull(site.key);

            if (activitiesByType != null)
            {
                foreach (var activity in activitiesByType.Values)
                {
                    if (activity.activityType != ActivityType.COMBAT) continue;
                    if (activity.IsStarted) starting = false;
                }
            }

            var activityControllersByType = SingletonBehaviour<RealmController>.Instance.activityControllersBySite.GetValueOrNull(site.key);

            if (activityControllersByType != null)
            {
                foreach (var activityController in activityControllersByType.Values)
                {
                    if (activityController.activity.activityType != ActivityType.COMBAT) continue;
                    if (activityController.IsActivityEnding) ending = false;
                    else if (activityController.activity.IsStarted) starting = false;
                    empty = false;
                }
            }

            // Missing defenders are refilled only before combat starts: at once if no combat is
            // ending, or after the win completion delay plus 2 seconds if one is.
            if (defensiveTroops.Count < RealmHelper.CHARACTER_COUNT && starting)
            {
                // Handle delayed spawning
                if (ending)
                {
                    UpdatePveCharacters(true);
                }
                else
                {
                    // Invoke by name cannot pass arguments, so this reaches the parameterless
                    // overload and the spawn is not immediate.
                    Invoke("UpdatePveCharacters", CombatActivityController.COMBAT_COMPLETION_DELAY_WIN + 2);
                }
            }

            // With no combat controller left, the defenders' circles are reset to neutral.
            if (empty) OnUntargetedInCombat();

            // Spawn elite
            if (site.pve != null && site.pve.isElite)
            {
                SpawnElite();
            }
            else
            {
                ClearElite();
            }
        }
    }

    // Teleports / Move

    public void StartTeleportDisappear(bool destroy = false)
    {
        isTeleporting = true;

        teleportState.SetActive(true);
        teleportParticleSystem.gameObject.SetActive(true);
        // The particles are cleared before playing so that no leftover particles from an earlier
        // run remain.
        teleportParticleSystem.Clear();
        teleportParticleSystem.Play();
        buildingAnimator.SetTrigger("TriggerDisappear");

        if (destroy)
        {
            // Cancelling first means that repeated calls leave only one pending finish callback.
            CancelInvoke("OnFinishTeleportDisappearDestroy");
            // The finish step is timed to the particle system's duration, so the object is
            // destroyed only after the effect completes.
            Invoke("OnFinishTeleportDisappearDestroy", teleportParticleSystem.duration);
        }
        else
        {
            CancelInvoke("OnFinishTeleportDisappear");
            Invoke("OnFinishTeleportDisappear", teleportParticleSystem.duration);
        }

        if (audioEmitter != null)
        {
            int? site_ownerUserId = site.ownerUserId;
            int? gameUser_userId = UserStore.Instance.gameUser.userId;

            // Both ids must match and be non-null for the "own" sound; a null owner plays the
            // "other" sound.
            if (site_ownerUserId == gameUser_userId && site_ownerUserId != null)
            {
                audioEmitter.PlayEvent("animation.realm.teleport.disappear.own");
            }
            else
            {
                audioEmitter.PlayEvent("animation.realm.teleport.disappear.other");
            }
        }
    }

    private void OnFinishTeleportDisappear()
    {
        // The site can be null here if the controller was destroyed before this timer fired.
        if (site != null)
        {
            teleportParticleSystem.Clear();

            // Moves the building to its new coordinates while it is hidden, then plays the appear
            // animation there.
            UpdateLocation();
            StartTeleportAppear();
        }
    }

    private void OnFinishTeleportDisappearDestroy()
    {
        ClearTeleportState();
        Destroy();
    }

    public void StartTeleportAppear()
    {
        isTeleporting = true;

        teleportState.SetActive(true);
        teleportParticleSystem.gameObject.SetActive(true);
        teleportParticleSystem.Clear();
        teleportParticleSystem.Play();
        buildingAnimator.SetTrigger("TriggerAppear");
        CancelInvoke("OnFinishTeleportAppear");
        Invoke("OnFinishTeleportAppear", teleportParticleSystem.duration);

        if (audioEmitter != null)
        {
            int? site_ownerUserId = site.ownerUserId;
            int? gameUser_userId = UserStore.Instance.gameUser.userId;

            if (site_ownerUserId == gameUser_userId && site_ownerUserId != null)
            {
                audioEmitter.PlayEvent("animation.realm.teleport.appear.own");
            }
            else
            {
                audioEmitter.PlayEvent("animation.realm.teleport.appear.other");
            }
        }

        // Refreshes the site's canvas in RealmController for the site's data.
        SingletonBehaviour<RealmController>.Instance.UpdateSiteCanvas(site);
    }

    private void OnFinishTeleportAppear()
    {
        ClearTeleportState();
    }

    private void ClearTeleportState()
    {
        isTeleporting = false;

        teleportParticleSystem.gameObject.SetActive(false);
        teleportParticleSystem.Clear();
        teleportState.gameObject.SetActive(false);
        // Restores the building pivot's scale to one.
        buildingPivot.transform.localScale = Vector3.one;

        buildingAnimator.SetTrigger("TriggerIdle");
        // All three pending teleport callbacks are cancelled, so an interrupted teleport cannot
        // finish later on a reused object.
        CancelInvoke("OnFinishTeleportAppear");
        CancelInvoke("OnFinishTeleportDisappear");
        CancelInvoke("OnFinishTeleportDisappearDestroy");
    }

    // State

    private void UpdateLocation()
    {
        // Centers the object in its tile: site.x 3 gives 3.5 tile sizes.
        float x = RealmLayoutTileController.TILE_SIZE * (site.x + 0.5f);
        float y = RealmLayoutTileController.TILE_SIZE * (site.y + 0.5f);

        transform.localPosition = new Vector3(x, y, 0);
    }

    private void UpdateBuilding()
    {
        // A null or zero level is treated as level 1 when the asset name is built.
        int level = site.level.GetValueOrDefault() != 0 ? site.level.Value : 1;

        string assetName = AssetStore.Instance.GetAssetName(AssetChannel.RealmBuilding, (int)site.siteType, level);

        if (!string.IsNullOrEmpty(assetName))
        {
            // A wonder loads a prefab under wonderContainer; any other site loads only a building
            // sprite.
            if (site.wonder != null)
            {
                assetStore.GetAssetAsync<RealmWonderController>(this, assetName, (RealmWonderController prefab) =>
                {
                    wonder = Instantiate(prefab);
                    wonder.transform.SetParent(wonderContainer, false);

                    // After the wonder exists, every visible tile is set up again, so tiles
                    // covered by this site get their sprites recomputed.
                    SingletonBehaviour<RealmController>.Instance.layoutController.UpdateTiles(true);
                });
            }
            else
            {
                AssetStore.Instance.GetAssetAsync<Sprite>(this, assetName, delegate (Sprite sprite)
                {
                    buildingSprite.sprite = sprite;
                });
            }
        }

        // Update sorting order of building in layered renderer group
        GetComponent<LayeredRendererGroup>().sortingOrder = RealmHelper.GetObjectBaseSortingOrder();
    }

    private void UpdateState()
    {
        if (site == null) { return; }

        // ActiveState is the state that is effective now; null means no state is shown.
        int? state = site.ActiveState;

        shieldState.SetActive(state == (int)SiteState.SHIELD);
        damageState.SetActive(state == (int)SiteState.DAMAGE);

        // Schedules itself for the expiry moment, rounded up to whole seconds: a delay of 4.2
        // gives 5. Any earlier pending run is cancelled so only one timer remains.
        if (state != null && site.stateExpiryTime != null)
        {
            CancelInvoke("UpdateState");

            DateTime timeStamp = KrakenUtility.TimestampToDateTime((int)site.stateExpiryTime);
            float delay = (float)(timeStamp - Singleton<TimeSyncStore>.Instance.CurrentServerTime).TotalSeconds;
            Invoke("UpdateState", Mathf.Ceil(delay));
        }
        // The idle trigger is skipped during a teleport so that it does not cut off the teleport
        // animation.
        if (state == null && !isTeleporting)
        {
            buildingAnimator.SetTrigger("TriggerIdle");
        }

        // HACK: Hide non-essentials if targeted
        if (site != null && site.siteType == SiteType.WORLD_PVE && defensiveTroops.Count > 0)
        {
            // A PVE site under damage or shield removes its defenders, which also cancels any
            // delayed respawn.
            if (state == (int)SiteState.DAMAGE || state == (int)SiteState.SHIELD)
            {
                ClearCharacters();
            }
        }
    }

    /// <summary>
    /// Parameterless entry point for Invoke, which calls UpdatePveCharacters with immediate set to
    /// false.
    /// </summary>
    private void UpdatePveCharacters() { UpdatePveCharacters(false); }

    private void UpdatePveCharacters(bool immediate)
    {
        if (defensiveTroops.Count >= RealmHelper.CHARACTER_COUNT) return;

        TechTreeDictionary<int, WorldPve> pveTechTree = Singleton<TechTreeStore>.Instance.techTree.pves;
        // The PVE entry is looked up by the site's level; missing or elite entries spawn no
        // troops, because elites are shown by SpawnElite instead.
        WorldPve pveData = pveTechTree.GetValueOrDefault((int)site.level);

        if (pveData == null || pveData.isElite) return;

        int level = 1;
        DisplayedTroop stats = new DisplayedTroop()
        {
            troopId = pveData.displayedTroopId,
            level = level,
            stats = Singleton<TechTreeStore>.Instance.techTree.troops[pveData.displayedTroopId].stats[level],
            amount = site.size.Value
        };

        // Fills only the missing slots: with 2 defenders out of CHARACTER_COUNT 4, two troops are
        // created.
        int amount = RealmHelper.CHARACTER_COUNT - defensiveTroops.Count;

        for (int i = 0; i < amount; i++)
        {
            // The angle is read before the troop is added, so each new troop takes the slot at the
            // current count.
            float angle = NextCharacterAngle;

            RealmTroopController character = SingletonBehaviour<RealmController>.Instance.InstantiateRealmTroop();
            character.Setup(gameObject, RealmCharacterType.Troop, CombatSide.NONE, new object[] { stats });
            character.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.SITE);

            defensiveTroops.Add(character);
            character.transform.SetParent(characterContainer, true);

            Vector2 position = RealmHelper.CalculateCharacterPosition(RealmLayoutTileController.TILE_UPPER_CENTER, RealmLayoutTileController.TILE_LOWER_CENTER, angle, RealmHelper.PVE_CHARACTER_DISTANCE_MULTIPLIER, true);

            // Immediate troops appear at their final spot; the others start at the tile's upper
            // center and move out through Spawn.
            if (immediate)
            {
                character.OnSpawned(position);
            }
            else
            {
                character.transform.localPosition = RealmLayoutTileController.TILE_UPPER_CENTER;
                character.Spawn(position);
            }
        }
    }

    private void ClearCharacters()
    {
        // Cancels any delayed spawn so that cleared defenders are not brought back by a pending
        // timer.
        CancelInvoke("UpdatePveCharacters");

        foreach (var defensive in defensiveTroops)
        {
            defensive.Destroy();
        }
        defensiveTroops.Clear();

        foreach (var defensive in defensiveDragons)
        {
            defensive.Destroy();
        }
        defensiveDragons.Clear();

        ClearElite();
    }

    private void ClearElite()
    {
        if (titan != null)
        {
            Destroy(titan.gameObject);
            titan = null;
        }
    }

    private void ClearWonder()
    {
        if (wonder != null)
        {
            Destroy(wonder.gameObject);
            wonder = null;
        }
    }

    private void SpawnElite()
    {
        // Requests the titan asset only when none is shown yet.
        if (titan == null && site.pve != null)
        {
            string assetName = AssetStore.GetAssetName(AssetChannel.RealmTroop, site.pve.displayedAsset, null, null);

            assetStore.GetAssetAsync<RealmTitanController>(this, assetName, delegate (RealmTitanController prefab)
            {
                // Replaces any titan that was set before this callback ran, so only one is kept.
                if (titan != null) Destroy(titan.gameObject);
                titan = Instantiate(prefab);

                titan.transform.SetParent(titanContainer);
                titan.transform.SetToIndentity();
            });
        }
    }

    public override bool Destroy()
    {
        // Reset so that the next use of this pooled object can play the appear animation again.
        isSpawned = false;

        if (site != null)
        {
            RealmKey siteObjectKey = site.key;
            Singleton<RealmStore>.Instance.sites.RemoveObservationOnKey(siteObjectKey, OnSiteUpdate);
            // The site reference is released only after it has been used to unregister, because
            // these calls need its key.
            SingletonBehaviour<RealmController>.Instance.RemoveSiteController(siteObjectKey);
            site = null;
        }

        // If invalid, remove observations
        Singleton<RealmStore>.Instance.activities.RemoveObservation(OnActivityUpdate);

        // Cancel updates
        CancelInvoke("UpdateState");

        // Clear site
        assetStore.ClearQueriedAssets(this);
        buildingSprite.sprite = null;

        // Hides every state indicator, so none of them is still showing when the object is reused.
        foreach (Transform child in stateContainer)
        {
            child.gameObject.SetActive(false);
        }

        ClearCharacters();
        ClearWonder();
        if (isTeleporting) ClearTeleportState();

        return base.Destroy();
    }

    // Interactions

    public bool OnClick()
    {
        if (site != null)
        {
            // Switches to the realm view, centers the camera on the site, and only then opens its
            // menu; returns true to report that the click was handled.
            SingletonBehaviour<NavigationController>.Instance.NavigateToRealm(null, () =>
            {
                SingletonBehaviour<NavigationController>.Instance.realmCameraController.CenterAt(site, RealmHelper.OBJECT_ONSCREEN_OFFSET, true, null, () =>
                {
                    KrakenScreenController.Instance.ShowRealmMenu(site, false);
                });
            });
            return true;
        }

        return false;
    }

    public void OnTargetedInCombat()
    {
        foreach (RealmTroopController defender in defensiveTroops)
        {
            defender.SetCircleColor(RealmHelper.OwnerColorType.ENEMY);
        }

        foreach (var defender in defensiveDragons)
        {
            defender.SetCircleColor(RealmHelper.OwnerColorType.ENEMY);
        }
    }

    public void OnUntargetedInCombat()
    {
        foreach (RealmTroopController defender in defensiveTroops)
        {
            defender.SetCircleColor(RealmHelper.OwnerColorType.NONE);
        }

        foreach (var defender in defensiveDragons)
        {
            defender.SetCircleColor(RealmHelper.OwnerColorType.NONE);
        }
    }

    /// <summary>
    /// Ownership passes to the combat activity, and both lists are emptied so that later clears or
    /// Destroy here do not remove those characters.
    /// </summary>
    public List<RealmCharacterController> HandoffCharacters(CombatActivityController combatActivity)
    {
        List<RealmCharacterController> characters = new List<RealmCharacterController>();

        foreach (RealmTroopController defender in defensiveTroops)
        {
            defender.HandoffTo(combatActivity.gameObject);
            characters.Add(defender);
        }
        defensiveTroops.Clear();

        foreach (var defender in defensiveDragons)
        {
            defender.HandoffTo(combatActivity.gameObject);
            characters.Add(defender);
        }
        defensiveDragons.Clear();

        return characters;
    }

    /// <summary>
    /// Takes back a troop or dragon only while its list has fewer than CHARACTER_COUNT entries;
    /// returns false when the list is full or the character is another type.
    /// </summary>
    public bool TakeOverCharacter(RealmCharacterController character)
    {
        bool success = false;

        if (character as RealmTroopController != null)
        {
            RealmTroopController troop = character as RealmTroopController;

            if (defensiveTroops.Count < RealmHelper.CHARACTER_COUNT)
            {
                troop.HandoffTo(gameObject);
                defensiveTroops.Add(troop);
                success = true;
            }
        }
        else if (character as RealmDragonController != null)
        {
            RealmDragonController dragon = character as RealmDragonController;

            if (defensiveDragons.Count < RealmHelper.CHARACTER_COUNT)
            {
                dragon.HandoffTo(gameObject);
                defensiveDragons.Add(dragon);
                success = true;
            }
        }

        return success;
    }
}
