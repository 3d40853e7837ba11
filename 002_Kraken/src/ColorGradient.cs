using UnityEngine;

/// <summary>
/// Vertical two-colour gradient over a UI graphic, top colour to bottom colour.
/// </summary>
public class ColorGradient : MonoBehaviour
{
    public Color topColor = Color.white;
    public Color bottomColor = Color.white;

    public void SetGradient(Color top, Color bottom)
    {
        topColor = top;
        bottomColor = bottom;
    }
}
