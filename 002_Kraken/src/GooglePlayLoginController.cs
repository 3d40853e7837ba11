/*
 * Signs in to or links a Google Play Games account, using the server auth code from Play Games as
 * the credential for the game's server. Start configures the platform once. Login and AttemptLink
 * each choose a continuation in authSuccessCallback and share InternalLogin, which authenticates
 * and, on success, passes the auth code to DoLogin or DoLinkFlow. DoLogin sends a
 * GooglePlayGameServicesLogin request; DoLinkFlow fetches link selections for ShowLinkUI, and
 * LinkUsers then links the chosen user. Sign-in and request failures all end in the two-argument
 * OnLoginFailure, which clears the indicator and re-enables the button that InternalLogin
 * disabled.
 */
using JALMELIO.SharedAuthManager;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePlayLoginController : BaseSocialLoginController
{
    /// <summary>
    /// Continuation chosen by the last Login or AttemptLink call. It must be set before
    /// InternalLogin, because OnAuthenticationSuccess invokes it without a null check.
    /// </summary>
    private Action<string> authSuccessCallback;

    public override string serviceName
    {
        get
        {
            return "Google Play";
        }
    }
        

    protected override void Start()
    {
        base.Start();
        // Asks for a server auth code, an ID token and the email address; the auth code is what
        // DoLogin and DoLinkFlow send on.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .RequestServerAuthCode(true)
            .RequestIdToken()
            .RequestEmail()
            .Build();
        PlayGamesPlatform.InitializeInstance(config);
        // Platform logging follows the build type.
        PlayGamesPlatform.DebugLogEnabled = Debug.isDebugBuild;
    }

    public override void Login()
    {
        AudioController.Instance.PlayInterfaceRegistrationThirdPartyLogin();
        this.authSuccessCallback = this.DoLogin;
        InternalLogin();
    }

    public override void AttemptLink()
    {
        AudioController.Instance.PlayInterfaceSettingsLinkUser();
        this.authSuccessCallback = this.DoLinkFlow;
        InternalLogin();
    }

    protected override void LinkUsers(int selectedGameId, int selectedUserId, LinkManager.ILinkServiceAuthentication authentication, ILoginAuth continueLoginCall)
    {
        LinkManager.LinkServiceManager<LinkManager.GooglePlayGameServiceAuthentication> googlePlayServiceManager = LinkManager.GooglePlayGameService;
        // The cast holds because DoLinkFlow hands googlePlayAuth to ShowLinkUI; another
        // authentication type would throw InvalidCastException.
        LinkManager.GooglePlayGameServiceAuthentication googlePlayAuth = (LinkManager.GooglePlayGameServiceAuthentication) authentication;
        Dictionary<int, int> linkUsers = new Dictionary<int, int>();
        linkUsers.Add(selectedGameId, selectedUserId);
        googlePlayServiceManager.LinkUsers(googlePlayAuth, linkUsers, 
            this.GetLinkUsersSuccessCallback(continueLoginCall), 
            new RemoteFailureCallback<JObject>(this.OnLoginFailure));
    }

    private void InternalLogin()
    {
        // Other platforms, the editor included, get an error and never authenticate.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            // The button stays disabled and the indicator keeps running until a success or failure
            // handler undoes them.
            loginButton.interactable = false;
            ActivityIndicatorController.StartActivityIndicator(gameObject, true);
            PlayGamesPlatform.Instance.Authenticate(this.OnAuthenticationComplete);
        }
        else
        {
            ShowError("iOS & Android device builds only! Sorry!");
        }
    }

    private void OnAuthenticationComplete(bool success)
    {
        if (success)
        {
            this.OnAuthenticationSuccess();
        }
        else
        {
            // The sign-in itself failed, so the fixed message is shown.
            this.OnLoginFailure();
        }
    }

    /// <summary>
    /// Hands the server auth code to the login or link flow chosen before authenticating.
    /// </summary>
    private void OnAuthenticationSuccess()
    {
        string authCode = PlayGamesPlatform.Instance.GetServerAuthCode();

        // Only whether the code and token are present is logged, not their values.
        Debug.LogError("Authenticated: " + PlayGamesPlatform.Instance.IsAuthenticated());
        Debug.LogError("Server Auth Code: " + (string.IsNullOrEmpty(authCode) ? "missing" : "received"));
        Debug.LogError("ID Token: " + (string.IsNullOrEmpty(PlayGamesPlatform.Instance.GetIdToken()) ? "missing" : "received"));

        this.authSuccessCallback(authCode);
    }

    private void DoLogin(string authCode)
    {
		// Analytics start is recorded only on this path; the end is recorded by OnLoginSuccess or
		// OnLoginFailure.
		Kraken.Utility.KrakenAnswers.Instance.StartLogin ("googleplay");
        new GooglePlayGameServicesLogin(authCode).Login<LoginPacket>(
            new RemoteSuccessCallback<LoginPacket>(this.OnLoginSuccess), 
            new RemoteFailureCallback<JObject>(this.OnLoginFailure));
    }

    private void DoLinkFlow(string authCode)
    {
        string userId = PlayGamesPlatform.Instance.GetUserId();
        // The same auth code backs both the selection request and the GooglePlayGameServicesLogin
        // kept for after the link.
        LinkManager.GooglePlayGameServiceAuthentication googlePlayAuth = new LinkManager.GooglePlayGameServiceAuthentication(authCode);
        LinkManager.GooglePlayGameService.GetSelections(googlePlayAuth, delegate(LinkSelectionPacket linkSelections) { 
            // The indicator and button are reset before the prompt opens, since from here the link
            // flow waits on the player.
            ActivityIndicatorController.StopActivityIndicator(this.gameObject);
            loginButton.interactable = true;
            this.ShowLinkUI(linkSelections, googlePlayAuth, new GooglePlayGameServicesLogin(authCode));
        }, new RemoteFailureCallback<JObject>(this.OnLoginFailure));
    }
        
    private void OnLoginSuccess(LoginPacket packet)
    {
		bool success = !string.IsNullOrEmpty( packet.accessToken );	
		Kraken.Utility.KrakenAnswers.Instance.EndLogin ("googleplay", true, success);
        if (gameObject != null)
        {
            ActivityIndicatorController.StopActivityIndicator(gameObject);
        }
        OnFireLoginSuccessEvent(packet);
        ShowMessage("Linked! No existing users found.");
    }

    private void OnLoginFailure()
    {
        this.OnLoginFailure(null, "Could not link with Google Play. Try again later.");
    }

    /// <summary>
    /// Every failure, of the sign-in or of a server request, ends the login and its indicator.
    /// </summary>
    private void OnLoginFailure(JObject data, string message)
    {
		Kraken.Utility.KrakenAnswers.Instance.EndLogin ("googleplay", false);
        if (gameObject != null)
        {
            ActivityIndicatorController.StopActivityIndicator(gameObject);
        }
        // Re-enables the button that InternalLogin disabled, so the player can try again.
        loginButton.interactable = true;
        ShowError(message);
    }

}
