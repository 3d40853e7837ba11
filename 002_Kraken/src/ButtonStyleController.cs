using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Button whose look comes from a ButtonStyleEnum (sprite, font and text colour of the matching
/// ButtonAsset). An unactionable button still takes presses but runs its unactionable action (an
/// explanation) instead of its click listeners, and shows the inactive sprite.
/// </summary>
public class ButtonStyleController : Button
{
    public ButtonStyleEnum style = ButtonStyleEnum.BUTTON_STYLE_NONE;
    public Text label;
    public TMPro.TMP_Text tmpLabel;

    private bool actionable = true;
    private Action unactionableAction;

    public bool Actionable
    {
        get { return actionable; }
        set
        {
            actionable = value;
            ApplyStyle();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        ApplyStyle();
    }

    public void SetStyle(ButtonStyleEnum style)
    {
        this.style = style;
        ApplyStyle();
    }

    /// <summary>
    /// The action run by a press while the button is not actionable.
    /// </summary>
    public void SetUnactionableAction(Action action)
    {
        unactionableAction = action;
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (!actionable)
        {
            if (IsActive() && IsInteractable() && unactionableAction != null)
            {
                unactionableAction();
            }
            return;
        }
        base.OnPointerClick(eventData);
    }

    private void ApplyStyle()
    {
        AssetContainerController container = SingletonBehaviour<AssetContainerController>.Instance;
        if (container == null || container.uiAsset == null)
        {
            return;
        }
        UIAssetContainer.ButtonAsset asset = container.uiAsset.GetButtonAsset(style);
        if (asset == null)
        {
            return;
        }

        Image buttonImage = image;
        if (buttonImage != null)
        {
            Sprite sprite = actionable || asset.buttonInactive == null ? asset.buttonActive : asset.buttonInactive;
            if (sprite != null)
            {
                buttonImage.sprite = sprite;
            }
        }
        if (label != null)
        {
            if (asset.font != null)
            {
                label.font = asset.font;
            }
            label.color = asset.textColor;
        }
        if (tmpLabel != null)
        {
            if (asset.tmpFont != null)
            {
                tmpLabel.font = asset.tmpFont;
            }
            if (asset.tmpMaterial != null)
            {
                tmpLabel.fontSharedMaterial = asset.tmpMaterial;
            }
            tmpLabel.color = asset.textColor;
        }
    }
}
