using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dragon list row of a hatched dragon: the common row plus its name, level and which relic slots
/// of its tier are filled.
/// </summary>
public class DragonListDialogSummonedItemController : DragonListDialogItemController
{
    public TMP_Text nameText;
    public TMP_Text levelText;
    /// <summary>
    /// One marker per relic slot, in slot order; a marker is shown for a filled slot.
    /// </summary>
    public List<GameObject> relicSlotMarkers = new List<GameObject>();

    public override void Setup(DragonListDialogController parent, UserHero userHero)
    {
        base.Setup(parent, userHero);
        if (nameText != null)
        {
            nameText.text = userHero.HeroTier != null ? userHero.HeroTier.name : string.Empty;
        }
        if (levelText != null)
        {
            levelText.text = string.Format("Lv {0}", userHero.level);
        }
        ReloadRelicItems();
    }

    public void ReloadRelicItems()
    {
        CleanRelicItems();
        if (userHero == null)
        {
            return;
        }
        int slotCount = userHero.HeroTier != null && userHero.HeroTier.relicSlots != null ? userHero.HeroTier.relicSlots.Count : relicSlotMarkers.Count;
        for (int i = 0; i < relicSlotMarkers.Count; i++)
        {
            if (relicSlotMarkers[i] != null)
            {
                relicSlotMarkers[i].SetActive(i < slotCount && userHero.IsRelicSlotFilled(i + 1));
            }
        }
    }

    public void CleanRelicItems()
    {
        foreach (GameObject marker in relicSlotMarkers)
        {
            if (marker != null)
            {
                marker.SetActive(false);
            }
        }
    }

    public override void Clean()
    {
        CleanRelicItems();
        base.Clean();
    }
}
