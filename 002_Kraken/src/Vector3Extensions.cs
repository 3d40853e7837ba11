/*
 * Squared Euclidean distance between two vectors, skipping the square root, so compare the result
 * against squared thresholds.
 */
using UnityEngine;

public static class Vector3Extensions 
{
	public static float GetSquaredDistance(this Vector3 a, Vector3 b)
	{
		float xDiff = a.x - b.x;
		float yDiff = a.y - b.y;
		float zDiff = a.z - b.z;
		return xDiff*xDiff+yDiff*yDiff+zDiff*zDiff;
	}
}
