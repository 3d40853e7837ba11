/*
 * Runs a villager-style character whose behaviour states live in a PlayMaker FSM. The FSM calls
 * the Do* entry and update methods, and those methods send string events back to it while steering
 * a PolyNavAgent and an Animator. A move stores a destination and stops the agent; a later move
 * update that finds no path requests one, and OnMoveArrived deals with failed paths.
 * Attack-indicator changes are forwarded to the FSM, and fleeing runs to a random edge point of
 * the nav polygon, then poofs and disables the character. Taps raise a counter that a coroutine
 * drains; the counter and the attack state pick the text of a pooled chat bubble, one open per
 * character.
 */
using System.Collections;
using JALMELIO.Extension;
using UnityEngine;

public class BaseCharacterController : MonoBehaviour
{
    /// <summary>
    /// Event names passed to fsm.SendEvent; they have to match event names defined in the
    /// character's PlayMaker FSM.
    /// </summary>
    protected const string CHARACTER_START_WORK = "startWork";
    protected const string CHARACTER_END_WORK = "endWork";
    protected const string CHARACTER_START_MOVE = "startMove";
    protected const string CHARACTER_END_MOVE = "endMove";
    protected const string CHARACTER_SET_IDLE = "setIdle";
    protected const string CHARACTER_SET_UNDER_ATTACK = "setUnderAttack";
    protected const string CHARACTER_SET_ATTACK_OVER = "setAttackOver";
    protected const string CHARACTER_DISABLE = "disable";

    protected float ARRIVAL_TOLERANCE = 0.01f;
    /// <summary>
    /// It is a const so that it can serve as the default duration argument of ShowChatBubble.
    /// </summary>
    public const float bubbleDisplayTime = 3.0f;

    public Vector3 bubbleUp = new Vector3(0, 1, 0);
    /// <summary>
    /// Added to the character's position in OpenChatBubble to place the bubble.
    /// </summary>
    public Vector3 bubbleOffset = new Vector3(0, 0.3f, -0.7f);
    /// <summary>
    /// Wander distance is moveSpeed times a random time in [minWanderTime, maxWanderTime]; speed 2
    /// with times 1 to 3 gives 2 to 6 units. chanceWander is the chance of wandering at each
    /// once-per-second check.
    /// </summary>
    public float moveSpeed, chanceWander, minWanderTime, maxWanderTime;
    public float maxFleeSpeed = 3.0f, attackBubbleDisplayTime = 6.0f;
    /// <summary>
    /// Compared with Random.value, so 0.33 shows a bubble on about one flee in three.
    /// </summary>
    public float showFleeMessageProb = 0.33f;

    /// <summary>
    /// Null when no KrakenScreenController instance exists, and underAttack is then false.
    /// </summary>
    protected AttackIndicatorController attackIndicator
    {
        get { return KrakenScreenController.Instance != null ? KrakenScreenController.Instance.attackIndicator : null; }
    }

    protected bool underAttack
    {
        get { return attackIndicator != null && attackIndicator.hasIncomingAttack; }
    }

    protected float lastWanderPromptTime;
    protected GameObject speechBubbleContainer;
    protected int tapCount;
    /// <summary>
    /// ANGRY text needs tapCount strictly above this value, so with 10 it takes 11 taps between
    /// drains.
    /// </summary>
    public int tapCountAngryThreshold = 10;
    public int tapCooldownAmount = 5;
    public float tapCooldownTime = 4.0f;

    protected Vector3 moveDestination, fleeDestination;
    private const int fleePointCount = 3;

    public Renderer[] myRenderers;
    public Animator animator;
    public Transform rendererTransform;
    public PolyNavAgent agent;
    public PlayMakerFSM fsm;
    protected Transform myTransform;

    /// <summary>
    /// Holds the pending auto-close coroutine so that OpenChatBubble can stop it before opening
    /// another bubble.
    /// </summary>
    protected IEnumerator closeBubbleRoutine;

    protected AudioEmitter audioEmitter;

    protected virtual void Awake()
    {
        audioEmitter = GetComponent<AudioEmitter>();
        myTransform = GetComponent<Transform>();
    }

