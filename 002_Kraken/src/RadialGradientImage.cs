using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Image drawn with a radial gradient: its radius and centre offset go to the material's
/// _Radius and _Offset properties.
/// </summary>
public class RadialGradientImage : Image
{
    [SerializeField] private float radius = 0.5f;
    [SerializeField] private Vector2 offset = Vector2.zero;

    public float Radius
    {
        get { return radius; }
        set
        {
            radius = value;
            ApplyToMaterial();
        }
    }

    public Vector2 Offset
    {
        get { return offset; }
        set
        {
            offset = value;
            ApplyToMaterial();
        }
    }

    private void ApplyToMaterial()
    {
        Material target = material;
        if (target == null)
        {
            return;
        }
        if (target.HasProperty("_Radius"))
        {
            target.SetFloat("_Radius", radius);
        }
        if (target.HasProperty("_Offset"))
        {
            target.SetVector("_Offset", new Vector4(offset.x, offset.y, 0f, 0f));
        }
    }
}
