/*
 * An inclusive rectangle of tile coordinates, with Left to Right on x and Bottom to Top on y. It
 * offers corner coordinates, union and intersection, in-place clamping, shifting and growing, and
 * a tile count. Invalid has Right below Left and Top below Bottom, so IsValid is false for it.
 * Results of Min or Bound can also end up invalid when the rectangles do not overlap. Equality and
 * hashing both use all four edges.
 */
using UnityEngine;
using System;

public struct RealmRange {
	public int Left;
	public int Right;
	public int Bottom;
	public int Top;

	public static RealmRange Invalid = new RealmRange() {
		Left = -1,
		Right = -2,
		Bottom = -1,
		Top = -2
	};

	public RealmCoordinate BottomLeft {
		get {
			return new RealmCoordinate {
				x = Left,
				y = Bottom
			};
		}
	}

	public RealmCoordinate BottomRight {
		get {
			return new RealmCoordinate {
				x = Right,
				y = Bottom
			};
		}
	}

	public RealmCoordinate TopLeft {
		get {
			return new RealmCoordinate {
				x = Left,
				y = Top
			};
		}
	}

	public RealmCoordinate TopRight {
		get {
			return new RealmCoordinate {
				x = Right,
				y = Top
			};
		}
	}

	/// <summary>
	/// Returns the bounding box that covers both ranges.
	/// </summary>
	public static RealmRange Max(RealmRange rr1, RealmRange rr2) {
		return new RealmRange {
			Left = Mathf.Min(rr1.Left, rr2.Left),
			Right = Mathf.Max(rr1.Right, rr2.Right),
			Bottom = Mathf.Min(rr1.Bottom, rr2.Bottom),
			Top = Mathf.Max(rr1.Top, rr2.Top)
		};
	}

	/// <summary>
	/// Returns the overlap of both ranges. Disjoint inputs give a range that fails IsValid.
	/// </summary>
	public static RealmRange Min(RealmRange rr1, RealmRange rr2) {
		return new RealmRange {
			Left = Mathf.Max(rr1.Left, rr2.Left),
			Right = Mathf.Min(rr1.Right, rr2.Right),
			Bottom = Mathf.Max(rr1.Bottom, rr2.Bottom),
			Top = Mathf.Min(rr1.Top, rr2.Top)
		};
	}

	public bool Contains(int x, int y) {
		return x >= Left && x <= Right && y >= Bottom && y <= Top;
	}

	public override bool Equals(object obj) {
		if (obj is RealmRange) {
			RealmRange r = (RealmRange) obj;
			return r.Left == Left && r.Right == Right && r.Bottom == Bottom && r.Top == Top;
		}
		return false;
	}

	/// <summary>
	/// Both sides are inclusive, so Left 2 and Right 4 give a width of 3. For a range that is not
	/// valid the factors can be zero or negative, and two negative factors such as -2 and -2 give
	/// 4, so check IsValid first.
	/// </summary>
	public int Count {
		get {
			return (Right - Left + 1) * (Top - Bottom + 1);
		}
	}

	/// <summary>
	/// Intersects this range, in place, with the given bounds.
	/// </summary>
	public void Bound(int left, int right, int bottom, int top) {
		Left = Mathf.Max(Left, left);
		Right = Mathf.Min(Right, right);
		Bottom = Mathf.Max(Bottom, bottom);
		Top = Mathf.Min(Top, top);
	}


	public static RealmRange Shift(RealmRange range, int x, int y) {
		return new RealmRange {
			Left = range.Left + x,
			Right = range.Right + x,
			Bottom = range.Bottom + y,
			Top = range.Top + y
		};
	}

	/// <summary>
	/// Moves each edge outward by its own amount, and a negative amount moves it inward. For
	/// example, Extend(r, 1, 1, 0, 0) widens r by one tile on each side.
	/// </summary>
	public static RealmRange Extend(RealmRange range, int left, int right, int bottom, int top) {
		return new RealmRange {
			Left = range.Left - left,
			Right = range.Right + right,
			Bottom = range.Bottom - bottom,
			Top = range.Top + top
		};
	}

	public bool IsValid {
		get {
			return Left <= Right && Bottom <= Top;
		}
	}

	public override string ToString() {
		return string.Format ("[RealmRange: ({0}, {1}) - ({2}, {3})]", Left, Bottom, Right, Top);
	}

	/// <summary>
	/// Uses the 17/23 multiply-and-add pattern over the same four fields that Equals compares, so
	/// equal ranges hash the same.
	/// </summary>
	public override int GetHashCode() {
		int hash = 17;
		hash = hash * 23 + Left.GetHashCode();
		hash = hash * 23 + Right.GetHashCode();
		hash = hash * 23 + Top.GetHashCode();
		hash = hash * 23 + Bottom.GetHashCode();
		return hash;
	}

	public static bool operator ==(RealmRange r1, RealmRange r2) {
		return r1.Equals(r2);
	}

	public static bool operator !=(RealmRange r1, RealmRange r2) {
		return !r1.Equals(r2);
	}
}