    protected virtual void OnEnable()
    {
        // Started by name on every enable; StopAllCoroutines in OnDisable ends it.
        StartCoroutine("DecreaseTapCounter");
        // Tells the FSM the attack state as it stands at enable time.
        UpdateAttackStatus();

        if (attackIndicator != null)
        {
            attackIndicator.Observe(UpdateAttackStatus);
        }

        // Each renderer's shared material is registered with the vignette controller here and
        // removed in OnDisable; the two loops have to stay paired.
        if (SingletonBehaviour<CityLayoutController>.Instance != null)
        {
            for (int i = 0; i < myRenderers.Length; ++i)
            {
                SingletonBehaviour<CityLayoutController>.Instance.vignetteController.AddVignetteMaterial(
                    myRenderers[i].sharedMaterial);
            }
        }
    }

    protected virtual void OnDisable()
    {
        if (attackIndicator != null)
        {
            attackIndicator.RemoveObservation(UpdateAttackStatus);
        }

        // Also stops the tap drain and any pending bubble close, so the open bubble is returned to
        // the pool directly.
        StopAllCoroutines();
        CloseChatBubble();

        if (SingletonBehaviour<CityLayoutController>.Instance != null)
        {
            for (int i = 0; i < myRenderers.Length; ++i)
            {
                SingletonBehaviour<CityLayoutController>.Instance.vignetteController.RemoveVignetteMaterial(
                    myRenderers[i].sharedMaterial);
            }
        }
    }

    /// <summary>
    /// Sends one of the two events on every call, so the FSM can receive the same event more than
    /// once in a row.
    /// </summary>
    protected virtual void UpdateAttackStatus()
    {
        if (underAttack)
        {
            fsm.SendEvent(CHARACTER_SET_UNDER_ATTACK);
        }
        else
        {
            fsm.SendEvent(CHARACTER_SET_ATTACK_OVER);
        }
    }

    /// <summary>
    /// Uses only the first ParticleSystem found in the children; Clear before Play restarts the
    /// effect, and the sound plays only when particles exist.
    /// </summary>
    private void PlayPoofParticles()
    {
        var particles = GetComponentInChildren<ParticleSystem>();
        if (particles != null)
        {
            particles.Clear();
            particles.Play();

            if (audioEmitter != null)
            {
                audioEmitter.PlayEvent("animation.character.villager.poof");
            }
        }
    }

    public virtual void DoIdleUpdate()
    {
        // Limits the wander roll to once per second, so chanceWander 0.2 gives about one wander
        // per five seconds of idling.
        if (Time.time - lastWanderPromptTime >= 1.0f)
        {
            lastWanderPromptTime = Time.time;

            if (Random.Range(0.0f, 1.0f) < chanceWander)
            {
                // A normalized point from insideUnitCircle is a unit direction; the Vector3 cast
                // adds z 0, so the destination keeps the character's z.
                var randPoint = Random.insideUnitCircle.normalized * moveSpeed * Random.Range(minWanderTime, maxWanderTime);
                SetMoveTowards(myTransform.position + (Vector3)randPoint);
            }
        }
    }

    public virtual void DoIdle()
    {
        animator.SetBool("moving", false);
    }

    public virtual void DoMoveUpdate()
    {
        // Same gate as DoFleeUpdate; subclasses can skip the wait for the moving-tagged state by
        // overriding ShouldMoveImmediately.
        if (animator.GetCurrentAnimatorStateInfo(0).IsTag("moving") || ShouldMoveImmediately())
        {
            // While a path exists only the facing is updated; a zero direction is skipped so the
            // last facing stays.
            if (agent.hasPath)
            {
                var moveDirection = (Vector3)agent.movingDirection;

                if (moveDirection.magnitude > 0)
                {
                    animator.SetFloat("direction_x", moveDirection.x);
                    animator.SetFloat("direction_y", moveDirection.y);
                }
            }
            else
            {
                // If the request fails or nothing is pending afterwards, OnMoveArrived is called
                // at once with the return value; the base version acts only on false.
                var computingPath = agent.SetDestination(moveDestination, OnMoveArrived);
                if ((!computingPath || !agent.pathPending))
                {
                    OnMoveArrived(computingPath);
                }
            }
        }
    }

    public virtual void DoMove()
    {
        animator.SetBool("moving", true);
    }

    public virtual void DoFleeUpdate()
    {
        // Only update if we're not animating FROM a 0,0 direction animation - this looks a bit weird, so delay
        if (animator.GetCurrentAnimatorStateInfo(0).IsTag("moving") || ShouldMoveImmediately())
        {
            if (agent.hasPath)
            {
                var moveDirection = (Vector3)agent.movingDirection;

                if (moveDirection.magnitude > 0)
                {
                    animator.SetFloat("direction_x", moveDirection.x);
                    animator.SetFloat("direction_y", moveDirection.y);
                }
            }
            else
            {
                // OnFleeDestinationArrived ignores its argument, so success and failure both end
                // in a poof and the disable event.
                agent.SetDestination(fleeDestination, OnFleeDestinationArrived);
            }
        }
    }

