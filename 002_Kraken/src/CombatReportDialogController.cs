/*
 * A base dialog for combat, scout and gathering reports. It holds the report objects, works out
 * which side the user fought on, and finds the realm site at the reported spot so the attack and
 * go-to buttons can act on it. UpdateSite first reads RealmStore's cached site; if there is none,
 * it polls the world segment that holds the spot and reads the cache again when the poll succeeds.
 * A press on attack that arrives before the site is known is marked in attackClicked, shown with
 * an activity indicator, and replayed once the lookup completes. OnPop clears all report and site
 * state, and subclasses react to new site data through OnSiteUpdate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class CombatReportDialogController : KrakenDialogController
{
    [Header("AlertDialogPictures")]
    public Sprite EnemyFledDialogPicture;
    public Sprite EnemyShieldedDialogPicture;

    public int userId
    {
        get
        {
            return UserStore.Instance.gameUser.userId;
        }
    }

    public int? groupId
    {
        get
        {
            return GroupStore.Instance.groupId;
        }
    }

    public Notice notice { get; protected set; }
    public ScoutResult scout { get; protected set; }
    public ResourceGathering gathering { get; protected set; }
    public Combat combat { get; protected set; }
    public ProcessedCombatData processedCombatData { get; protected set; }

    protected Site site;
    private Spot _spot;
    private bool siteLoading;
    private bool siteLoaded;
    private bool attackClicked;

    /// <summary>
    /// The site must match both the type and the object id of the reported spot, so another object
    /// now standing at the same coordinates is treated as gone.
    /// </summary>
    protected bool siteValid
    {
        get
        {
            Spot spot = this.spot;
            return site != null && site.siteType == spot.type && site.objectId == spot.id;
        }
    }

    protected bool siteAttackable
    {
        get
        {
            return this.siteValid && !this.site.isShielded;
        }
    }

    /// <summary>
    /// The spot is rebuilt on every read from the first report present, in the order scout, combat,
    /// gathering.
    /// </summary>
    protected Spot spot
    {
        get
        {
            if (scout != null)
            {
                _spot = new Spot(scout);
            }
            else if (combat != null)
            {
                _spot = new Spot(combat);
            }
            else
            {
                _spot = new Spot(gathering);
            }
            return _spot;
        }
    }

    protected bool IsAttacker
    {
        get
        {
            // False whenever there is no combat report.
            return combat != null ? processedCombatData.userSide == CombatSide.ATTACKER : false;
        }
    }

    protected bool IsSuccess
    {
        get
        {
            // True when the user's side won. For example, a defender (IsAttacker false) whose
            // attacker failed (attackerSuccess false) compares false == false and gets true.
            return combat != null ? IsAttacker == combat.attackerSuccess : false;
        }
    }

    protected bool ShowEnemyStats
    {
        get
        {
            // Enemy stats need a combat, at least one surviving user troop, and not an attack by
            // the user that ended in a PVP shield or teleport result.
            return combat != null && UserCollection.all.troopSurvivedCount > 0 && !(IsAttacker && (combat.result == CombatResult.PVP_SHIELD || combat.result == CombatResult.PVP_TELEPORT));
        }
    }

    protected CombatSideCollection UserCollection
    {
        get
        {
            // Null without a combat; otherwise the side the user fought on, with EnemyCollection
            // returning the other side.
            return combat != null ? (IsAttacker ? processedCombatData.attacker : processedCombatData.defender) : null;
        }
    }

    protected CombatSideCollection EnemyCollection
    {
        get
        {
            return combat != null ? (IsAttacker ? processedCombatData.defender : processedCombatData.attacker) : null;
        }
    }

    protected void SetUpSite()
    {
        siteLoading = false;
        siteLoaded = false;
        // Any indicator still running from an earlier pending click is stopped before the flags
        // are reset and a new lookup starts.
        if (attackClicked) ActivityIndicatorController.StopActivityIndicator(gameObject);
        attackClicked = false;
        UpdateSite();
    }

    virtual protected void OnSiteUpdate()
    {

    }

    public override void OnPop()
    {
        if(notice != null)
        {
            // The notice id is recorded as the last one closed before the reference is cleared.
            NoticeStore.Instance.SetLastClosedId(notice.id);
            notice = null;
        }
        scout = null;
        gathering = null;
        combat = null;
        processedCombatData = null;
        site = null;
        siteLoaded = false;
        siteLoading = false;
        if (attackClicked) ActivityIndicatorController.StopActivityIndicator(gameObject);
        attackClicked = false;
        base.OnPop();
    }

    public virtual void OnShareButtonClicked()
    {
    }

    public void OnGotoButtonClicked()
    {
        // This runs on the shared CoroutineRunner rather than on this dialog, so it does not
        // depend on this object staying active while it hides all screens.
        SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(new CoroutineFunction(GotoAndShowDialog), null);
    }

    public void OnAttackButtonClicked()
    {
        // If a lookup is already in flight, UpdateSite returns at once, and that poll's callback
        // replays this click.
        if(!siteLoaded)
        {
            JALMELIO.Utility.Logging.LogError("OnAttackButtonClicked: site not loaded yet");
            ActivityIndicatorController.StartActivityIndicator(gameObject);
            attackClicked = true;
            UpdateSite();
        }
        else
        {
            // Once loaded, a site that no longer matches the spot is passed as null, which brings
            // up the "fled" alert.
            if(this.siteValid)
            {
                this.OnAttackButtonClicked(this.site);
            }
            else
            {
                this.OnAttackButtonClicked(null);
            }
            if (attackClicked) ActivityIndicatorController.StopActivityIndicator(gameObject);
            attackClicked = false;
        }
    }

    private void UpdateSite()
    {
        // This guard keeps a single world poll in flight at a time.
        if (siteLoading) return;
        Spot spot = this.spot;
        this.site = RealmStore.Instance.GetSiteAt(spot.x, spot.y);

        if(this.site != null)
        {
            this.siteLoaded = true;
            OnSiteUpdate();
            // Calling back into the public click handler now takes its loaded branch, which acts
            // on the site and stops the indicator.
            if (attackClicked) OnAttackButtonClicked();
        }
        else
        {
            siteLoading = true;
            // Only the segment that contains the spot is polled.
            int segmentId = RealmStore.Instance.CurrentWorld.GetSegmentId(spot.x, spot.y);
            WorldManager.PollWorldStateBySegments(
                new List<int>() {segmentId },
                false,
                (data) =>
                {
                    // The site may still be null after the poll; siteLoaded is set anyway, so a
                    // replayed click shows the "fled" alert.
                    this.site = RealmStore.Instance.GetSiteAt(spot.x, spot.y);
                    OnSiteUpdate();
                    siteLoading = false;
                    siteLoaded = true;
                    if (attackClicked) OnAttackButtonClicked();
                },
                KrakenUtility.GetDefaultFailureCallback(
                    null, 
                    (data, message) =>
                    {
                        JALMELIO.Utility.Logging.LogError("Error when polling world state: " + message);
                        // On failure the pending click and its spinner are dropped, so a later
                        // press starts a new poll.
                        this.siteLoading = false;
                        if (attackClicked) ActivityIndicatorController.StopActivityIndicator(gameObject);
                        attackClicked = false;
                    }
                )
            );
        }
    }

    private IEnumerator GotoAndShowDialog()
    {
        // The spot, site and load flag are copied when the coroutine starts, so later changes to
        // the dialog's fields, such as OnPop clearing them, do not affect this navigation.
        Spot spot = this.spot;
        Site site = this.site;
        bool siteLoaded = this.siteLoaded;

        NavigationController nav = NavigationController.Instance;

        Coroutine navigationCoroutine = nav.NavigateToRealm();
        // Navigation goes on only if a switch to the realm started or the realm view is already
        // showing; otherwise the coroutine ends without doing anything.
        if (navigationCoroutine != null || nav.inRealmView)
        {
            if (navigationCoroutine != null)
            {
                yield return navigationCoroutine;
            }

            yield return new WaitForEndOfFrame();
            nav.realmCameraController.CenterAt(spot.x, spot.y, RealmHelper.OBJECT_ONSCREEN_OFFSET);

            KrakenScreenController.Instance.HideAll();
            
            // If the site lookup had not finished, the camera is centered but no menu opens.
            if(!siteLoaded)
            {
                yield break;
            }

            // Two more frames pass before the realm menu opens.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            RealmController realmController = RealmController.Instance;
            KrakenScreenController krakenScreenController = KrakenScreenController.Instance;
            if(site != null)
            {
                KrakenScreenController.Instance.ShowRealmMenu(site);
            }
            else
            {
                // With no site, the fallback is the menu for the tile at the spot; nothing opens
                // if there is no tile controller.
                RealmLayoutTileController tile = realmController.layoutController.GetTileController(spot.x, spot.y);
                if(tile != null)
                {
                    KrakenScreenController.Instance.ShowRealmMenu(tile);
                }
            }
        }
    }

    /// <summary>
    /// The checks run in order: a null site shows the fled alert, a shielded site shows the
    /// shielded alert, and only then does march setup open, and only if both hero and pre-march
    /// checks pass.
    /// </summary>
    private void OnAttackButtonClicked(Site site)
    {
        if(site == null)
        {
            KrakenScreenController.Instance.ShowAlertModal(
                "The Enemy Has Fled!",
                "Bah! The enemy ran away.\nHunt those cowards down! Or don't... doesn't matter to me. I'm hungry.",
                EnemyFledDialogPicture
            );
        }
        else if (site.isShielded)
        {
            KrakenScreenController.Instance.ShowAlertModal(
                "The Enemy Is Shielded!",
                "You cannot attack a shielded target. You’ll have to try again later.",
                EnemyShieldedDialogPicture
            );
        }
        else if (KrakenUtility.CheckMarchHero() && KrakenUtility.PreMarchCheck())
        {
            KrakenScreenController.Instance.ShowDialog<SetupMarchDialogController>(
                SetupMarchDialogController.Mode.SITE,
                site,
                MarchType.USER_OFFENSIVE_STATIC
            );
        }
    }
}
