using System;
using System.Collections;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// A figure on the realm map (troop, dragon, scout, medic, trader, wizard) that walks with a march,
/// fights in a combat activity or stands on a site. It moves through the states named below; the
/// PlayMaker state machine on the object is sent "TO_" + state on each change (its actions call
/// back into this controller), and the state's animation is played. Walking to a place is done
/// here, frame by frame.
/// </summary>
[RequireComponent(typeof(RealmCharacterAnimator))]
public class RealmCharacterController : PoolableObject, IRealmTarget {

	public const string MARCH_STATE_IDLE = "MarchIdle";
	public const string MARCH_STATE_MOVING = "MarchMoving";
	public const string MARCH_STATE_ARRIVING = "MarchArriving";
	public const string MARCH_STATE_ARRIVED = "MarchArrived";
	public const string MARCH_STATE_ENTERING = "MarchEntering";
	public const string MARCH_STATE_ENTERED = "MarchEntered";
	public const string MARCH_STATE_RETURNING = "MarchReturning";

	public const string COMBAT_STATE_DEPLOYING = "CombatDeploying";
	public const string COMBAT_STATE_TARGETING = "CombatTargeting";
	public const string COMBAT_STATE_RUNNING = "CombatRunning";
	public const string COMBAT_STATE_ATTACKING = "CombatAttacking";
	public const string COMBAT_STATE_CELEBRATING = "CombatCelebrating";
	public const string COMBAT_STATE_DEAD = "CombatDead";

	public const string SITE_STATE_HOVERING = "SiteHovering";

	public const string EVENT_PREFIX = "TO_";
	public const string EVENT_TO_MARCH_STATE_IDLE = EVENT_PREFIX + MARCH_STATE_IDLE;
	public const string EVENT_TO_MARCH_STATE_MOVING = EVENT_PREFIX + MARCH_STATE_MOVING;
	public const string EVENT_TO_MARCH_STATE_ARRIVING = EVENT_PREFIX + MARCH_STATE_ARRIVING;
	public const string EVENT_TO_MARCH_STATE_ARRIVED = EVENT_PREFIX + MARCH_STATE_ARRIVED;
	public const string EVENT_TO_MARCH_STATE_ENTERING = EVENT_PREFIX + MARCH_STATE_ENTERING;
	public const string EVENT_TO_MARCH_STATE_ENTERED = EVENT_PREFIX + MARCH_STATE_ENTERED;
	public const string EVENT_TO_MARCH_STATE_RETURNING = EVENT_PREFIX + MARCH_STATE_RETURNING;
	public const string EVENT_TO_COMBAT_STATE_DEPLOYING = EVENT_PREFIX + COMBAT_STATE_DEPLOYING;
	public const string EVENT_TO_COMBAT_STATE_TARGETING = EVENT_PREFIX + COMBAT_STATE_TARGETING;
	public const string EVENT_TO_COMBAT_STATE_RUNNING = EVENT_PREFIX + COMBAT_STATE_RUNNING;
	public const string EVENT_TO_COMBAT_STATE_ATTACKING = EVENT_PREFIX + COMBAT_STATE_ATTACKING;
	public const string EVENT_TO_COMBAT_STATE_CELEBRATING = EVENT_PREFIX + COMBAT_STATE_CELEBRATING;
	public const string EVENT_TO_COMBAT_STATE_DEAD = EVENT_PREFIX + COMBAT_STATE_DEAD;
	public const string EVENT_TO_SITE_STATE_HOVERING = EVENT_PREFIX + SITE_STATE_HOVERING;

	/// <summary>
	/// Walking speed in map units per second, and how close counts as arrived or in reach.
	/// </summary>
	private static readonly float MOVE_SPEED = RealmLayoutTileController.TILE_SIZE * 0.5f;
	private static readonly float ARRIVE_DISTANCE = 0.01f;
	private static readonly float ATTACK_RANGE = RealmLayoutTileController.TILE_SIZE * 0.1f;
	private const float CELEBRATE_TIME = 1.5f;
	private const float ENTER_TIME = 0.5f;

