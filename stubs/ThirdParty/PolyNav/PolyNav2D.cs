// Stand-in for PolyNav's PolyNav2D map: the scene's navigation area, keeping its obstacles and finding the nearest point on its edges.
using System.Collections.Generic;
using UnityEngine;

public class PolyNav2D : MonoBehaviour
{
	private static PolyNav2D instance;
	private readonly List<PolyNavObstacle> obstacles = new List<PolyNavObstacle>();

	/// <summary>The map in the scene (the first one found when none has woken yet).</summary>
	public static PolyNav2D current
	{
		get
		{
			if (instance == null) instance = FindObjectOfType<PolyNav2D>();
			return instance;
		}
	}

	public void AddObstacle(PolyNavObstacle obstacle)
	{
		if (obstacle != null && !obstacles.Contains(obstacle)) obstacles.Add(obstacle);
	}

	public void RemoveObstacle(PolyNavObstacle obstacle)
	{
		obstacles.Remove(obstacle);
	}

	/// <summary>The point on the map's outline (its PolygonCollider2D, in world space) nearest to point; point itself without one.</summary>
	public Vector2 GetCloserEdgePoint(Vector2 point)
	{
		var polygon = GetComponent<PolygonCollider2D>();
		if (polygon == null) return point;
		Vector2 best = point;
		float bestDistance = float.MaxValue;
		for (int p = 0; p < polygon.pathCount; p++)
		{
			Vector2[] path = polygon.GetPath(p);
			for (int i = 0; i < path.Length; i++)
			{
				Vector2 a = polygon.transform.TransformPoint(path[i]);
				Vector2 b = polygon.transform.TransformPoint(path[(i + 1) % path.Length]);
				Vector2 ab = b - a;
				float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(point - a, ab) / ab.sqrMagnitude) : 0f;
				Vector2 candidate = a + ab * t;
				float distance = (candidate - point).sqrMagnitude;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = candidate;
				}
			}
		}
		return best;
	}

	private void Awake()
	{
		if (instance == null) instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this) instance = null;
	}
}
