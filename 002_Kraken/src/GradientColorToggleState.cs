using System;
using UnityEngine;

/// <summary>
/// Gradient colours for a toggle's on and off states.
/// </summary>
[Serializable]
public class GradientColorToggleState
{
    public ColorGradient colorGradient;
    public Color onTopColor = Color.white;
    public Color onBottomColor = Color.white;
    public Color offTopColor = Color.gray;
    public Color offBottomColor = Color.gray;
}
