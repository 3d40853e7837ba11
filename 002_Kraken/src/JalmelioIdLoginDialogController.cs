/*
 * Checks an email and password as the user types, then hands them to the login controller to log
 * in or to link an account. Typing only clears errors and enables submit when the fields pass a
 * lenient check. Finishing an edit runs the same check but also shows the error and disables
 * submit, and submitting runs the strict check. While a request is pending, input and submit are
 * locked and a second submit is ignored until the callback unlocks them.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using TMPro;

/// <summary>
/// Dialog for logging in or linking an account by email and password; args[0] true means login,
/// otherwise (including no args) link.
/// </summary>
public class JalmelioIdLoginDialogController : KrakenDialogController
{
    public const int PASSWORD_MIN_LENGTH = 5;

    public JalmelioIdLoginController jalmelioIdLoginController;
    public GameObject closeButton;
    public CanvasGroup inputCanvasGroup;
    public TMP_InputField email;
    public TMP_InputField password;
    public GradientButton submit;
    public TMP_Text errorMessage;

    bool isLogin;

    public override void Setup(params object[] args)
    {
        // With no args, the dialog opens in link mode.
        isLogin = false;
        if (args.Length > 0)
        {
            // args[0] must be a bool when present; a value of any other type makes the cast throw.
            isLogin = (bool)args[0];
        }
    }

    public override void OnPush()
    {
        base.OnPush();
        ClearMessage();
        // Submit starts disabled and is enabled only by a passing check in the text handlers.
        submit.Actionable = false;
        inputCanvasGroup.interactable = true;
        // In login mode the dialog offers no close button of its own.
        closeButton.SetActive(!isLogin);
    }

    /// <summary>
    /// Never shows an error, so half-typed input does not flash messages; a failing check leaves
    /// submit as it was.
    /// </summary>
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

    public void OnLogin()
    {
        // A running indicator means a request is already in flight, so this tap is ignored.
        if (ActivityIndicatorController.IsRunning)
        {
            return;
        }

        string error;
        // The strict check rejects fields that the lenient check lets through; for example, both
        // fields left blank pass the lenient check but fail here.
        if(!ValidateInput(false, out error))
        { 
            ShowMessage(error);
        }
        else
        {
            // Read before the inputs are locked and passed on as plain strings.
            string usernameString = email.text;
            string passwordString = password.text;

            submit.Actionable = false;
            inputCanvasGroup.interactable = false;
            ActivityIndicatorController.StartActivityIndicator(gameObject, false);

            // Stops the indicator and unlocks the form; the same callback is given for both login
            // and link.
            Action successCallback = () => 
            {
                ActivityIndicatorController.StopActivityIndicator(gameObject);
                submit.Actionable = true;
                inputCanvasGroup.interactable = true;
            };

            if (isLogin)
            {
                jalmelioIdLoginController.Login(usernameString, passwordString, successCallback);
            }
            else
            {
                jalmelioIdLoginController.AttemptLink(usernameString, passwordString, successCallback);   
            }
        }
    }

    /// <summary>
    /// softCheck skips any field that is still empty, so an untouched field is not reported. The
    /// email is checked first, and only the first failure is returned.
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

        
        if(!softCheck || !string.IsNullOrEmpty(passwordString)) 	{
            // Only lengths below 5 fail, so a 5-character password passes.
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
