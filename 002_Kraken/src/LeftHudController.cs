using UnityEngine;

/// <summary>
/// Left side of the HUD: the button that slides the activity menu (build, clear, research, train
/// jobs) in and out, with a badge counting the menu entries that want attention.
/// </summary>
public class LeftHudController : JALMELIO.UI.AbstractViewController
{
    public ActivityMenuController activityMenu;
    public BadgeController activityBadge;

    protected override void Start()
    {
        base.Start();
        if (activityMenu != null)
        {
            activityMenu.Setup();
            activityMenu.Initialize(OnMenuItemBadgeUpdate);
            OnMenuItemBadgeUpdate(true, false, 0);
        }
    }

    private void OnMenuItemBadgeUpdate(bool enabled, bool locked, int badgeCount)
    {
        if (activityBadge != null && activityMenu != null)
        {
            activityBadge.BadgeCount = activityMenu.GetBadgedItemCount();
        }
    }

    public void OnActivityButtonClicked()
    {
        if (activityMenu == null)
        {
            return;
        }
        if (activityMenu.ToggleState() == BaseMovingHUDController.State.OPEN)
        {
            AudioController.Instance.PlayInterfaceHudMenuOpen();
        }
        else
        {
            AudioController.Instance.PlayInterfaceHudMenuClose();
        }
    }

    /// <summary>
    /// Back closes the activity menu; true when it was open.
    /// </summary>
    public new bool OnBack()
    {
        return activityMenu != null && activityMenu.Close();
    }
}
