// Stand-in for Unity's 2D physics queries (Ray, Ray2D, Plane, LayerMask, Collider2D shapes, Physics2D, RaycastHit2D): real geometry over live colliders, no simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;
		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
		public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
		public override string ToString() { return "Origin: " + m_Origin + ", Dir: " + m_Direction; }
	}

	public struct Ray2D
	{
		Vector2 m_Origin;
		Vector2 m_Direction;
		public Ray2D(Vector2 origin, Vector2 direction) { m_Origin = origin; m_Direction = direction.normalized; }
		public Vector2 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector2 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
		public Vector2 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
	}

	public struct Plane
	{
		Vector3 m_Normal;
		float m_Distance;
		public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
		public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; m_Distance = d; }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Mathf.Approximately(vdot, 0f)) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}
	}

	[Serializable]
	public struct LayerMask
	{
		static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		int m_Mask;
		public int value { get { return m_Mask; } set { m_Mask = value; } }
		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m = new LayerMask(); m.m_Mask = intVal; return m; }
		/// <summary>
		/// Only the built-in names in s_Names are known, so any project-defined layer name gives
		/// -1, unlike Unity, which reads the project's layer settings.
		/// </summary>
		public static int NameToLayer(string layerName) { return Array.IndexOf(s_Names, layerName); }
	}

	public struct SortingLayer
	{
		static readonly List<string> s_Layers = new List<string> { "Default" };
		int m_Id;
		public int id { get { return m_Id; } }
		public string name { get { return IDToName(m_Id); } }
		public int value { get { return GetLayerValueFromID(m_Id); } }
		static int Ensure(string name)
		{
			if (string.IsNullOrEmpty(name)) return 0;
			int i = s_Layers.IndexOf(name);
			if (i < 0) { s_Layers.Add(name); i = s_Layers.Count - 1; }
			return i;
		}
		/// <summary>
		/// An unknown name is added as a new sorting layer, unlike Unity, which knows only the
		/// layers set up in the project.
		/// </summary>
		public static int NameToID(string name) { return Ensure(name); }
		public static string IDToName(int id) { return id >= 0 && id < s_Layers.Count ? s_Layers[id] : "<unknown layer>"; }
		public static int GetLayerValueFromID(int id) { return id; }
		public static int GetLayerValueFromName(string name) { return Ensure(name); }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; set; }
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public Vector2 centroid { get; set; }
		public float distance { get; set; }
		public float fraction { get; set; }
		public Transform transform { get { return (object)collider == null ? null : collider.transform; } }
		public static implicit operator bool(RaycastHit2D hit) { return (object)hit.collider != null; }
	}

	// Abstract, as Unity adds only its shapes.
	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		public virtual Bounds bounds
		{
			get
			{
				Vector3 p = transform.TransformPoint(offset);
				return new Bounds(p, Vector3.zero);
			}
		}
		public virtual bool OverlapPoint(Vector2 point) { return bounds.Contains(new Vector3(point.x, point.y, bounds.center.z)); }

		// Distance along the 2D ray to this collider's outline (or 0 when the ray starts inside), or -1.
		internal virtual float Intersect(Vector2 origin, Vector2 dir, out Vector2 normal)
		{
			normal = -dir;
			if (OverlapPoint(origin)) return 0f;
			Bounds b = bounds;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector2 n = Vector2.zero;
			for (int i = 0; i < 2; i++)
			{
				float o = origin[i], d = dir[i], lo = b.min[i], hi = b.max[i];
				if (Math.Abs(d) < 1e-8f) { if (o < lo || o > hi) return -1f; continue; }
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				float sign = -1f;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; sign = 1f; }
				if (t1 > tmin) { tmin = t1; n = Vector2.zero; n[i] = sign; }
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return -1f;
			}
			if (tmax < 0f) return -1f;
			normal = n;
			return Math.Max(0f, tmin);
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		public override Bounds bounds
		{
			get
			{
				Vector2 h = size * 0.5f;
				Bounds b = new Bounds(transform.TransformPoint(offset - h), Vector3.zero);
				b.Encapsulate(transform.TransformPoint(offset + h));
				b.Encapsulate(transform.TransformPoint(offset + new Vector2(h.x, -h.y)));
				b.Encapsulate(transform.TransformPoint(offset + new Vector2(-h.x, h.y)));
				return b;
			}
		}
		public override bool OverlapPoint(Vector2 point)
		{
			Vector3 local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
			Vector2 d = (Vector2)local - offset;
			return Math.Abs(d.x) <= size.x * 0.5f && Math.Abs(d.y) <= size.y * 0.5f;
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		Vector2[][] m_Paths = { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };

		public Vector2[] points { get { return m_Paths[0]; } set { m_Paths = new[] { value ?? new Vector2[0] }; } }
		public int pathCount { get { return m_Paths.Length; } set { Array.Resize(ref m_Paths, value); for (int i = 0; i < value; i++) if (m_Paths[i] == null) m_Paths[i] = new Vector2[0]; } }
		public Vector2[] GetPath(int index) { return m_Paths[index]; }
		public override Bounds bounds
		{
			get
			{
				bool first = true;
				Bounds b = new Bounds(transform.position, Vector3.zero);
				foreach (Vector2[] path in m_Paths)
					foreach (Vector2 p in path)
					{
						Vector3 w = transform.TransformPoint(p + offset);
						if (first) { b = new Bounds(w, Vector3.zero); first = false; } else b.Encapsulate(w);
					}
				return b;
			}
		}
		public override bool OverlapPoint(Vector2 point)
		{
			Vector2 local = (Vector2)transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z)) - offset;
			bool inside = false;
			foreach (Vector2[] path in m_Paths)
				for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
					if ((path[i].y > local.y) != (path[j].y > local.y) && local.x < (path[j].x - path[i].x) * (local.y - path[i].y) / (path[j].y - path[i].y) + path[i].x)
						inside = !inside;
			return inside;
		}
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = -5;

		public static bool queriesHitTriggers { get; set; } = true;
		public static bool queriesStartInColliders { get; set; } = true;

		static IEnumerable<Collider2D> Live(int layerMask)
		{
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				if (!c.isActiveAndEnabled) continue;
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (c.isTrigger && !queriesHitTriggers) continue;
				yield return c;
			}
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return Raycast(origin, direction, distance, DefaultRaycastLayers); }
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) { return Raycast(origin, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
		{
			RaycastHit2D[] all = RaycastAll(origin, direction, distance, layerMask, minDepth, maxDepth);
			return all.Length > 0 ? all[0] : new RaycastHit2D();
		}
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
		{
			Vector2 dir = direction.normalized;
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			foreach (Collider2D c in Live(layerMask))
			{
				// The UI under a canvas is laid out in screen pixels, away from the world that a camera's ray crosses.
				if (OnCanvas(c.transform)) continue;
				float z = c.transform.position.z;
				if (z < minDepth || z > maxDepth) continue;
				Vector2 n;
				// Intersect tests the axis-aligned world bounds, not the exact outline, because
				// neither BoxCollider2D nor PolygonCollider2D overrides it. A ray can therefore
				// hit a rotated box's corners or a polygon's empty areas, unlike Unity, which
				// casts against the exact shape.
				float t = c.Intersect(origin, dir, out n);
				if (t < 0f || t > distance) continue;
				if (t == 0f && !queriesStartInColliders) continue;
				hits.Add(new RaycastHit2D { collider = c, point = origin + dir * t, normal = n, distance = t, fraction = float.IsInfinity(distance) ? 0f : t / distance, centroid = origin + dir * t });
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
		public static RaycastHit2D GetRayIntersection(Ray ray) { return GetRayIntersection(ray, float.PositiveInfinity, DefaultRaycastLayers); }
		public static RaycastHit2D GetRayIntersection(Ray ray, float distance) { return GetRayIntersection(ray, distance, DefaultRaycastLayers); }
		public static RaycastHit2D GetRayIntersection(Ray ray, float distance, int layerMask)
		{
			RaycastHit2D[] all = GetRayIntersectionAll(ray, distance, layerMask);
			return all.Length > 0 ? all[0] : new RaycastHit2D();
		}
		static bool OnCanvas(Transform t)
		{
			for (; (object)t != null; t = t.parent) if ((object)t.gameObject.FindComponent(typeof(Canvas)) != null) return true;
			return false;
		}
		// Each collider lies in the plane z = its transform's z; the ray hits it where it crosses that plane inside the shape.
		public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance, int layerMask)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			foreach (Collider2D c in Live(layerMask))
			{
				// The UI under a canvas is laid out in screen pixels, away from the world that a camera's ray crosses.
				if (OnCanvas(c.transform)) continue;
				float z = c.transform.position.z;
				float t;
				if (Math.Abs(ray.direction.z) < 1e-8f) { if (Math.Abs(ray.origin.z - z) > 1e-4f) continue; t = 0f; }
				else t = (z - ray.origin.z) / ray.direction.z;
				if (t < 0f || t > distance) continue;
				Vector3 p = ray.GetPoint(t);
				if (!c.OverlapPoint(p)) continue;
				hits.Add(new RaycastHit2D { collider = c, point = p, normal = -(Vector2)ray.direction, distance = t, centroid = p });
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
	}
}
