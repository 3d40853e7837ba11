/*
 * Collects a new username, checks it as it is typed, and asks the auth service to create the game
 * user. Setup must pass the login controller first, because both the success and the failure paths
 * of the create request hand control back to it. While the request is pending, the field and
 * button are locked and an activity indicator runs; a failure unlocks them and shows an error.
 */
using JALMELIO.Utility;
using Kraken.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewUserDialogController : KrakenDialogController
{
    public TMP_Text error;
    public InputField usernameField;
    public GradientButton button;
    public TMP_Text buttonText;

    public LoginController loginController { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        error.text = string.Empty;
        // Runs validation on whatever the field holds at start, so an empty field leaves the
        // button not actionable from the start.
        this.OnUsernameChanged();
    }

    public override void Setup(params object[] args)
    {
        loginController = (LoginController)args[0];
    }

    public void OnUsernameChanged()
    {
        string username = this.usernameField.text;

        bool buttonEnabled = true;

        // Checks run in order and the first match wins: empty shows no error, more than 16
        // characters is too long, fewer than 4 is too short, and a space is invalid. For example,
        // "ab cd" has 5 characters and fails only on the space.
        if (string.IsNullOrEmpty(username))
        {
            error.text = string.Empty;
            buttonEnabled = false;
        }
        else if(username.Length > 16)
        {
            error.text = "Username too long!";
            buttonEnabled = false;
        }
        else if(username.Length < 4)
        {
            error.text = "Username too short!";
            buttonEnabled = false;
        }
        else if(username.Contains(" "))
        {
            error.text = "Invalid character";
            buttonEnabled = false;
        }
        else
        {
            error.text = string.Empty;   
        }

        button.Actionable = buttonEnabled;
    }

    public void OnCreateButtonClicked()
    {
        AudioController.Instance.PlayInterfaceRegistrationCreateUser();
        usernameField.interactable = false;
        button.interactable = false;
        buttonText.text = "Loading...";
        error.text = string.Empty;

        ActivityIndicatorController.StartActivityIndicator(gameObject, true);

        KrakenAnswers.Instance.StartCreateUser("create");

        // On success the indicator stops and the login packet goes to the login controller; the
        // field and button stay locked.
        AuthManager.CreateGameUser<LoginPacket>(null, usernameField.text, delegate(LoginPacket packet)
        {
			KrakenAnswers.Instance.EndCreateUser("create", true);
            ActivityIndicatorController.StopActivityIndicator(gameObject);
            this.loginController.ProcessLoginPacket(packet);
        }, delegate(LoginFailurePacket data, string message)
        {
			KrakenAnswers.Instance.EndCreateUser("create", false);
            ActivityIndicatorController.StopActivityIndicator(gameObject);

            if (data != null && (!string.IsNullOrEmpty(data.exception)))
            {
                // A code saying the user already exists sends the player to the login screen
                // instead of showing the error.
                if (!string.IsNullOrEmpty(data.code) && data.code.Equals(LoginFailurePacket.ACTIVE_USER_EXISTS))
                {
                    loginController.EnterLoginScreen();
                }
                else
                {
                    AudioController.Instance.PlayInterfaceRegistrationErrorResult();
                    error.text = data.exception;    
                }

            }
            else
            {
                // With no packet or no exception text, the failure callback's own message is
                // shown.
                AudioController.Instance.PlayInterfaceRegistrationErrorResult();
                error.text = message;
            }

            button.interactable = true;
            usernameField.interactable = true;
            buttonText.text = "Continue";

        }, true);
    }

    public void OnLogin()
    {
        ActiveKrakenScreenController.Instance.ShowDialog<LinkServiceSelectionDialogController>();
    }
}
