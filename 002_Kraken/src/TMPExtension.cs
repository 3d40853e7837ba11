/*
 * Turns a TextMesh Pro color gradient preset into a VertexGradient with the same four corner
 * colors.
 */
using UnityEngine;

using TMPro;

public static class TMPExtension
{    
    public static VertexGradient ToVertexGradient(this TMP_ColorGradient preset)
    {
        return new VertexGradient(preset.topLeft, preset.topRight, preset.bottomLeft, preset.bottomRight);
    }
}