	public PlayMakerFSM fsm;
	/// <summary>
	/// The ring under the character's feet that shows whose it is.
	/// </summary>
	public SpriteRenderer circle;

	public RealmCharacterType character { get; private set; }
	public CombatSide side { get; protected set; }
	public DisplayedTroop troop;
	public DisplayedHero hero;

	/// <summary>
	/// The activity the character belongs to, when its parent is one.
	/// </summary>
	public ActivityController ParentActivity { get; private set; }
	public GameObject ParentObject { get; private set; }

	public bool IsKilled { get; private set; }
	public bool ShouldBeRemoved { get; set; }

	private IRealmTarget currentTarget;
	private readonly HashSet<IRealmTarget> targetedBy = new HashSet<IRealmTarget>();

	private Vector2 _facing = Vector2.down;
	private Vector2? moveDestination;
	private Action onMoveDone;
	private bool exitAfterArrival;
	private Coroutine pending;
	private string currentState;

	/// <summary>
	/// The character's animator; a specialised one (dragon, troop) is preferred over a plain one.
	/// </summary>
	public RealmCharacterAnimator animator {
		get {
			RealmCharacterAnimator found = null;
			foreach (var candidate in GetComponents<RealmCharacterAnimator>()) {
				if (found == null || found.GetType() == typeof(RealmCharacterAnimator)) {
					found = candidate;
				}
			}
			return found;
		}
	}

	public Vector2 facing {
		get { return _facing; }
		set {
			_facing = value;
			OnUpdateFacing(value);
		}
	}

	public IRealmTarget target {
		get { return currentTarget; }
	}

	public bool HasTarget {
		get { return currentTarget != null && !currentTarget.IsKilled; }
	}

	// ------------ Setup ------------

	/// <summary>
	/// Helper characters (scout, medic, trader, wizard) take no parameters; troops and dragons are
	/// set up by their own controllers.
	/// </summary>
	public virtual void Setup(GameObject parent, RealmCharacterType character, CombatSide side, params object[] parameters) {
		InternalSetup(parent, character, side);
		animator.SetupAnimator(character);
		name = character.ToString();
	}

	protected void InternalSetup(GameObject parent, RealmCharacterType character, CombatSide side) {
		this.character = character;
		this.side = side;
		ParentObject = parent;
		ParentActivity = parent != null ? parent.GetComponent<ActivityController>() : null;
		IsKilled = false;
		ShouldBeRemoved = false;
		troop = null;
		hero = null;
		ClearTarget();
		targetedBy.Clear();
		StopMoving();
		gameObject.SetActive(true);
		animator.SetVisible(true);
		if (fsm == null) {
			fsm = GetComponent<PlayMakerFSM>();
		}
		currentState = null;
		GoTo(MARCH_STATE_IDLE);
	}

	/// <summary>
	/// Enters the state: the state machine gets the state's event (its actions play the animation),
	/// and the state's animation is played here too, so a machine without states still shows it.
	/// </summary>
	protected void GoTo(string stateName) {
		if (currentState == stateName) {
			return;
		}
		currentState = stateName;
		if (fsm != null) {
			fsm.SendEvent(EVENT_PREFIX + stateName);
		}
		PlayStateAnimation(stateName);
	}

	private void PlayStateAnimation(string stateName) {
		var stateAnimator = animator;
		if (stateAnimator == null) {
			return;
		}
		switch (stateName) {
			case MARCH_STATE_MOVING:
			case MARCH_STATE_ARRIVING:
			case MARCH_STATE_ENTERING:
			case MARCH_STATE_RETURNING:
			case COMBAT_STATE_DEPLOYING:
			case COMBAT_STATE_RUNNING:
				stateAnimator.PlayMoveAnimation();
				break;
			case COMBAT_STATE_ATTACKING:
				stateAnimator.PlayAttackAnimation();
				break;
			case COMBAT_STATE_CELEBRATING:
				stateAnimator.PlayWinAnimation();
				break;
			case COMBAT_STATE_DEAD:
				stateAnimator.PlayDeathAnimation();
				break;
			default:
				stateAnimator.PlayIdleAnimation();
				break;
		}
	}

