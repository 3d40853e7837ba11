/*
 * Shows an icon, a label and a stat value. Each text goes to its TextMeshPro field when one is
 * assigned and otherwise to the legacy Text field. SetBiome fills the icon and label from a biome
 * id or name, and SetBonus writes a plus-prefixed percentage into the stat.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class StatLayoutController : MonoBehaviour
{
    public Image icon;
    public Text label;
    public TMP_Text tmpLabel;
    public Text stat;
    public TMP_Text tmpStat;

    public string labelText
    {
        get
        {
            // The getters fall back to the legacy Text with no null check, so one field of each
            // pair must be assigned before reading.
            return tmpLabel != null ? tmpLabel.text : label.text;
        }

        set
        {
            if (tmpLabel != null)
            {
                tmpLabel.text = value;
            }
            else if (label != null)
            {
                label.text = value;
            }
        }
    }

    public string statText
    {
        get
        {
            return tmpStat != null ? tmpStat.text : stat.text;
        }

        set
        {
            if (tmpStat != null)
            {
                tmpStat.text = value;
            }
            else if (stat != null)
            {
                stat.text = value;
            }
        }
    }

    public void SetTextColor(Color color)
    {
        if (tmpLabel != null)
        {
            tmpLabel.color = color;
        }
        else if (label != null)
        {
            label.color = color;
        }

        if (tmpStat != null)
        {
            tmpStat.color = color;
        }
        else if (stat != null)
        {
            stat.color = color;
        }
    }

    public void Clean()
    {
        AssetStore.Instance.ClearQueriedAssets(this);
    }

	public void SetBiome(int biomeId, bool shorten = false)
	{
		this.SetBiome(WorldService.GetBiomeName(biomeId), shorten);
	}

    public void SetBiome(string biomeName, bool shorten = false)
    {
        // Clears assets queried under this component before a new icon is loaded.
        this.Clean();

		// The comparison ignores case. "Water" hides the icon and shows just "Bonus", while other
		// biomes show the title-cased name followed by " Bonus", or only the name when shorten is
		// set.
		if (biomeName.ToLower() == "water")
		{
			this.icon.gameObject.SetActive(false);
			this.labelText = "Bonus";
		}
		else
		{
            var assetName = AssetStore.GetAssetName(AssetChannel.Biome, "Icon", biomeName);

            this.icon.sprite = AssetStore.Instance.GetAsset<Sprite>(this, assetName);
			this.icon.gameObject.SetActive(true);

			this.labelText = string.Format(shorten ? "{0}" : "{0} Bonus", biomeName.ToTitleCase());
		}
    }

    public void SetBonus(float bonus)
    {
        this.statText = string.Format("+{0}", AttributeDisplayRule.DisplayPercent.ApplyRule(bonus));
    }
}
