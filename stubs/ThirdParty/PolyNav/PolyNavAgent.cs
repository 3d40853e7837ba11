// Stand-in for PolyNav's PolyNavAgent: walks its transform in a straight line to the destination at maxSpeed, the path being ready the frame after it is asked for.
using System;
using UnityEngine;

public class PolyNavAgent : MonoBehaviour
{
	public float maxSpeed = 3.5f;
	private const float StoppingDistance = 0.1f;

	private Vector2 primeGoal;
	private Vector2? waypoint;
	private bool pending;
	private Action<bool> reachedCallback;

	public bool hasPath { get { return waypoint.HasValue; } }

	/// <summary>True from SetDestination until the path is ready on the next frame.</summary>
	public bool pathPending { get { return pending; } }

	public Vector2 movingDirection { get { return hasPath ? (waypoint.Value - position).normalized : Vector2.zero; } }

	public Vector2 position
	{
		get { return transform.position; }
		set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
	}

	/// <summary>
	/// Sets off for goal, calling back with true on arrival. False when there is no PolyNav2D
	/// map; asking again for the current goal changes nothing.
	/// </summary>
	public bool SetDestination(Vector2 goal, Action<bool> callback = null)
	{
		if (PolyNav2D.current == null)
		{
			Debug.LogError("PolyNavAgent: no PolyNav2D in the scene.");
			return false;
		}
		if ((goal - primeGoal).sqrMagnitude < Mathf.Epsilon) return true;
		reachedCallback = callback;
		primeGoal = goal;
		if ((goal - position).sqrMagnitude < StoppingDistance * StoppingDistance)
		{
			OnArrived();
			return true;
		}
		waypoint = null;
		pending = true;
		return true;
	}

	public void Stop()
	{
		waypoint = null;
		pending = false;
		primeGoal = position;
	}

	private void Awake()
	{
		primeGoal = position;
	}

	private void Update()
	{
		if (pending)
		{
			pending = false;
			waypoint = primeGoal;
			return;
		}
		if (!hasPath) return;
		position = Vector2.MoveTowards(position, waypoint.Value, maxSpeed * Time.deltaTime);
		if ((waypoint.Value - position).sqrMagnitude <= StoppingDistance * StoppingDistance) OnArrived();
	}

	private void OnArrived()
	{
		waypoint = null;
		pending = false;
		Action<bool> callback = reachedCallback;
		reachedCallback = null;
		if (callback != null) callback(true);
	}
}
