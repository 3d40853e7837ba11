/*
 * Builds a matrix that takes points through the projection camera's perspective view and back out
 * through its orthographic form, then hands it to materials along with an ambience color. The
 * camera is first moved to a fixed offset behind the target point and its perspective
 * view-projection is read. It is then switched to orthographic to read the inverse mapping, and
 * finally switched back, so it ends in perspective mode.
 */
using UnityEngine;

public class UIProjectionCameraController : SingletonBehaviour<UIProjectionCameraController>
{
    [Header("Cameras")]
    public Camera uiProjectionCamera;

    private Vector3 uiProjectionCameraOffset;

    void Awake()
    {
        // The offset lies the far clip distance back along the camera's facing; it is computed
        // once from the rotation at Awake.
        uiProjectionCameraOffset = uiProjectionCamera.transform.rotation * new Vector3(0, 0, -uiProjectionCamera.farClipPlane);
    }
    public void SetupProjectionMatrixForMaterial(Material targetMaterial, Vector3 targetLocation, Color ambience)
    {
        uiProjectionCamera.transform.position = targetLocation + uiProjectionCameraOffset;

        uiProjectionCamera.orthographic = false;
        // Read in perspective mode: this maps world space to clip space.
        Matrix4x4 projectedCameraToWorldMatrix = uiProjectionCamera.nonJitteredProjectionMatrix * uiProjectionCamera.worldToCameraMatrix;

        uiProjectionCamera.orthographic = true;

        // Read right to left: world to perspective clip space, then back through the inverse
        // orthographic projection to camera space, then camera to world space.
        Matrix4x4 orthographicProjectingMatrix = uiProjectionCamera.cameraToWorldMatrix * Matrix4x4.Inverse(uiProjectionCamera.projectionMatrix) * projectedCameraToWorldMatrix;

        uiProjectionCamera.orthographic = false;

        targetMaterial.SetColor("_Ambience", ambience);
        targetMaterial.SetMatrix("_FORCED_MATRIX_VPiPiV", orthographicProjectingMatrix);
    }
    /// <summary>
    /// Same as the single-material version, but the matrix is computed once and applied to every
    /// material in the array.
    /// </summary>
    public void SetupProjectionMatrixForMaterials(Material[] targetMaterials, Vector3 targetLocation, Color ambience)
    {
        uiProjectionCamera.transform.position = targetLocation + uiProjectionCameraOffset;

        uiProjectionCamera.orthographic = false;
        Matrix4x4 projectedCameraToWorldMatrix = uiProjectionCamera.nonJitteredProjectionMatrix * uiProjectionCamera.worldToCameraMatrix;

        uiProjectionCamera.orthographic = true;

        Matrix4x4 orthographicProjectingMatrix = uiProjectionCamera.cameraToWorldMatrix * Matrix4x4.Inverse(uiProjectionCamera.projectionMatrix) * projectedCameraToWorldMatrix;

        // Restored to perspective, so callers find the camera in its usual mode.
        uiProjectionCamera.orthographic = false;

        for (int i = 0; i < targetMaterials.Length; i++)
        {
            Material material = targetMaterials[i];
            material.SetColor("_Ambience", ambience);
            material.SetMatrix("_FORCED_MATRIX_VPiPiV", orthographicProjectingMatrix);
        }
    }
}