	/// <summary>
	/// The state machine's active state when it has one, otherwise the state entered last.
	/// </summary>
	public bool FsmActiveStateEquals(string stateName) {
		if (fsm != null && !string.IsNullOrEmpty(fsm.ActiveStateName)) {
			return fsm.ActiveStateName == stateName;
		}
		return currentState == stateName;
	}

	public static bool FsmStateEquals(FsmState state, string stateName) {
		return state != null && state.Name == stateName;
	}

	/// <summary>
	/// Told by the state machine on every state change.
	/// </summary>
	public virtual void OnFsmStateChanged(FsmState state) {
	}

	protected virtual void OnUpdateFacing(Vector2 value) {
		animator.SetFacing(value);
	}

	// ------------ Moving ------------

	private void MoveTo(Vector2 destination, Action onDone) {
		moveDestination = destination;
		onMoveDone = onDone;
		Vector2 direction = destination - (Vector2)transform.localPosition;
		if (direction.sqrMagnitude > 0f) {
			facing = direction;
		}
	}

	private void StopMoving() {
		moveDestination = null;
		onMoveDone = null;
		if (pending != null) {
			StopCoroutine(pending);
			pending = null;
		}
	}

	protected virtual void Update() {
		if (!moveDestination.HasValue) {
			return;
		}
		Vector2 position = transform.localPosition;
		Vector2 next = Vector2.MoveTowards(position, moveDestination.Value, MOVE_SPEED * Time.deltaTime);
		transform.localPosition = new Vector3(next.x, next.y, transform.localPosition.z);
		if ((moveDestination.Value - next).magnitude <= ARRIVE_DISTANCE) {
			var done = onMoveDone;
			moveDestination = null;
			onMoveDone = null;
			if (done != null) {
				done();
			}
		}
	}

	private void After(float seconds, Action action) {
		if (pending != null) {
			StopCoroutine(pending);
		}
		pending = StartCoroutine(AfterRoutine(seconds, action));
	}

	private IEnumerator AfterRoutine(float seconds, Action action) {
		if (seconds > 0f) {
			yield return new WaitForSeconds(seconds);
		}
		pending = null;
		action();
	}

	/// <summary>
	/// Now belongs to another march, site or activity (its parent object), keeping its place.
	/// </summary>
	public void HandoffTo(GameObject newParent) {
		ParentObject = newParent;
		ParentActivity = newParent != null ? newParent.GetComponent<ActivityController>() : null;
	}

	/// <summary>
	/// Colours the ring under the character by owner; NONE hides it.
	/// </summary>
	public void SetCircleColor(RealmHelper.OwnerColorType colorType) {
		if (circle == null) {
			return;
		}
		var colors = SingletonBehaviour<AssetContainerController>.Instance != null ? SingletonBehaviour<AssetContainerController>.Instance.colorAsset : null;
		switch (colorType) {
			case RealmHelper.OwnerColorType.CLAN:
				circle.enabled = true;
				circle.color = colors != null ? colors.troopClan : Color.cyan;
				break;
			case RealmHelper.OwnerColorType.ENEMY:
				circle.enabled = true;
				circle.color = colors != null ? colors.troopEnemy : Color.red;
				break;
			case RealmHelper.OwnerColorType.OTHER:
				circle.enabled = true;
				circle.color = colors != null ? colors.troopOther : Color.white;
				break;
			default:
				circle.enabled = false;
				break;
		}
	}

	/// <summary>
	/// Walks out from where it stands to its place, then waits there.
	/// </summary>
	public void Spawn(Vector2 position) {
		animator.SetVisible(true);
		GoTo(MARCH_STATE_MOVING);
		MoveTo(position, () => OnSpawned(position));
	}

	/// <summary>
	/// Stands at its place at once, waiting and facing the viewer.
	/// </summary>
	public void OnSpawned(Vector2 position) {
		StopMoving();
		transform.localPosition = new Vector3(position.x, position.y, transform.localPosition.z);
		animator.SetVisible(true);
		GoTo(MARCH_STATE_IDLE);
		facing = Vector2.down;
	}

