/*
 * Every frame, scales up and fades a shadow sprite according to the summed local heights of a
 * tracked target and mesh; either one may be null and then adds nothing.
 */
using UnityEngine;

public class ShadowSpriteController : MonoBehaviour
{
    public SpriteRenderer shadow;
    public Transform shadowTransform;

    public Transform targetTransform;
    public Transform meshTransform;

    public float baseScale = 1.0f;

    public float scalingRatio = 0.1f;
    public float fadingRatio = 0.1f;

    public void TrackTargetMesh(Transform targetTransform, Transform meshTransform)
    {
        this.targetTransform = targetTransform;
        this.meshTransform = meshTransform;
    }

    public void StopTracking()
    {
        this.targetTransform = null;
        this.meshTransform = null;
    }

    void Update()
    {
        float heightDelta = 0;

        if (targetTransform != null)
        {
            heightDelta += targetTransform.localPosition.y;
        }

        if (meshTransform != null)
        {
            heightDelta += meshTransform.localPosition.y;
        }

        // Height can only grow the shadow beyond baseScale, while alpha falls linearly to 0; for
        // example, height 4 with both ratios at 0.1 gives scale 1.4 and alpha 0.6, and the shadow
        // is invisible from height 10 up.
        float scale = baseScale + Mathf.Max(heightDelta * scalingRatio, 0);
        float alpha = 1 - Mathf.Clamp(heightDelta * fadingRatio, 0, 1);

        shadowTransform.localScale = new Vector3(scale, scale, 1);
        shadow.color = new Color(1, 1, 1, alpha);
    }
}