    protected virtual void OnFleeDestinationArrived(bool arrived)
    {
        PlayPoofParticles();
        agent.Stop();
        fsm.SendEvent(CHARACTER_DISABLE);
    }

    private Vector2[] GetPotentialFleePoints()
    {
        // The parent's PolygonCollider2D outlines supply the edges that the flee ray is tested
        // against.
        var nav = GetComponentInParent<PolygonCollider2D>();
        var direction = Random.insideUnitCircle.normalized;

        // One random direction from the character; every path it crosses adds one point, snapped
        // to the nearest edge point, so the result can be empty.
        var ray = new Ray2D(myTransform.position, direction);
        Vector2? firstIntersection = null;

        var intersections = new System.Collections.Generic.List<Vector2>();
        for (int i = 0; i < nav.pathCount; ++i)
        {
            var path = nav.GetPath(i);

            if (ray.Intersection(path, ref firstIntersection))
            {
                intersections.Add(PolyNav2D.current.GetCloserEdgePoint(firstIntersection.Value));
            }
        }

        return intersections.ToArray();
    }

    /// <summary>
    /// With no candidates this returns Vector3.zero, and the flee then heads to the world origin.
    /// </summary>
    public Vector3 PickFleePoint()
    {
        var potentialFleePoints = GetPotentialFleePoints();

        if (potentialFleePoints.Length > 0)
        {
            return potentialFleePoints[Random.Range(0, potentialFleePoints.Length)];
        }

        return Vector3.zero;
    }

    protected virtual bool ShouldShowFleeingMessage()
    {
        return Random.value < showFleeMessageProb;
    }

    public virtual void DoFlee()
    {
        animator.SetBool("moving", true);

        if (ShouldShowFleeingMessage())
        {
            ShowChatBubble(GetVillagerBubbleMessage(), attackBubbleDisplayTime);
        }

        // The agent is stopped so that DoFleeUpdate, finding no path, requests one to this point
        // at the flee speed.
        fleeDestination = PickFleePoint();
        agent.maxSpeed = maxFleeSpeed;
        agent.Stop();
    }

    /// <summary>
    /// Only the renderers are hidden; the object stays active, so its coroutines keep running.
    /// DoDisableExit shows them again with a poof.
    /// </summary>
    public virtual void DoDisable()
    {
        for (int i = 0; i < myRenderers.Length; ++i)
        {
            myRenderers[i].enabled = false;
        }
    }

    public virtual void DoDisableExit()
    {
        for (int i = 0; i < myRenderers.Length; ++i)
        {
            myRenderers[i].enabled = true;
        }

        PlayPoofParticles();
    }

    /// <summary>
    /// Empty hooks for subclasses to override.
    /// </summary>
    public virtual void DoReturnToMap()
    {

    }

    public virtual void DoWorkUpdate()
    {

    }

    public virtual void DoWork()
    {
        DoIdle();
    }

    public virtual void DoReturnFromWork()
    {

    }

    /// <summary>
    /// Subclasses return true to start path work without waiting for the moving animation tag.
    /// </summary>
    protected virtual bool ShouldMoveImmediately()
    {
        return false;
    }

    protected virtual bool ShouldWarpIfStuck()
    {
        return true;
    }

    /// <summary>
    /// Warps only when the squared distance is above 1, so a character 0.8 units away stays put.
    /// </summary>
    protected virtual void WarpToTargetPosition()
    {
        if ((moveDestination - myTransform.position).sqrMagnitude > 1.0f)
        {
            myTransform.position = moveDestination;
            PlayPoofParticles();
        }
    }

    /// <summary>
    /// Only a failed path is handled here: an optional warp, the end-move event, then idle.
    /// </summary>
    protected virtual void OnMoveArrived(bool arrived)
    {
        if (!arrived)
        {
            if (ShouldWarpIfStuck())
            {
                WarpToTargetPosition();
            }

            fsm.SendEvent(CHARACTER_END_MOVE);
            SetIdle();
        }
    }

    protected virtual void SetIdle()
    {
        fsm.SendEvent(CHARACTER_SET_IDLE);
        agent.Stop();
    }

    public virtual void SetMoveTowards(Vector3 destination)
    {
        SetMoveTowards(destination, moveSpeed);
    }