	// ------------ March ------------

	/// <summary>
	/// Walks along with the march.
	/// </summary>
	public void Leave() {
		StopMoving();
		animator.SetVisible(true);
		GoTo(MARCH_STATE_MOVING);
	}

	public void Idle() {
		StopMoving();
		GoTo(MARCH_STATE_IDLE);
	}

	/// <summary>
	/// Walks to its place at the destination; with exitMarch it then goes in.
	/// </summary>
	public void Arrive(Vector2 destination, bool exitMarch) {
		exitAfterArrival = exitMarch;
		GoTo(MARCH_STATE_ARRIVING);
		MoveTo(destination, OnArrived);
	}

	public void OnArrived() {
		moveDestination = null;
		GoTo(MARCH_STATE_ARRIVED);
		if (exitAfterArrival) {
			exitAfterArrival = false;
			Enter();
		}
	}

	/// <summary>
	/// Goes into the place it stands at, then is hidden.
	/// </summary>
	public void Enter() {
		GoTo(MARCH_STATE_ENTERING);
		After(ENTER_TIME, OnEntered);
	}

	public void OnEntered() {
		GoTo(MARCH_STATE_ENTERED);
		animator.SetVisible(false);
	}

	/// <summary>
	/// Comes back out and heads home.
	/// </summary>
	public void Return() {
		animator.SetVisible(true);
		GoTo(MARCH_STATE_RETURNING);
	}

	public virtual void Hover() {
		StopMoving();
		GoTo(SITE_STATE_HOVERING);
		facing = Vector2.down;
	}

	// ------------ Combat ------------

	/// <summary>
	/// Takes its place on the battlefield (after the delay) and starts looking for a foe, or goes
	/// in with toEnter. A killed character does not deploy.
	/// </summary>
	public virtual bool Deploy(Vector2 deployPosition, CombatSide side, float additionalDelay = 0, bool toEnter = false) {
		if (IsKilled) {
			return false;
		}
		this.side = side;
		animator.SetVisible(true);
		GoTo(COMBAT_STATE_DEPLOYING);
		After(additionalDelay, () => MoveTo(deployPosition, () => {
			if (toEnter) {
				Enter();
			} else {
				GoTo(COMBAT_STATE_TARGETING);
				Target();
			}
		}));
		return true;
	}

	/// <summary>
	/// Picks the nearest living foe of the activity; true once it has one and runs at it.
	/// </summary>
	public virtual bool Target() {
		if (IsKilled) {
			return false;
		}
		if (!HasTarget) {
			SetTarget(FindNearestFoe());
		}
		if (!HasTarget) {
			return false;
		}
		GoTo(COMBAT_STATE_RUNNING);
		return true;
	}

	/// <summary>
	/// Closes in on the target; true once in reach, when it starts attacking.
	/// </summary>
	public virtual bool Run() {
		if (!HasTarget) {
			GoTo(COMBAT_STATE_TARGETING);
			return Target();
		}
		Vector2 targetPosition = TargetLocalPosition();
		Vector2 position = transform.localPosition;
		if ((targetPosition - position).magnitude <= ATTACK_RANGE) {
			moveDestination = null;
			currentTarget.SetAttackedBy(this);
			Attack();
			return true;
		}
		if (!moveDestination.HasValue || (moveDestination.Value - targetPosition).sqrMagnitude > ATTACK_RANGE * ATTACK_RANGE) {
			MoveTo(targetPosition, null);
		}
		return false;
	}

	/// <summary>
	/// Keeps attacking (false) until the target is gone; then looks for the next one (true).
	/// </summary>
	public virtual bool Attack() {
		if (!HasTarget) {
			ClearTarget();
			GoTo(COMBAT_STATE_TARGETING);
			return true;
		}
		facing = TargetLocalPosition() - (Vector2)transform.localPosition;
		GoTo(COMBAT_STATE_ATTACKING);
		return false;
	}

