/*
 * Works out which grid tiles a camera can see inside a min/max coordinate rectangle and keeps them
 * as packed RealmCoordinate indices. Cull walks the rows from the top row down. In each row it
 * moves a left and a right bound inward until a probe point projects inside the viewport, and that
 * row's visible span becomes the search bound for the next row. It then adds the parent tile of
 * every visible tile that has one, and reports whether the set differs from the previous call.
 * Contains, Count and the enumerator read the set left by the most recent Cull.
 */
using UnityEngine;
using System.Collections.Generic;

public class RealmFrustumRange {
	public static readonly float TILE_SIZE = 4.26f;

	/// <summary>
	/// The set filled by the last Cull. lastRenderedCoordinateIndices is a snapshot of the set
	/// before that call and is used only to detect changes.
	/// </summary>
	private HashSet<int> renderedCoordinateIndices = new HashSet<int>();
	private HashSet<int> lastRenderedCoordinateIndices = new HashSet<int>();

	/// <summary>
	/// The struct enumerator lets a caller run foreach without allocating. Calling Cull during that
	/// enumeration changes the set underneath it.
	/// </summary>
	public HashSet<int>.Enumerator GetEnumerator() {
		return renderedCoordinateIndices.GetEnumerator();
	}

	public int Count {
		get {
			return renderedCoordinateIndices.Count;
		}
	}

	public bool Contains(RealmCoordinate coordinate) {
		return Contains(coordinate.ToIndex());
	}

	public bool Contains(int index) {
		return renderedCoordinateIndices.Contains(index);
	}

