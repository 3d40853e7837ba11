/*
 * Shared base for the social sign-in panels: it holds the login button and a message label, and
 * defines the login, link and link-users steps that each service implements. A subclass signs in
 * with its service and forwards a successful LoginPacket through OnFireLoginSuccessEvent. When
 * linking, the subclass fetches a LinkSelectionPacket and passes it to ShowLinkUI. ShowLinkUI asks
 * the player to confirm and then calls the subclass's LinkUsers, whose success callback from
 * GetLinkUsersSuccessCallback stores the follow-up login and restarts the application.
 */
using JALMELIO;
using JALMELIO.SharedAuthManager;
using JALMELIO.Utility;
using Kraken;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public abstract class BaseSocialLoginController : MonoBehaviour
{
    public Button loginButton;
    public TMPro.TMP_Text message;
    public Color successMessageColor;
    public Color errorMessageColor;

    public abstract void Login();
    public abstract void AttemptLink();
    protected abstract void LinkUsers(int selectedGameId, int selectedUserId, LinkManager.ILinkServiceAuthentication authentication, ILoginAuth continueLoginCall);

    /// <summary>
    /// Service label put into the link prompts. The base returns an empty string, so each subclass
    /// overrides it.
    /// </summary>
    public virtual string serviceName
    {
        get
        {
            return string.Empty;
        }
    }

    protected virtual void Start()
    {
		// Keeps the label hidden until a result is shown.
		this.message.gameObject.SetActive(false);
    }


    protected virtual void ShowError(string text)
    {
        AudioController.Instance.PlayInterfaceRegistrationErrorResult();
        ShowMessage(text, errorMessageColor);
    }

    protected virtual void ShowMessage(string text)
    {
        AudioController.Instance.PlayInterfaceRegistrationInfoResult();
        ShowMessage(text, successMessageColor);
    }

    protected virtual void ClearMessage()
    {
        if (message != null)
        {
            message.gameObject.SetActive(false);
            message.text = string.Empty;
        }
    }

    protected virtual void ShowMessage(string text, Color color)
    {
        // Does nothing when no label is assigned. ShowError and ShowMessage(text) still play their
        // sounds in that case.
        if (message != null)
        {
            message.gameObject.SetActive(true);
            message.color = color;
            message.text = text;
        }
    }

    protected virtual void OnFireLoginSuccessEvent(LoginPacket packet)
    {
        // Hands the packet to the first LoginController found in the scene; if there is none, the
        // packet is dropped without notice.
        LoginController loginController = FindObjectOfType<LoginController>();
        if (loginController != null)
        {
            loginController.ProcessLoginPacket(packet);
        }
    }

    protected virtual void ShowLinkUI(LinkSelectionPacket selectionsPacket, LinkManager.ILinkServiceAuthentication authentication, ILoginAuth continueLoginCall)
    {
        // Sorts the selections: an entry whose userId matches the signed-in game user sets the
        // current game and user, and every other entry goes to linkedGames with its game id. If
        // several entries match, the last one wins.
        int gameUserId = UserStore.Instance.gameUser.userId;
        int currentGameId = 0;
        GameUser currentGameUser = null;
        List<JALMELIO.Tuple<int, GameUser>> linkedGames = new List<JALMELIO.Tuple<int, GameUser>>();
        foreach (KeyValuePair<int, List<GameUser>> linkContainer in selectionsPacket.linkSelections)
        {
            foreach (GameUser user in linkContainer.Value)
            {
                if (user.userId != gameUserId)
                {
                    linkedGames.Add(new JALMELIO.Tuple<int, GameUser>(linkContainer.Key, user));
                }
                else
                {
                    currentGameId = linkContainer.Key;
                    currentGameUser = user;
                }
            }
        }

        // No usable entry at all, so nothing is linked.
        if (currentGameUser == null && linkedGames.Count == 0)
        {
            ShowMessage("Link cannot be done at this time.");
            return;
        }
        else if (linkedGames.Count == 0)
        {
            // Only the current user came back, so the service account is not tied to anyone else;
            // confirming links it to the current game user and game id.
            KrakenScreenController.Instance.ShowConfirmationModal("Link?", string.Format("This {0} account will be associated with this game user.  Continue?", serviceName), null, delegate()
                {
                   LinkUsers(currentGameId, currentGameUser.userId, authentication, continueLoginCall);
                }, null, null);
            return;
        }
        else 
        {
            // Otherwise the service account already belongs to another user. Only the first such
            // entry is offered, and confirming swaps to it.
            int linkedGameId = linkedGames.First().First;
            GameUser linkedGameUser = linkedGames.First().Second;
            string gameUserName = UserStore.Instance.gameUser.username;
            if (linkedGameUser.userId == gameUserId)
            {
                ShowMessage("Already linked!");
                loginButton.interactable = false;
            }
            else
            {
                string message = string.Format("This {0} account is already associated with {1}.  Swap to {1}?  (You will lose access to {2})", serviceName, linkedGameUser.username, gameUserName);
                KrakenScreenController.Instance.ShowConfirmationModal("Swap?", message, null, delegate()
                    {
                        LinkUsers(linkedGameId, linkedGameUser.userId, authentication, continueLoginCall);
                    }, null, null);
            }
        }
    }

    protected virtual RemoteSuccessCallback<Newtonsoft.Json.Linq.JObject> GetLinkUsersSuccessCallback(ILoginAuth overrideLogin)
    {
        return delegate(Newtonsoft.Json.Linq.JObject result)
        {
            // The follow-up login is stored before Restart is called; the JObject result itself is
            // not read.
            BaseAuthStore.overrideLogin = overrideLogin;
            KrakenApplication.Instance.Restart();
        };
    }

}