    /// <summary>
    /// The agent is stopped so it does not keep following an old path; DoMoveUpdate requests the
    /// route to moveDestination once it finds the agent without one.
    /// </summary>
    public virtual void SetMoveTowards(Vector3 destination, float speed)
    {
        fsm.SendEvent(CHARACTER_START_MOVE);
        moveDestination = destination;
        agent.maxSpeed = speed;
        agent.Stop();
    }

    public virtual void OnClicked()
    {
        // Every tap counts before the bubble text is chosen from the new count.
        ++tapCount;
        ShowChatBubble(GetVillagerBubbleMessage());
    }

    /// <summary>
    /// Drains at once and then every tapCooldownTime, never below zero. With amount 5 and 4
    /// seconds, a count of 12 goes 7, 2, 0.
    /// </summary>
    private IEnumerator DecreaseTapCounter()
    {
        for (; ; )
        {
            tapCount = Mathf.Max(tapCount - tapCooldownAmount, 0);
            yield return new WaitForSeconds(tapCooldownTime);
        }
    }

    // Shows a chat bubble above the villager's head, after closing a chat bubble if one is already open.
    public void ShowChatBubble(string message, float duration = bubbleDisplayTime)
    {
        // Nothing is shown for an empty message or while the vignette is active.
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        if (SingletonBehaviour<CityLayoutController>.Instance.vignetteController.Active)
        {
            return;
        }

        // OpenChatBubble closes any bubble that is already open, and the new close routine
        // replaces the stored one.
        VillagerChatBubbleController chatBubbleController = OpenChatBubble();
        chatBubbleController.SetText(message);

        closeBubbleRoutine = CloseBubbleAfterDelay(chatBubbleController, duration);
        StartCoroutine(closeBubbleRoutine);
    }

    /// <summary>
    /// Only triggers the close animation on a still-active bubble; it does not return the bubble to
    /// the pool.
    /// </summary>
    private IEnumerator CloseBubbleAfterDelay(VillagerChatBubbleController bubble, float duration)
    {
        yield return new WaitForSeconds(duration);

        if (bubble.gameObject != null && bubble.gameObject.activeSelf)
        {
            bubble.animator.SetTrigger("close");
        }
    }

    /// <summary>
    /// Attack takes priority over anger, and anger over the default text.
    /// </summary>
    private VillagerChatBubbleContainer.MessageType GetVillagerBubbleMesssageType()
    {
        if (underAttack)
        {
            return VillagerChatBubbleContainer.MessageType.UNDER_ATTACK;
        }

        if (tapCount > tapCountAngryThreshold)
        {
            return VillagerChatBubbleContainer.MessageType.ANGRY;
        }

        return VillagerChatBubbleContainer.MessageType.DEFAULT;
    }

    private string GetVillagerBubbleMessage()
    {
        return SingletonBehaviour<StringContainerController>.Instance
            .villagerChatBubbleStringContainer.getChatMessage(GetVillagerBubbleMesssageType());
    }

    private VillagerChatBubbleController OpenChatBubble()
    {
        // The old close routine is stopped before the old bubble goes back to the pool.
        if (closeBubbleRoutine != null)
        {
            StopCoroutine(closeBubbleRoutine);
            closeBubbleRoutine = null;

            CloseChatBubble();
        }

        // open from pool
        speechBubbleContainer = SingletonBehaviour<VillageController>.Instance.chatBubblePool.GetObject();

        speechBubbleContainer.transform.position = myTransform.position + bubbleOffset;
        // Copies the city camera's rotation so the bubble faces the view.
        speechBubbleContainer.transform.localRotation = SingletonBehaviour<NavigationController>.Instance.cityCameraController.cityCamera.transform.localRotation;
        // Set our character to control bubbles that are not clicked on
        speechBubbleContainer.GetComponent<VillagerChatBubbleController>().character = this;

        if (audioEmitter != null)
        {
            audioEmitter.PlayEvent("animation.character.villager.chat_bubble_open");
        }

        return speechBubbleContainer.GetComponent<VillagerChatBubbleController>();
    }

    public void CloseChatBubble()
    {
        // return to pool
        if (speechBubbleContainer != null)
        {
            // Only a bubble with a PoolableObject is handed back, but the reference is cleared and
            // the close sound plays either way.
            PoolableObject poolableObject = speechBubbleContainer.GetComponent<PoolableObject>();

            if (poolableObject != null)
            {
                poolableObject.Destroy();
            }

            speechBubbleContainer = null;

            if (audioEmitter != null)
            {
                audioEmitter.PlayEvent("animation.character.villager.chat_bubble_close");
            }
        }
    }
}
