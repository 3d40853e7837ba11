/*
 * Signs in to or links a Facebook account through the Facebook SDK and hands its access token to
 * the game's server calls. Login passes the token to a FacebookLogin request, whose result goes to
 * OnLoginSuccess or the failure handler. AttemptLink passes the token to LinkManager.Facebook to
 * fetch link selections for the shared ShowLinkUI. After the player confirms, LinkUsers sends the
 * chosen pairing, and a successful link restarts the app with a FacebookLogin built from the same
 * token.
 */
using JALMELIO;
using JALMELIO.SharedAuthManager;
using Facebook.Unity;
using Kraken;
using Kraken.Utility;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

public class FacebookLoginController : BaseSocialLoginController
{
    public override string serviceName
    {
        get
        {
            return "Facebook";
        }
    }

    public override void Login()
    {
        AudioController.Instance.PlayInterfaceRegistrationThirdPartyLogin();
        // No read permissions are passed. The callback runs once the SDK dialog closes; success
        // needs a logged-in session, no cancel and no error, and otherwise the cancel or error
        // text is shown.
        FB.LogInWithReadPermissions(null, delegate(ILoginResult result) 
        {
            if (FB.IsLoggedIn && !result.Cancelled && string.IsNullOrEmpty(result.Error))
            {
                // The blocking indicator started here is stopped by OnLoginSuccess or the
                // two-argument OnLoginFailure.
                ActivityIndicatorController.StartActivityIndicator(this.gameObject, /* allowBlocking= */true);
				Kraken.Utility.KrakenAnswers.Instance.StartLogin ("facebook");
                new FacebookLogin(result.AccessToken.TokenString).Login<LoginPacket>(
                    new RemoteSuccessCallback<LoginPacket>(this.OnLoginSuccess), 
                    new RemoteFailureCallback<JObject>(this.OnLoginFailure));
            }
            else if (result != null && result.Cancelled)
            {
                ShowError("Facebook login was cancelled.");
            }
            else if (result != null && !string.IsNullOrEmpty(result.Error))
            {
                ShowError("Facebook login error: " + result.Error);
            }
            else
            {
                ShowError("Facebook login did not succeed.");
            }
        });
    }
        
    public override void AttemptLink()
    {
        AudioController.Instance.PlayInterfaceSettingsLinkUser();
        FB.LogInWithReadPermissions(null, delegate(ILoginResult result) 
        {
            // Unlike Login, only the session is checked here, not the cancel or error fields.
            if (FB.IsLoggedIn)
            {
                // Both objects wrap the same token: the link request uses fbAuth, and
                // continueLoginCall is kept for the login after the link succeeds.
                ILoginAuth continueLoginCall = new FacebookLogin(result.AccessToken.TokenString);
                LinkManager.FacebookAuthentication fbAuth = new LinkManager.FacebookAuthentication(result.AccessToken.TokenString);
                LinkManager.Facebook.GetSelections(fbAuth,
                    delegate(LinkSelectionPacket linkSelections)
                    {
                        this.ShowLinkUI(linkSelections, fbAuth, continueLoginCall);
                    },
                    new RemoteFailureCallback<JObject>(this.OnLoginFailure));
            }
            else
            {
                ShowError("Facebook login did not succeed.");
            }
        });
    }

    protected override void LinkUsers(int selectedGameId, int selectedUserId, LinkManager.ILinkServiceAuthentication authentication, ILoginAuth continueLoginCall)
    {
        LinkManager.LinkServiceManager<LinkManager.FacebookAuthentication> fbServiceManager = LinkManager.Facebook;
        // The cast holds because AttemptLink is what hands fbAuth to ShowLinkUI; any other
        // authentication type would throw InvalidCastException.
        LinkManager.FacebookAuthentication fbAuth = (LinkManager.FacebookAuthentication) authentication;
        // One entry maps the chosen game id to the chosen user id.
        Dictionary<int, int> linkUsers = new Dictionary<int, int>();
        linkUsers.Add(selectedGameId, selectedUserId);
        fbServiceManager.LinkUsers(fbAuth, linkUsers, 
            this.GetLinkUsersSuccessCallback(continueLoginCall), 
            new RemoteFailureCallback<JObject>(this.OnLoginFailure));
    }

    private void OnLoginSuccess(LoginPacket packet)
    {
		// A packet with no access token still counts as a completed request; the second flag tells
		// analytics whether a user came back.
		bool success = !string.IsNullOrEmpty( packet.accessToken );	
		Kraken.Utility.KrakenAnswers.Instance.EndLogin ("facebook", true, success);


        if (this.gameObject != null)
        {
            ActivityIndicatorController.StopActivityIndicator(this.gameObject);
        }
        // The packet is forwarded even without a token, and the alert then tells the player that
        // no linked user was found.
        this.OnFireLoginSuccessEvent(packet);
        if (string.IsNullOrEmpty(packet.accessToken))
        {
            ActiveKrakenScreenController.Instance.ShowModal<AlertModalController>("No linked users", "No existing users were found linked to this Facebook account.", null, "OK", null);
        }
    }

    private void OnLoginFailure()
    {
		Kraken.Utility.KrakenAnswers.Instance.EndLogin ("facebook", false);
        this.OnLoginFailure(null, "Could not link with Facebook. Try again later.");
    }

    /// <summary>
    /// Server failures end here with the server's message, and the button is re-enabled so the
    /// player can retry.
    /// </summary>
    private void OnLoginFailure(JObject data, string message)
    {
        if (this.gameObject != null)
        {
            ActivityIndicatorController.StopActivityIndicator(this.gameObject);
        }
        this.loginButton.interactable = true;
        ShowError(message);
    }

}
