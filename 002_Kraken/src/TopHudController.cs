using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Top HUD bar: the resource meters of the resource bar plus the player's avatar button, which
/// opens the player's profile.
/// </summary>
public class TopHudController : ResourceTopHudController
{
    public Button profileButton;

    public void OnProfileClicked()
    {
        if (UserStore.Instance != null && UserStore.Instance.gameUser != null)
        {
            ProfileService.ProfileLink(UserStore.Instance.gameUser.userId);
        }
    }
}
