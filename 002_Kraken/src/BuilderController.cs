using UnityEngine;

/// <summary>
/// Villager that jogs to land under construction, moves between random points around it while work
/// lasts, and then returns to the spawn point.
/// </summary>
public class BuilderController : BaseCharacterController
{
    // multiplier for speed when jogging to next landId
    public float runMultiplier;
    // range around the land to pick work positions from
    public float workRange = 1.2f;
    // diff between work positions
    private float MIN_WORK_POSITION_DIFF = 0.05f;
    // min wait time before picking a new work point
    public float minWorkTime;
    // max wait time before picking a new work point
    public float maxWorkTime;

    public int landId { get; private set; }

    private Vector3 workPosition;
    private float workStartTime;
    private float workDuration;

    private int selectedLandId;

    protected override void Awake()
    {
        base.Awake();
        // landId 0 means no land is assigned; the other methods check for it.
        landId = 0; // 0 is not a valid id
        animator.SetBool("assigned", false);
    }

    protected virtual void Start()
    {
        if (SingletonBehaviour<CityLayoutController>.Instance != null)
        {
            SingletonBehaviour<CityLayoutController>.Instance.ObserveLandSelections(OnLandSelected);
        }
    }

    public void Clean()
    {
        landId = 0;
        if (SingletonBehaviour<CityLayoutController>.Instance != null)
        {
            SingletonBehaviour<CityLayoutController>.Instance.RemoveLandSelectionObservation(OnLandSelected);
        }
    }

    public override void DoIdle()
    {
        base.DoIdle();

        // An idle builder that still has land goes straight back to work.
        if (landId != 0)
        {
            fsm.SendEvent(CHARACTER_START_WORK);
        }
    }

    public override void DoMove()
    {
        base.DoMove();
    }

    public override void DoMoveUpdate()
    {
        base.DoMoveUpdate();
    }

    public override void DoWorkUpdate()
    {
        var landStore = Singleton<LandStore>.Instance;

        // land is under construction
        if (landStore.lands.ContainsKey(landId) && landStore.lands[landId].construction != null)
        {
            // pick a new point to run to
            if (Time.time - workStartTime > workDuration)
            {
                var point = SingletonBehaviour<VillageController>.Instance.GetRandomPositionAroundLand(landId, true, workRange);
                // only update the work position if it's different enough from the current position
                if ((point - workPosition).magnitude >= MIN_WORK_POSITION_DIFF)
                {
                    workPosition = point;
                }
                SetMoveTowards(workPosition, moveSpeed * runMultiplier);
            }
        }
        else if (landId != 0 && landStore.lands.ContainsKey(landId) && landStore.lands[landId].construction == null)
        {
            // if they're not in the building state, someone may have died or finished construction
            fsm.SendEvent(CHARACTER_END_WORK);
            animator.SetBool("assigned", false);
            landId = 0;
        }
    }

    public override void DoReturnFromWork()
    {
        SetMoveTowards(SingletonBehaviour<VillageController>.Instance.builderSpawnPoint.position, moveSpeed);
    }

    public override void DoWork()
    {
        var proj = SingletonBehaviour<CityLayoutController>.Instance.GetLandController(landId);
        var target = proj.buildingLocation.position;
        var dir = (target - transform.position).normalized;

        animator.SetBool("moving", false);

        // The facing is only set once the animator has left its moving state, so it is not
        // overwritten mid-run.
        if (!animator.GetCurrentAnimatorStateInfo(0).IsTag("moving"))
        {
            animator.SetFloat("direction_x", dir.x);
            animator.SetFloat("direction_y", dir.y);
        }
    }

    protected override void OnMoveArrived(bool arrived)
    {
        // move arrived but path failed; warp position
        if (!arrived)
        {
            // Warps whenever the path failed, without the ShouldWarpIfStuck check of the base
            // class.
            WarpToTargetPosition();
        }

        // if there's no longer a landId, go back to idling
        if (landId == 0)
        {
            SetIdle();
        }
        else
        {
            agent.Stop();
            // Faces a point 0.85 above the building location; the -90 turns the atan2 angle so
            // local +y points at it.
            var target = SingletonBehaviour<CityLayoutController>.Instance.GetLandController(landId).buildingLocation.position + new Vector3(0, 0.85f, 0);
            var dir = target - myTransform.position;
            var angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            myTransform.localRotation = Quaternion.AngleAxis((angle - 90), Vector3.forward);
            fsm.SendEvent(CHARACTER_START_WORK);

            // set a work node in motion
            workStartTime = Time.time;
            // Work starts again now with a new random duration, which DoWorkUpdate measures.
            workDuration = Random.Range(minWorkTime, maxWorkTime);
        }
    }

    public void SetAssignedToLand(int landId)
    {
        var landStore = Singleton<LandStore>.Instance;
        var land = landStore.lands;

        // An id that is not in the land store is ignored.
        if (land.ContainsKey(landId))
        {
            this.landId = landId;
            animator.SetBool("assigned", true);
            fsm.SendEvent(CHARACTER_START_WORK);
            workPosition = SingletonBehaviour<VillageController>.Instance.GetRandomPositionAroundLand(landId, true, workRange);
            SetMoveTowards(workPosition, moveSpeed * runMultiplier);

            // Passes the stored selection through OnLandSelected again; it only sets
            // selectedLandId to the value it already holds.
            OnLandSelected(selectedLandId);
        }
    }

    public void OnLandSelected(int selectedLandId)
    {
        this.selectedLandId = selectedLandId;
    }
}
