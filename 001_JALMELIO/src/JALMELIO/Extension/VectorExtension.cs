using UnityEngine;

namespace JALMELIO.Extension
{
    public static class VectorExtension
    {
        /// <summary>
        /// Each component rounded down.
        /// </summary>
        public static Vector3 Floor(this Vector3 vector)
        {
            return new Vector3(Mathf.Floor(vector.x), Mathf.Floor(vector.y), Mathf.Floor(vector.z));
        }

        /// <summary>
        /// Each component rounded up.
        /// </summary>
        public static Vector3 Ceil(this Vector3 vector)
        {
            return new Vector3(Mathf.Ceil(vector.x), Mathf.Ceil(vector.y), Mathf.Ceil(vector.z));
        }
    }
}
