/*
 * Fills a two-row combat stat layout: an ally count row and a bonus row. The bonus row can show
 * either a resource bonus or a biome multiplier.
 */
using UnityEngine;

public class CombatAllyLayoutController : MonoBehaviour {

	public StatLayoutController countLayout;
    public StatLayoutController bonusLayout;

    public void SetCount(int count)
    {
        countLayout.statText = string.Format("{0}", KrakenUtility.FormatDecimal(count));
    }

    public void SetResourceBonus(int resId, int bonus)
    {
        // The bonus icon is hidden only if it exists, so the resource bonus row shows just the
        // label and value.
        if(bonusLayout.icon != null)
        {
            bonusLayout.icon.gameObject.SetActive(false);
        }
        bonusLayout.labelText = "Ally Resource Bonus";
        bonusLayout.SetBonus(bonus);
    }

    public void SetBiomeMultiplier(string biomeName, int bonus, bool shorten = false)
    {
        bonusLayout.SetBiome(biomeName, shorten);
        bonusLayout.SetBonus(bonus);
    }

    public void Clean()
    {
        // Only the bonus row is reset here.
        bonusLayout.Clean();
    }
}
