using System;
using UnityEngine;

/// <summary>
/// A canvas group shown (and touchable) while a toggle is on, or while it is off.
/// </summary>
[Serializable]
public class CanvasGroupToggleState
{
    public CanvasGroup canvasGroup;
    /// <summary>
    /// True: shown while the toggle is on; false: shown while it is off.
    /// </summary>
    public bool enabledOn = true;
}