	/// <summary>
	/// Cheers, then walks to the next place (and goes in with shouldEnter).
	/// </summary>
	public virtual bool Celebrate(bool shouldEnter, Vector2 nextPosition) {
		if (IsKilled) {
			return false;
		}
		ClearTarget();
		StopMoving();
		GoTo(COMBAT_STATE_CELEBRATING);
		After(CELEBRATE_TIME, () => {
			GoTo(MARCH_STATE_MOVING);
			MoveTo(nextPosition, () => {
				if (shouldEnter) {
					Enter();
				} else {
					Idle();
				}
			});
		});
		return true;
	}

	public virtual void OnKilled() {
		if (IsKilled) {
			return;
		}
		IsKilled = true;
		StopMoving();
		ClearTarget();
		GoTo(COMBAT_STATE_DEAD);
		foreach (var other in new List<IRealmTarget>(targetedBy)) {
			other.SetTargetKilled(this);
		}
		targetedBy.Clear();
	}

	private RealmCharacterController FindNearestFoe() {
		var combat = ParentActivity as CombatActivityController;
		if (combat == null || side == CombatSide.NONE) {
			return null;
		}
		var foes = new List<RealmCharacterController>();
		if (side == CombatSide.ATTACKER) {
			foes.AddRange(combat.defensiveTroops);
			foes.AddRange(combat.defensiveDragons);
		} else {
			foes.AddRange(combat.offensiveTroops);
			foes.AddRange(combat.offensiveDragons);
		}
		RealmCharacterController nearest = null;
		float best = float.MaxValue;
		Vector2 position = transform.localPosition;
		foreach (var foe in foes) {
			if (foe == null || foe == this || foe.IsKilled || foe.ShouldBeRemoved) {
				continue;
			}
			float distance = ((Vector2)foe.transform.localPosition - position).sqrMagnitude;
			if (distance < best) {
				best = distance;
				nearest = foe;
			}
		}
		return nearest;
	}

	private Vector2 TargetLocalPosition() {
		Transform targetTransform = currentTarget.GetTargetTransform();
		if (targetTransform == null) {
			return transform.localPosition;
		}
		if (transform.parent != null) {
			return transform.parent.InverseTransformPoint(targetTransform.position);
		}
		return targetTransform.position;
	}

	private void SetTarget(IRealmTarget newTarget) {
		if (currentTarget == newTarget) {
			return;
		}
		ClearTarget();
		currentTarget = newTarget;
		if (currentTarget != null) {
			currentTarget.SetTargetedBy(this);
		}
	}

	private void ClearTarget() {
		if (currentTarget != null) {
			currentTarget.SetUntargetedBy(this);
			currentTarget = null;
		}
	}

	// ------------ IRealmTarget ------------

	public GameObject GetTargetGameObject() {
		return gameObject;
	}

	public Transform GetTargetTransform() {
		return transform;
	}

	public void SetTargetedBy(IRealmTarget other) {
		targetedBy.Add(other);
	}

	public void SetUntargetedBy(IRealmTarget other) {
		targetedBy.Remove(other);
	}

	public void SetAttackedBy(IRealmTarget attacker) {
		if (!HasTarget && !IsKilled && attacker != null && !attacker.IsKilled) {
			SetTarget(attacker);
		}
	}

	public void SetTargetKilled(IRealmTarget killed) {
		if (currentTarget == killed) {
			currentTarget = null;
		}
	}

	void IRealmTarget.Celebrate() {
		Celebrate(false, transform.localPosition);
	}

	public int TargetedByCount {
		get { return targetedBy.Count; }
	}

	public int ModelId {
		get {
			if (troop != null) {
				return troop.troopId;
			}
			return hero != null ? hero.heroType : 0;
		}
	}

	// ------------ Pool ------------

	/// <summary>
	/// Lets go of its target and foes, then goes back to its pool.
	/// </summary>
	public override bool Destroy() {
		StopMoving();
		ClearTarget();
		foreach (var other in new List<IRealmTarget>(targetedBy)) {
			other.SetTargetKilled(this);
		}
		targetedBy.Clear();
		ShouldBeRemoved = true;
		return base.Destroy();
	}
}