	public bool Cull(Camera camera, RealmCoordinate min, RealmCoordinate max, Transform groundTransform) {
		// The set is copied before the clear below, because the change test needs the previous
		// contents.
		lastRenderedCoordinateIndices.Clear();
		foreach (int index in renderedCoordinateIndices) {
			lastRenderedCoordinateIndices.Add(index);
		}
		bool changed = false;
		renderedCoordinateIndices.Clear();
		int minX = min.x;
		int minY = min.y;
		int maxX = max.x;
		int maxY = max.y;
		int numSteps = maxY - minY + 1;
		// When maxY < minY the method returns here with the set already cleared, so the range ends
		// up empty.
		if (numSteps < 1) {
			return false;
		}
		float tileSize = RealmLayoutTileController.TILE_SIZE;
		// With these offsets, a left probe sits at x = (c + 1) * tileSize and a right probe at x =
		// c * tileSize, which are the inner edges of the column. The top row is probed at y = maxY
		// * tileSize, and the later rows at y = (r + 1) * tileSize.
		float tileYOffset = 0.5f;
		float tileXOffset = 0.5f;

		int leftCoord = minX;
		int rightCoord = maxX;

		// The ground's z position, scaled by tile size, is used as the local z of each probe. The
		// point is then moved to world space with TransformPoint before it is projected.
		float y = groundTransform.position.z;

		// Top row.
		Vector3 p = new Vector3((leftCoord + 0.5f + tileXOffset) * tileSize, (maxY + 0.5f - tileYOffset) * tileSize, y * tileSize);
		Vector3 viewportPoint = camera.WorldToViewportPoint(groundTransform.TransformPoint(p));
		// leftCoord moves right until its probe is in view or passes rightCoord.
		while (!IsPointInViewport(viewportPoint) && leftCoord <= rightCoord) {
			++leftCoord;
			p = new Vector3((leftCoord + 0.5f + tileXOffset) * tileSize, (maxY + 0.5f - tileYOffset) * tileSize, y * tileSize);
			viewportPoint = camera.WorldToViewportPoint(groundTransform.TransformPoint(p));
		} 	

		p = new Vector3((rightCoord + 0.5f - tileXOffset) * tileSize, (maxY + 0.5f - tileYOffset) * tileSize, y * tileSize);
		viewportPoint = camera.WorldToViewportPoint(groundTransform.TransformPoint(p));
		while (!IsPointInViewport(viewportPoint) && leftCoord <= rightCoord) {
			--rightCoord;
			p = new Vector3((rightCoord + 0.5f - tileXOffset) * tileSize, (maxY + 0.5f - tileYOffset) * tileSize, y * tileSize);
			viewportPoint = camera.WorldToViewportPoint(groundTransform.TransformPoint(p));
		}

		// Tiles are added only when the span covers at least two columns. For example, left 3 and
		// right 7 add the five tiles 3 to 7, but left equal to right adds nothing and leaves the
		// bounds unchanged.
		int numStepsVisible = rightCoord - leftCoord;
		if (numStepsVisible > 0) {
			for (int c = leftCoord; c <= rightCoord; ++c) {
				int index = RealmCoordinate.IndexFromCoordinates(c, maxY);
				renderedCoordinateIndices.Add(index);
				if (!changed && !lastRenderedCoordinateIndices.Contains(index)) {
					changed = true;
				}
			}
			// Lower rows search only inside this row's visible span.
			minX = leftCoord;
			maxX = rightCoord;
		}

		for (int r = maxY - 1; r >= minY; --r) {
			// Each row starts from the narrowest span found so far, not from the original min and
			// max.
			leftCoord = minX;
			rightCoord = maxX;

			// Left corner.
			p = new Vector3((leftCoord + 0.5f + tileXOffset) * tileSize, (r + 0.5f + tileYOffset) * tileSize, y * tileSize);
			viewportPoint = camera.WorldToViewportPoint(groundTransform.TransformPoint(p));
			while (!IsPointInViewport(viewportPoint) && leftCoord <= rightCoord) {
				++leftCoord;
				p = new Vector3((leftCoord + 0.5f + tileXOffset) * tileSize, (r + 0.5f + tileYOffset) * tileSize, y * tileSize);
				viewportPoint = camera.WorldToViewportPoint(groundTransform.TransformPoint(p));
			} 

			// Right corner.
			p = new Vector3((rightCoord + 0.5f - tileXOffset) * tileSize, (r + 0.5f + tileYOffset) * tileSize, y * tileSize);
			viewportPoint = camera.WorldToViewportPoint(groundTransform.TransformPoint(p));
			while (!IsPointInViewport(viewportPoint) && leftCoord <= rightCoord) {
				--rightCoord;
				p = new Vector3((rightCoord + 0.5f - tileXOffset) * tileSize, (r + 0.5f + tileYOffset) * tileSize, y * tileSize);
				viewportPoint = camera.WorldToViewportPoint(groundTransform.TransformPoint(p));
			}

			numStepsVisible = rightCoord - leftCoord;
			if (numStepsVisible > 0) {
				for (int c = leftCoord; c <= rightCoord; ++c) {
					int index = RealmCoordinate.IndexFromCoordinates(c, r);
					renderedCoordinateIndices.Add(index);
					if (!changed && !lastRenderedCoordinateIndices.Contains(index)) {
						changed = true;
					}
				}
				minX = leftCoord;
				maxX = rightCoord;
			}
		}

		// The greater issue we have with culling the map is that if we have a building that is bigger than one tile,
		// we only want to render it if we see the parent tile. The easy fix is that whenever we want to render a tile,
		// we also want to render the parent. 
		HashSet<int> parentTileIndices = new HashSet<int>();
		// Each visible tile is decoded and looked up in RealmStore's current world map. A parent
		// coordinate other than -1 on both axes queues the parent's index.
		foreach (int newCoordinateIndex in renderedCoordinateIndices) {
			int tileX;
			int tileY;
			RealmCoordinate.CoordinatesFromIndex(newCoordinateIndex, out tileX, out tileY);
			RealmMapTileData tileData = Singleton<RealmStore>.Instance.currentWorldMap.GetTileData(tileX, tileY);
			if (tileData.parentTileX != -1 && tileData.parentTileY != -1) {
				int parentTileIndex = RealmCoordinate.IndexFromCoordinates(tileData.parentTileX, tileData.parentTileY);
				if (!renderedCoordinateIndices.Contains(parentTileIndex) && !parentTileIndices.Contains(parentTileIndex)) {
					parentTileIndices.Add(parentTileIndex);
				}
			}
		}
		// It is invalid to modify a collection while iterating through it.
		foreach (int parentTileIndex in parentTileIndices) {
			renderedCoordinateIndices.Add(parentTileIndex);
		}

		// New tiles are flagged inside the row loops, but removed tiles and added parents show up
		// only here. For example, a previous set {a, b, c} and a new set {a, b} differ in count, 3
		// against 2.
		if (!changed && renderedCoordinateIndices.Count != lastRenderedCoordinateIndices.Count) {
			changed = true;
		}

		return changed;
	}

	/// <summary>
	/// A positive z means the point is in front of the camera. The x and y values are viewport
	/// fractions, with the bounds inclusive.
	/// </summary>
	private bool IsPointInViewport(Vector3 viewportPoint) {
		bool onFrontOfCamera = viewportPoint.z > 0;
		return onFrontOfCamera && (0 <= viewportPoint.x && viewportPoint.x <= 1 && 0 <= viewportPoint.y && viewportPoint.y <= 1);
	}
}
