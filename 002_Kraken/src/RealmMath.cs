/*
 * Integer segment tests on the tile grid. One overload checks whether two segments cross. The
 * other checks a segment against a RealmRange rectangle, using the rectangle's corners and the
 * first test.
 */
using UnityEngine;
using System;

public class RealmMath {
	public static bool Intersect(RealmCoordinate m1, RealmCoordinate m2, RealmCoordinate n1, RealmCoordinate n2) {
		Vector2 mu = new Vector2(m2.x - m1.x, m2.y - m1.y);
		Vector2 n = new Vector2(n1.x - n2.x, n1.y - n2.y);
		Vector2 g = new Vector2(m1.x - n1.x, m1.y - n1.y);
		// With g = m1 - n1, the crossing point lies at t = d1 / d2 along m and s = d3 / d4 along
		// n. The sign branches check that 0 <= t, s <= 1 without dividing, and touching endpoints
		// count as a hit.
		float d1 = n.y * g.x - n.x * g.y;
		float d2 = mu.y * n.x - mu.x * n.y;
		float d3 = mu.x * g.y - mu.y * g.x;
		float d4 = mu.y * n.x - mu.x * n.y;
		bool intersect = true;
		// d2 and d4 are the same determinant. When it is near zero the segments are parallel or
		// collinear, and they are reported as not intersecting even if they overlap.
		if (Mathf.Abs(d2) < 0.0001f || Mathf.Abs(d4) < 0.0001f) {
			intersect = false;
		} else {
			if (d2 > 0) {
				if (d1 < 0 || d1 > d2) {
					intersect = false;
				}
			} else {
				if (d1 > 0 || d1 < d2) {
					intersect = false;
				}
			}

			if (intersect) {
				if (d4 > 0) {
					if (d3 < 0 || d3 > d4) {
						intersect = false;
					}
				} else {
					if (d3 > 0 || d3 < d4) {
						intersect = false;
					}
				}
			}
		}
		return intersect;
	}

	public static bool Intersect(RealmCoordinate m1, RealmCoordinate m2, RealmRange r) {
		// An endpoint inside the inclusive rectangle is enough. Otherwise the segment is tested
		// against the bottom, top, left and right edges.
		if (r.Contains(m1.x, m1.y) || r.Contains(m2.x, m2.y)) {
			return true;
		}
		RealmCoordinate c1 = r.BottomLeft;
		RealmCoordinate c2 = r.BottomRight;
		RealmCoordinate c3 = r.TopLeft;
		RealmCoordinate c4 = r.TopRight;
		return Intersect(m1, m2, c1, c2) || Intersect(m1, m2, c3, c4) || 
			Intersect(m1, m2, c1, c3) || Intersect(m1, m2, c2, c4);

	}
}
