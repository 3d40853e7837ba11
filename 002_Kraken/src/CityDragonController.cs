/*
 * Drives one dragon in the city view. It extends Actor with a breath particle effect created under
 * the animator in Awake and an optional area effect created under a ground transform on request,
 * and it plays or stops both through a wrapper when one exists. OnUserHeroUpdate copies hero data
 * into the public fields and sends a PlayMaker event that chooses wander, attack or leave. The FSM
 * actions then read fields such as targetLandId, combatIndex and combatAltitude. Wander and
 * standby transitions are reported back to the CityDragonsController manager when one is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class CityDragonController : Actor
{
    public GameObject breathParticlesPrefab;
    private ParticleSystem breathParticleSystem;
    private ParticleSystemWrapper breathParticleSystemWrapper;

    public GameObject aoeParticlesPrefab;
    private ParticleSystem aoeParticleSystem;
    private ParticleSystemWrapper aoeParticleSystemWrapper;

    [HideInInspector]
    public int dragonTypeId;

    [HideInInspector]
    public CityDragonsController manager;
    [HideInInspector]
    public List<Vector3> waypoints;

    [HideInInspector]
    public int combatIndex;
    [HideInInspector]
    public Transform aoeTarget;

    [HideInInspector]
    public float combatAltitude;
    [HideInInspector]
    public float flightAltitude;

    [HideInInspector]
    public bool isHome;
    
    [HideInInspector]
    public int targetLandId;

    [HideInInspector]
    public bool isAttackingLandPVE;

    [HideInInspector]
    public int flightLayer = -1;

    protected override void Awake()
    {
        base.Awake();

        // Both altitudes start at 1.5; CityDragonGoToTargetBehaviour uses the negated
        // combatAltitude as the z of its target point.
        combatAltitude = 1.5f;
        flightAltitude = 1.5f;

        // The breath effect sits 0.45 units above the animator's origin; animator must be assigned
        // before Awake, since its transform is read here.
        LoadParticleSystem(breathParticlesPrefab, animator.transform, new Vector3(0, 0.45f, 0), out breathParticleSystem, out breathParticleSystemWrapper);

        // The breath effect is a child of the animator object, so this rotation turns the effect
        // as well.
        animator.transform.localRotation = Quaternion.Euler(new Vector3(0, 90f, -90f));

    }

    /// <summary>
    /// Each call instantiates a fresh area effect and replaces the stored references to any
    /// previous one.
    /// </summary>
    public void LoadTargetParticles(Transform groundTransform)
    {
        LoadParticleSystem(aoeParticlesPrefab, groundTransform, Vector3.zero, out aoeParticleSystem, out aoeParticleSystemWrapper);
    }

    public void UnloadTargetParticles()
    {
        if (aoeParticleSystem != null)
        {
            // Detached before Destroy because Destroy takes effect only at the end of the frame;
            // until then the ground transform would still have it as a child.
            aoeParticleSystem.transform.SetParent(null);
            Destroy(aoeParticleSystem.gameObject);
            aoeParticleSystem = null;
            aoeParticleSystemWrapper = null;
        }
    }

    private static void LoadParticleSystem(GameObject prefab, Transform parent, Vector3 offset, out ParticleSystem system, out ParticleSystemWrapper wrapper)
    {
        // A missing prefab leaves both outputs null, which UpdateParticleSystem treats as nothing
        // to play or stop.
        if (prefab == null)
        {
            system = null;
            wrapper = null;
            return;
        }

        GameObject go = GameObject.Instantiate(prefab);
        if (parent != null)
        {
            go.transform.SetParent(parent);
        }
        wrapper = go.GetComponent<ParticleSystemWrapper>();
        system = go.GetComponent<ParticleSystem>();
        // The offset is set after parenting, so it is relative to the parent, or in world space
        // when parent is null.
        go.transform.localPosition = offset;
    }

    public void PlayBreathParticles()
    {
        UpdateParticleSystem(breathParticleSystem, breathParticleSystemWrapper, true);
    }

    public void StopBreathParticles()
    {
        UpdateParticleSystem(breathParticleSystem, breathParticleSystemWrapper, false);
    }

    public void PlayAoeParticles()
    {
        if (aoeParticleSystem != null && aoeTarget != null)
        {
            // Copies the target's local position onto the effect; the whole step is skipped when
            // no effect is loaded or no target is set.
            aoeParticleSystem.transform.localPosition = aoeTarget.localPosition;
            UpdateParticleSystem(aoeParticleSystem, aoeParticleSystemWrapper, true);
        }
    }

    public void StopAeoParticles()
    {
        UpdateParticleSystem(aoeParticleSystem, aoeParticleSystemWrapper, false);
    }

    /// <summary>
    /// When a wrapper exists it takes precedence and the raw ParticleSystem is ignored; with
    /// neither, the call does nothing.
    /// </summary>
    private static void UpdateParticleSystem(ParticleSystem system, ParticleSystemWrapper wrapper, bool play)
    {
        if (wrapper != null)
        {
            if (play)
            {
                wrapper.Play(true);
            }
            else
            {
                wrapper.Stop(true);
            }
        }

        else if (system != null)
        {
            if (play)
            {
                system.Play();
            }
            else
            {
                system.Stop();
            }
        }
    }

    public void OnUserHeroUpdate(UserHero oldValue, UserHero newValue)
    {
        // A null or inactive hero is ignored, and all fields stay unchanged.
        if (newValue != null && newValue.active == true)
        {
            dragonTypeId = newValue.heroType;
            displayedAsset = newValue.HeroTier.displayedAsset;
            isHome = newValue.IsHome();            
            isAttackingLandPVE = newValue.IsAttackingLandPVE();
            // The land id comes from the store's current combat land, not from the hero.
            targetLandId = Singleton<LandStore>.Instance.GetCombatLandId();

            // Cleared on each update, so a target from an earlier attack is not reused; it is set
            // again only for a PVE attack on a land the layout can find.
            aoeTarget = null;

            // Home takes priority over attacking, and any other state sends leave.
            if (isHome)
            {
                behaviour.SendEvent("wander");
            }
            else if (isAttackingLandPVE)
            {
                CityLayoutLandController landController = SingletonBehaviour<CityLayoutController>.Instance.GetLandController(targetLandId);
                if (landController != null)
                {
                    aoeTarget = landController.transform;
                }

                behaviour.SendEvent("attack");
                // Only the attack branch forces the renderer visible.
                SetVisible(true);
            }
            else
            {
                behaviour.SendEvent("leave");
            }
        }
    }

    public void StartWander()
    {
        if (manager != null)
        {
            manager.OnDragonWanderStart(this);
        }
        // The FSM receives resume even when no manager is set.
        behaviour.SendEvent("resume");
    }

    public void EndWander()
    {
        if (manager != null)
        {
            manager.OnDragonWanderEnd(this);
        }
    }

    public void StartStandby()
    {
        if (manager != null)
        {
            manager.OnDragonStandby(this);
        }
    }
}
