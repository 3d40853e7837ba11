/*
 * Holds an integer tile coordinate and packs it into one int key, with x in the high 16 bits and y
 * in the low 16. RealmFrustumRange stores visible tiles as these keys and unpacks them again.
 * Minimize and Maximize pull a running corner toward another coordinate in place, and Empty marks
 * an unset coordinate. The struct also hands out an equality comparer for RealmMapBiome values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public struct RealmCoordinate {
	private static readonly int InvalidCoordinate = -1;
	/// <summary>
	/// Empty has -1 on both axes.
	/// </summary>
	public static readonly RealmCoordinate Empty = new RealmCoordinate {
		x = InvalidCoordinate,
		y = InvalidCoordinate
	};

	public int x;
	public int y;

	public RealmCoordinate(int x, int y) {
		this.x = x;
		this.y = y;
	}

	public RealmCoordinate Copy() {
		return new RealmCoordinate {
			x = this.x,
			y = this.y
		};
	}

	public override bool Equals(object obj) {
		if (obj is RealmCoordinate) {
			RealmCoordinate c = (RealmCoordinate) obj;
			return c.x == this.x && c.y == this.y;
		}
		return false;
	}

	public override string ToString() {
		return ToString(x, y);
	}

	public static string ToString(int x, int y) {
		return string.Format("X: {0} Y: {1}", x, y);
	}

	/// <summary>
	/// 8 * sizeof(short) is 16. The cast to short sign-extends each half, so a y of -1 stored as
	/// 0xFFFF comes back as -1.
	/// </summary>
	public static void CoordinatesFromIndex(int index, out int x, out int y) {
		int mask = 0xFFFF;
		x = (short) ((index >> (8 * sizeof (short))) & mask);
		y = (short) (index & mask);
	}

	public static int IndexFromCoordinates(int x, int y) {
		int mask = 0xFFFF;
		// y is masked to its low 16 bits and x is shifted into the high 16. For example, (3, 5)
		// gives 3 * 65536 + 5 = 196613. Coordinates only round-trip through CoordinatesFromIndex
		// while both fit in a short.
		int index = (x << (8 * sizeof (short))) + (y & mask);
		return index;
	}

	public int ToIndex() {
		return IndexFromCoordinates(x, y);
	}

	/// <summary>
	/// Each axis is updated on its own, so the result can mix x from one coordinate and y from
	/// another, as a bounding-box minimum corner needs.
	/// </summary>
	public void Minimize(RealmCoordinate coordinate) {
		if (coordinate.x < x) {
			x = coordinate.x;
		}
		if (coordinate.y < y) {
			y = coordinate.y;
		}
	}

	public void Maximize(RealmCoordinate coordinate) {
		if (coordinate.x > x) {
			x = coordinate.x;
		}
		if (coordinate.y > y) {
			y = coordinate.y;
		}
	}

	/// <summary>
	/// Compares RealmMapBiome values with == and hashes each one by its integer value.
	/// </summary>
	private class EqualityComparer : IEqualityComparer<RealmMapBiome> {
		public EqualityComparer() {}

		public bool Equals(RealmMapBiome x, RealmMapBiome y) {
			return x == y;
		}

		public int GetHashCode(RealmMapBiome obj) {
			return (int) obj;
		}
	}

	public static IEqualityComparer<RealmMapBiome> GetEqualityComparer() {
		return new EqualityComparer();
	}

	public static bool operator ==(RealmCoordinate c1, RealmCoordinate c2) {
		return c1.Equals(c2);
	}

	public static bool operator !=(RealmCoordinate c1, RealmCoordinate c2) {
		return !c1.Equals(c2);
	}
}
