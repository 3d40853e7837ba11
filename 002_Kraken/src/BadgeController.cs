using UnityEngine;

/// <summary>
/// Badge drawn on a button: the badge object is shown while the state says so, with the count as
/// its text.
/// </summary>
public class BadgeController : BasicBadgeController
{
    public GameObject badge;
    public TMPro.TMP_Text countText;

    protected virtual void Awake()
    {
        Refresh();
    }

    protected override void OnStateChanged()
    {
        Refresh();
        base.OnStateChanged();
    }

    private void Refresh()
    {
        if (badge != null)
        {
            badge.SetActive(Shown);
        }
        if (countText != null)
        {
            countText.text = BadgeCount.HasValue ? BadgeCount.Value.ToString() : string.Empty;
        }
    }
}
