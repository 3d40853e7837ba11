using UnityEngine;

/// <summary>
/// Cost button that also names what paying does (buy, upgrade, speed up...).
/// </summary>
public class ActionCostButtonController : CostButtonController
{
    public enum Action
    {
        COST,
        BUY,
        UPGRADE,
        SPEEDUP,
        TRAIN,
        HEAL,
        RESEARCH,
    }

    public TMPro.TMP_Text actionText;

    public Action action { get; private set; }

    public void SetAction(Action action)
    {
        this.action = action;
        if (actionText != null)
        {
            actionText.text = action.ToString();
        }
    }
}
