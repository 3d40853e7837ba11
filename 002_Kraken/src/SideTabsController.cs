/*
 * Shows the march side tab only while the user has at least one march, kept current by observing
 * the realm store's march list. Its button closes the realm menu and opens the troop activity
 * dialog.
 */
using UnityEngine;

using JALMELIO;
using JALMELIO.UI;


/// <summary>
/// Side tabs controller.
/// </summary>
public class SideTabsController : AbstractViewController
{
    public GameObject marchTab;

    bool tutorialMode = false;

    protected override void Awake()
    {
        base.Awake();

        Singleton<RealmStore>.Instance.userMarches.Observe(OnUserMarchesUpdated);
        // Runs once right after observing, so the tab matches the current list before any change
        // arrives.
        OnUserMarchesUpdated();
    }

	public void EnableTutorialMode(bool enabled)
	{
		// The flag is stored and the tab refreshed; the visibility rule itself reads only the
		// march count.
		tutorialMode = enabled;

		OnUserMarchesUpdated();
	}

    public void OnUserMarchesUpdated()
    {
        marchTab.SetActive(Singleton<RealmStore>.Instance.userMarches.Count > 0);
    }

    public void OnMarchButtonClicked()
    {
        KrakenScreenController ksc = KrakenScreenController.Instance;

        ksc.HideRealmMenu();
        ksc.ShowDialog<TroopActivityDialogController>();
    }
}
