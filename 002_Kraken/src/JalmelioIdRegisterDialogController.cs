/*
 * Creates an account from an email, a password and a confirmation field, using the same lenient
 * and strict checks as the login dialog. Text changes and edit ends update the error and the
 * submit state. Registering runs the strict check, then calls account creation with the indicator
 * running and the input locked. On success an alert names the email and this dialog is hidden; on
 * failure the returned message is shown and the form unlocks. When the dialog is opened with true,
 * a login prompt lets the user switch to the login dialog.
 */
using UnityEngine;
using TMPro;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;


public class JalmelioIdRegisterDialogController : KrakenDialogController
{
    public const int PASSWORD_MIN_LENGTH = 5;

    public CanvasGroup inputCanvasGroup;
    public TMP_InputField email;
    public TMP_InputField password;
    public TMP_InputField passwordConfirm;
    public TMP_Text loginMessage;
    public GradientButton submit;
    public TMP_Text errorMessage;

    bool showLogin;

    public override void Setup(params object[] args)
    {
        showLogin = false;

        // args[0] must be a bool when present; with no args the login prompt stays hidden.
        if (args.Length >= 1)
        {
            showLogin = (bool)args[0];
        }
    }

    public override void OnPush()
    {
        base.OnPush();
        ClearMessage();
        submit.Actionable = false;
        inputCanvasGroup.interactable = true;
        loginMessage.gameObject.SetActive(showLogin);
    }

    public void OnTextValueChanged()
    {
        string error;
        if (ValidateInput(true, out error))
        {
            ClearMessage();
            submit.Actionable = true;
        }
    }

    public void OnTextEditEnded()
    {
        string error;
        if (ValidateInput(true, out error))
        {
            ClearMessage();
            submit.Actionable = true;
        }
        else
        {
            ShowMessage(error);
            submit.Actionable = false;
        }
    }

    public void OnRegister()
    {
        // Ignores taps while any activity indicator runs, and that includes this dialog's own
        // pending request.
        if (ActivityIndicatorController.IsRunning)
        {
            return;
        }

        string error;
        if (!ValidateInput(false, out error))
        {
            ShowMessage(error);
        }
        else
        {
            // Captured here so the success alert can name the email that was submitted.
            string usernameString = email.text;
            string passwordString = password.text;
            
            submit.Actionable = false;
            inputCanvasGroup.interactable = false;
            ActivityIndicatorController.StartActivityIndicator(gameObject, false);
            LinkManager.JalmelioId.CreateAccount(
                usernameString, 
                passwordString, 
                KrakenUtility.GetDefaultSuccessCallback<JObject>(gameObject, (data) =>
                {
                    // The alert is shown first, then this dialog is closed.
                    KrakenScreenController.Instance.ShowAlertModal(
                        "JALMELIO ID Created!", 
                        string.Format("The email address {0} has been associated with this account.", usernameString));
                    KrakenScreenController.Instance.HideDialog<JalmelioIdRegisterDialogController>();
                }), 
                (data, message) =>
                {
                    ActivityIndicatorController.StopActivityIndicator(gameObject);
                    ShowMessage(message);
                    submit.Actionable = true;
                    inputCanvasGroup.interactable = true;
                }, true);
        }
    }

    public void OnLogin()
    {
        if (ActivityIndicatorController.IsRunning)
        {
            return;
        }

        // Opens the login dialog with no argument, unlike the service selection dialog, which
        // passes true.
        KrakenScreenController.Instance.ShowDialog<JalmelioIdLoginDialogController>();
    }

    /// <summary>
    /// Checks run in the order email, password match, password length, and the first failure is
    /// returned. For example, "abc" in both password fields passes the match check and then fails
    /// on length.
    /// </summary>
    bool ValidateInput(bool softCheck, out string error)
    {
        string usernameString = email.text;
        string passwordString = password.text;
        error = null;

        if (!softCheck || !string.IsNullOrEmpty(usernameString))
        {
            if (!Regex.IsMatch(usernameString,
                    @"^([a-zA-Z0-9_'+*$%\^&!\.\-])+\@(([a-zA-Z0-9\-])+\.)+([a-zA-Z0-9:]{2,4})+$"))
            {
                error = "Email address is not valid";
                return false;
            }
        }

        // In lenient mode the passwords are compared only once both fields have text, so typing
        // the first one reports no mismatch. Strict mode compares even blank fields: two blanks
        // match and then fail the length check.
        if(!softCheck || (!string.IsNullOrEmpty(password.text) && !string.IsNullOrEmpty(passwordConfirm.text))) {
            if (password.text != passwordConfirm.text) {
                error = "Passwords don't match";
                return false;
            }
        }

        if(!softCheck || !string.IsNullOrEmpty(passwordString)) 	{
            // Lengths below 5 fail, and a length of exactly 5 passes.
            if (passwordString.Length < PASSWORD_MIN_LENGTH)
            {
                error = string.Format("Password must be greater than {0} characters", PASSWORD_MIN_LENGTH);
                return false;
            }
        }

        return true;
    }

    void ShowMessage(string message)
    {
        errorMessage.gameObject.SetActive(true);
        errorMessage.text = message;
    }

    void ClearMessage()
    {
        errorMessage.gameObject.SetActive(false);
    }
}
