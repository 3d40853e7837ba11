// Stand-in for DOTween's path (DG.Tweening.Plugins.Core.PathCore.Path): waypoints turned into a polyline walked at constant speed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Plugins.Core.PathCore
{
	public class Path
	{
		public PathType type;
		public Vector3[] wps;
		public float length;

		private readonly int resolution;
		private readonly List<Vector3> points = new List<Vector3>();
		private readonly List<float> distances = new List<float>();
		private readonly List<int> segments = new List<int>();

		public Path(PathType type, Vector3[] waypoints, int resolution)
		{
			this.type = type;
			wps = waypoints;
			this.resolution = Math.Max(1, resolution);
		}

		/// <summary>Lays out the polyline from the tween's start point through the waypoints.</summary>
		internal void Build(Vector3 start, bool closed)
		{
			var all = new List<Vector3> { start };
			all.AddRange(wps);
			if (closed) all.Add(start);
			points.Clear();
			distances.Clear();
			segments.Clear();
			points.Add(start);
			distances.Add(0f);
			segments.Add(0);
			length = 0f;
			for (int i = 0; i < all.Count - 1; i++)
			{
				int steps = type == PathType.CatmullRom ? resolution : 1;
				for (int s = 1; s <= steps; s++)
				{
					float u = s / (float)steps;
					Vector3 p = type == PathType.CatmullRom
						? CatmullRom(all[Math.Max(i - 1, 0)], all[i], all[i + 1], all[Math.Min(i + 2, all.Count - 1)], u)
						: Vector3.LerpUnclamped(all[i], all[i + 1], u);
					length += Vector3.Distance(points[points.Count - 1], p);
					points.Add(p);
					distances.Add(length);
					segments.Add(i);
				}
			}
		}

		/// <summary>The point at a share (0..1) of the path's length.</summary>
		internal Vector3 GetPoint(float perc, out int waypoint)
		{
			waypoint = 0;
			if (points.Count == 1 || length <= 0f) return points[points.Count - 1];
			float d = Mathf.Clamp01(perc) * length;
			for (int i = 1; i < points.Count; i++)
			{
				if (distances[i] >= d)
				{
					waypoint = segments[i];
					float span = distances[i] - distances[i - 1];
					float u = span <= 0f ? 1f : (d - distances[i - 1]) / span;
					return Vector3.LerpUnclamped(points[i - 1], points[i], u);
				}
			}
			waypoint = segments[segments.Count - 1];
			return points[points.Count - 1];
		}

		private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			float t2 = t * t, t3 = t2 * t;
			return 0.5f * ((2f * p1) + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
		}
	}
}
