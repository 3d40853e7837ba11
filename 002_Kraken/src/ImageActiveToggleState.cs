using System;
using UnityEngine.UI;

/// <summary>
/// An image enabled while a toggle is on, or while it is off.
/// </summary>
[Serializable]
public class ImageActiveToggleState
{
    public Image image;
    public bool enabledOn = true;
}
