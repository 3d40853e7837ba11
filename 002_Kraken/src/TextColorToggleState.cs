using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Text colours for a toggle's on and off states (a plain text, a TextMeshPro text, or both).
/// </summary>
[Serializable]
public class TextColorToggleState
{
    public Text text;
    public TMPro.TMP_Text tmpText;
    public Color onColor = Color.white;
    public Color offColor = Color.gray;
}
