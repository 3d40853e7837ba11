/*
 * Shows a confirmation for spending jewels on an action and runs the caller's callback on confirm
 * or cancel. Setup fills the title, message and button labels from the action name, task text and
 * price, and stores both callbacks. The action button runs its callback and then hides the modal;
 * closing hides first and then runs the cancel callback.
 */
using System;
using JALMELIO.Utility;
using UnityEngine.UI;

public class JewelConfirmationModalController : KrakenModalController
{
    public delegate void JewelActionCallback();

    public Text title;
    public Text message;
    public Text buttonTitle;
    public Text buttonCost;

    private JewelActionCallback actionCallback;
    private JewelActionCallback cancelCallback;

    public override void Setup(params object[] args)
    {
        // The cancel callback is optional, so four arguments is the minimum. With fewer, only an
        // error is logged, and the labels and callbacks keep their earlier values.
        if (args.Length < 4)
        {
            Logging.LogError("{0}: at least 4 parameters expected [(string) action, (string) task, (int) price, (JewelActionCallback) actionCallback, (JewelActionCallback) cancelCallback = null], got {1}", Logging.GetLogPrefix(this), args.Length);
        }
        else
        {
            string action = args[0].ToString();
            string task = args[1].ToString();
            int price = Convert.ToInt32(args[2]);
            actionCallback = (JewelActionCallback) args[3];

            if (args.Length >= 5)
            {
                cancelCallback = (JewelActionCallback) args[4];
            }
            else
            {
                cancelCallback = null;
            }

            string formattedPrice = KrakenUtility.FormatDecimal(price, true, true);

            title.text = string.Format("{0}?", action);
            // The word follows the price: 0 or 1 gives "jewel" and 3 gives "jewels".
            message.text = string.Format("{0}\nfor {1} {2}", task, formattedPrice, price > 1 ? "jewels" : "jewel");
            buttonTitle.text = action;
            buttonCost.text = formattedPrice;
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        AudioController.Instance.PlayNotificationConfirm();
    }

    public override void OnHide()
    {
        // Hiding drops the action callback so it cannot fire after the modal closes; the cancel
        // callback stays set, which lets OnCloseButtonClicked run it after hiding.
        actionCallback = null;
        base.OnHide();
    }

    public void OnActionButtonClicked()
    {
        if (actionCallback != null)
        {
            actionCallback();
        }

        KrakenScreenController.Instance.HideModal<JewelConfirmationModalController>();
    }

    public void OnCloseButtonClicked()
    {
        KrakenScreenController.Instance.HideModal<JewelConfirmationModalController>();

        if (cancelCallback != null)
        {
            cancelCallback();
        }
    }
}
