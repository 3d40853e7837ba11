/*
 * A table header cell that shows where a teleport starts and where it lands, each as a title-cased
 * biome name above the coordinate.
 */
using Tacticsoft;
using TMPro;
using UnityEngine;

public class TeleportInventoryHeaderController : TableViewCell {

    private static readonly string UNKNOWN_LOCATION = "Unknown";

    public TMP_Text fromLocation;
    public TMP_Text toLocation;

    public void Setup(int x, int y)
    {
        // The start is the user's city site, or "Unknown" when the realm store has none.
        Site site = Singleton<RealmStore>.Instance.UserCitySite;
        if (site == null)
        {
            fromLocation.text = UNKNOWN_LOCATION;
        }
        else
        {
            SetupLocation(fromLocation, site.x, site.y);
        }

        SetupLocation(toLocation, x, y);
    }

    private void SetupLocation(TMP_Text text, int x, int y)
    {
        string biome = WorldService.GetBiomeName(x, y);
        string location = string.Format("{0}\n{1}", KrakenUtility.ToTitleCase(biome), RealmCoordinate.ToString(x, y));
        text.text = location;
    }
}
