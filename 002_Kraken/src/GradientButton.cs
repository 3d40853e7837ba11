using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Button drawn with a colour gradient; while not actionable it shows the inactive gradient and a
/// press does nothing.
/// </summary>
public class GradientButton : Button
{
    public ColorGradient gradient;
    public Color activeTopColor = Color.white;
    public Color activeBottomColor = Color.white;
    public Color inactiveTopColor = Color.gray;
    public Color inactiveBottomColor = Color.gray;

    private bool actionable = true;

    public bool Actionable
    {
        get { return actionable; }
        set
        {
            actionable = value;
            if (gradient != null)
            {
                gradient.SetGradient(value ? activeTopColor : inactiveTopColor, value ? activeBottomColor : inactiveBottomColor);
            }
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (actionable)
        {
            base.OnPointerClick(eventData);
        }
    }
}
