/*
 * Signs in or links with a username and password instead of a third-party SDK; the parameterless
 * Login and AttemptLink throw, so callers use the overloads. Login sends a PasswordLogin request.
 * AttemptLink fetches link selections with matching credentials and opens ShowLinkUI, keeping a
 * PasswordLogin for the login after a successful link. Each overload takes finishedCallback so the
 * calling dialog can finish its own state once the request returns.
 */
using JALMELIO;
using JALMELIO.SharedAuthManager;
using Kraken.Utility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

public class JalmelioIdLoginController : BaseSocialLoginController
{
    public override string serviceName
    {
        get
        {
            return "JALMELIO ID";
        }
    }

    public void ShowRegistrationDialog(bool showLoginOption)
    {
        // Does nothing when no screen controller exists; the same holds for ShowLoginDialog.
        if (KrakenScreenController.Instance != null)
        {
            KrakenScreenController.Instance.ShowDialog<JalmelioIdRegisterDialogController>(showLoginOption);
        }
    }

    public void ShowLoginDialog()
    {
        if (KrakenScreenController.Instance != null)
        {
            KrakenScreenController.Instance.ShowDialog<JalmelioIdLoginDialogController>();
        }
    }

    public void Login(string username, string password, Action finishedCallback)
    {
        AudioController.Instance.PlayInterfaceRegistrationThirdPartyLogin();
		KrakenAnswers.Instance.StartLogin ("ataid");
        PasswordLogin passwordLogin = new PasswordLogin(username, password);
        // finishedCallback runs after the success or failure handler, on either path.
        passwordLogin.Login<LoginPacket>(
            delegate(LoginPacket data) 
            {
                this.OnLoginSuccess(data);
                finishedCallback();
            },
            delegate(JObject data, string message) 
            {
                this.OnLoginFailure(data, message);
                finishedCallback();
            }
        );
    }

    public void AttemptLink(string username, string password, Action finishedCallback)
    {
        AudioController.Instance.PlayInterfaceSettingsLinkUser();
        ILoginAuth continueLoginCall = new PasswordLogin(username, password);
        LinkManager.JalmelioIdAuthentication jalmelioIdAuth = new LinkManager.JalmelioIdAuthentication(username, password);
        LinkManager.JalmelioId.GetSelections(jalmelioIdAuth,
            delegate(LinkSelectionPacket linkSelections)
            {
                // On success finishedCallback runs before the link prompt opens; on failure it
                // runs after the error is shown.
                finishedCallback();
                this.ShowLinkUI(linkSelections, jalmelioIdAuth, continueLoginCall);
            },
            delegate(JObject data, string message)
            {
                this.OnLoginFailure(data, message);
                finishedCallback();
            });
    }

    public override void Login()
    {
        throw new NotImplementedException("You should use Login(username, password);");
    }

    public override void AttemptLink()
    {
        throw new NotImplementedException("You should use AttemptLink(username, password);");
    }

    protected override void LinkUsers(int selectedGameId, int selectedUserId, LinkManager.ILinkServiceAuthentication authentication, ILoginAuth continueLoginCall)
    {
        LinkManager.JalmelioIdLinkServiceManager jalmelioIdServiceManager = LinkManager.JalmelioId;
        // The cast holds because AttemptLink hands jalmelioIdAuth to ShowLinkUI; another type
        // would throw InvalidCastException.
        LinkManager.JalmelioIdAuthentication jalmelioIdAuth = (LinkManager.JalmelioIdAuthentication) authentication;
        Dictionary<int, int> linkUsers = new Dictionary<int, int>();
        linkUsers.Add(selectedGameId, selectedUserId);
        jalmelioIdServiceManager.LinkUsers(jalmelioIdAuth, linkUsers, 
            this.GetLinkUsersSuccessCallback(continueLoginCall), 
            this.OnLoginFailure);
    }

        
    private void OnLoginSuccess(LoginPacket packet)
    {
		// An empty access token means no user is linked to this ID. Analytics gets that as the
		// second flag, and the player gets an alert after the packet is forwarded.
		bool success = !string.IsNullOrEmpty( packet.accessToken );	
		KrakenAnswers.Instance.EndLogin ("ataid", true, success);

        if (this.gameObject != null)
        {
            ActivityIndicatorController.StopActivityIndicator(this.gameObject);
        }
        this.OnFireLoginSuccessEvent(packet);
        if (string.IsNullOrEmpty(packet.accessToken))
        {
            ActiveKrakenScreenController.Instance.ShowModal<AlertModalController>("No linked users", "No existing users were found linked to this JALMELIO ID.", null, "OK", null);
        }
    }

    /// <summary>
    /// Records the failed login in analytics and stops the indicator, then hands a fixed message to
    /// the two-argument overload, which does neither.
    /// </summary>
    private void OnLoginFailure()
    {
		KrakenAnswers.Instance.EndLogin ("ataid", false);
        if (this.gameObject != null)
        {
            ActivityIndicatorController.StopActivityIndicator(this.gameObject);
        }
        this.OnLoginFailure(null, "Could not link JALMELIO ID. Try again later.");
    }

    private void OnLoginFailure(JObject data, string message)
    {
        // The button is re-enabled for another try.
        this.loginButton.interactable = true;
        ShowError(message);
    }

}
