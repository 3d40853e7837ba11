using UnityEngine;

namespace JALMELIO.Extension
{
    public static class TransformExtension
    {
        /// <summary>
        /// Resets the local position, rotation and scale.
        /// </summary>
        public static void SetToIndentity(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Parents the transform under parent and places it at location's position and rotation,
        /// with unit scale.
        /// </summary>
        public static void SnapTo(this Transform transform, Transform parent, Transform location)
        {
            transform.SetParent(parent, false);
            if (location != null)
            {
                transform.position = location.position;
                transform.rotation = location.rotation;
            }
            else
            {
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
            }
            transform.localScale = Vector3.one;
        }
    }
}
