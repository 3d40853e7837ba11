using UnityEngine;

namespace JALMELIO.Extension
{
    public static class Ray2DExtension
    {
        /// <summary>
        /// Casts the ray through the closed polygon given by its points. Returns true if it hits an
        /// edge, and puts the nearest hit point along the ray into firstIntersection.
        /// </summary>
        public static bool Intersection(this Ray2D ray, Vector2[] polygon, ref Vector2? firstIntersection)
        {
            if (polygon == null || polygon.Length < 2)
            {
                return false;
            }

            Vector2 origin = ray.origin;
            Vector2 direction = ray.direction;
            float nearest = float.PositiveInfinity;

            for (int i = 0; i < polygon.Length; i++)
            {
                Vector2 a = polygon[i];
                Vector2 edge = polygon[(i + 1) % polygon.Length] - a;

                float denominator = Cross(direction, edge);
                if (Mathf.Abs(denominator) < 1e-6f)
                {
                    // Parallel to the edge: no single crossing point.
                    continue;
                }

                Vector2 toEdge = a - origin;
                float distance = Cross(toEdge, edge) / denominator;
                float along = Cross(toEdge, direction) / denominator;
                if (distance >= 0f && along >= 0f && along <= 1f && distance < nearest)
                {
                    nearest = distance;
                }
            }

            if (float.IsPositiveInfinity(nearest))
            {
                return false;
            }

            firstIntersection = ray.GetPoint(nearest);
            return true;
        }

        private static float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }
    }
}
