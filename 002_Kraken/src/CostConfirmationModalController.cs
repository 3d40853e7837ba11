/*
 * Modal that asks the player to confirm a resource cost. Setup reads six positional arguments:
 * title, message, resource type and cost as ints, an action code and a callback. It shows the
 * resource icon and either the plain cost button or the labelled action button. The callback is
 * cleared on hide, so a later click does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class CostConfirmationModalController : KrakenModalController
{
    #region Inspector Variables
    public TMP_Text title;
    public TMP_Text message;
    public Image icon;
    public CostButtonController costButton;
    public ActionCostButtonController actionButton;
    #endregion


    private System.Action callback;

    #region Lifecycle

    public override void Setup(params object[] args)
    {
        string titleString = args[0].ToString();
        string messageString = args[1].ToString();
        title.text = titleString;
        message.text = messageString;

        // Set icon to the resource icon
        ExtendedResourceType resourceType = (ExtendedResourceType)(int)args[2];
        Sprite iconSprite = null;
        // JADE uses the JEWEL icon with id 1; any other resource uses the RESOURCE icon whose id
        // is its base type.
        if(resourceType == ExtendedResourceType.JADE)
        {
            iconSprite = AssetStore.Instance.GetRewardIconAsset(this, Reward.Type.JEWEL, 1, SizeVarientSprite.Size.LARGE);
        }
        else
        {
            iconSprite = AssetStore.Instance.GetRewardIconAsset(this, Reward.Type.RESOURCE, (int)resourceType.ToBaseType(), SizeVarientSprite.Size.LARGE);
        }
        icon.sprite = iconSprite;

        int cost = (int)args[3];
        ActionCostButtonController.Action action = (ActionCostButtonController.Action)(int)args[4];

        // COST shows the plain cost button; any other action shows the action button set to that
        // action.
        if(action == ActionCostButtonController.Action.COST)
        {
            costButton.gameObject.SetActive(true);
            costButton.Setup(cost, resourceType);
            actionButton.gameObject.SetActive(false);
        }
        else
        {
            costButton.gameObject.SetActive(false);
            actionButton.gameObject.SetActive(true);
            actionButton.Setup(cost, resourceType);
            actionButton.SetAction(action);
        }

        // "as" leaves the callback null when args[5] is not an Action, so the button then does
        // nothing.
        callback = args[5] as System.Action;
    }

    public override void OnHide() {
        this.callback = null;
        base.OnHide();
    }

    #endregion

    #region Controller Methods
    public void OnButtonClicked()
    {
        // The callback is copied into a local before hiding, so clearing the field in OnHide
        // cannot lose it before it is called.
        System.Action confirmCallback = this.callback;
        if (confirmCallback != null) {
            KrakenScreenController.Instance.HideModal<CostConfirmationModalController>();
            confirmCallback();
        }
    }
    #endregion
}
