/*
 * Each setup first clears the tray, so only the chosen action's button is active. It then looks up
 * the dragon's next tier or rank in the tech tree and writes the title, description and cost from
 * it. userHero holds the dragon for the confirm handler until the next Clean, and FormatCost joins
 * the positive costs into one line.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Tray that slides up in the dragon spire to confirm evolving (tier up) or powering up (rank up)
/// a dragon: what the dragon becomes, what it costs and the matching confirm button, which the
/// spire wires to its own confirm handler.
/// </summary>
public class DragonActionContextTray : MonoBehaviour
{
    public TMP_Text titleText;
    public TMP_Text descriptionText;
    public TMP_Text costText;
    public GameObject tierUpConfirmButton;
    public GameObject rankUpConfirmButton;

    public UserHero userHero { get; private set; }

    public void SetupTierUp(UserHero userHero)
    {
        Clean();
        this.userHero = userHero;
        // The next tier is heroTier + 1 of the same hero type; with no dragon or no such tier, the
        // title is plain and the other texts stay empty.
        HeroTier nextTier = userHero != null ? HeroTier.GetHeroTier(userHero.heroType, userHero.heroTier + 1) : null;
        SetTexts(
            nextTier != null ? string.Format("Evolve to {0}", nextTier.name) : "Evolve",
            nextTier != null ? string.Format("Max level {0}", nextTier.maxLevel) : string.Empty,
            nextTier != null ? FormatCost(nextTier.costRes1, nextTier.costRes2, nextTier.costRes3, nextTier.costRes4, nextTier.costTime) : string.Empty);
        if (tierUpConfirmButton != null)
        {
            tierUpConfirmButton.SetActive(true);
        }
        gameObject.SetActive(true);
    }

    public void SetupRankUp(UserHero userHero)
    {
        Clean();
        this.userHero = userHero;
        HeroRank nextRank = null;
        if (userHero != null)
        {
            // Ranks are looked up per hero type, then the entry for heroRank + 1; a missing type
            // or rank leaves nextRank null and the texts generic.
            System.Collections.Generic.Dictionary<int, HeroRank> ranks = Singleton<TechTreeStore>.Instance.techTree.heroRanks.GetValueOrNull(userHero.heroType);
            if (ranks != null)
            {
                ranks.TryGetValue(userHero.heroRank + 1, out nextRank);
            }
        }
        SetTexts(
            nextRank != null ? string.Format("Power up to {0}", nextRank.name) : "Power Up",
            nextRank != null ? nextRank.description : string.Empty,
            nextRank != null ? FormatCost(nextRank.costRes1, nextRank.costRes2, nextRank.costRes3, nextRank.costRes4, nextRank.costTime) : string.Empty);
        if (rankUpConfirmButton != null)
        {
            rankUpConfirmButton.SetActive(true);
        }
        gameObject.SetActive(true);
    }

    public void Clean()
    {
        userHero = null;
        if (tierUpConfirmButton != null)
        {
            tierUpConfirmButton.SetActive(false);
        }
        if (rankUpConfirmButton != null)
        {
            rankUpConfirmButton.SetActive(false);
        }
        SetTexts(string.Empty, string.Empty, string.Empty);
    }

    private void SetTexts(string title, string description, string cost)
    {
        if (titleText != null)
        {
            titleText.text = title;
        }
        if (descriptionText != null)
        {
            descriptionText.text = description;
        }
        if (costText != null)
        {
            costText.text = cost;
        }
    }

    /// <summary>
    /// Example: gold 500, food 0, stone 200, villagers 0 and seconds 0 give "Gold: 500  Stone:
    /// 200".
    /// </summary>
    private static string FormatCost(int gold, int food, int stone, int villagers, int seconds)
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        AppendCost(builder, "Gold", gold);
        AppendCost(builder, "Food", food);
        AppendCost(builder, "Stone", stone);
        AppendCost(builder, "Villagers", villagers);
        // Time is added only for a positive duration, and it is added as formatted text.
        if (seconds > 0)
        {
            AppendCost(builder, "Time", KrakenUtility.FormatTimeSpan(System.TimeSpan.FromSeconds(seconds)));
        }
        return builder.ToString();
    }

    private static void AppendCost(System.Text.StringBuilder builder, string name, object amount)
    {
        // Zero or negative whole amounts are skipped; the time text is not an int, so it is always
        // written.
        if (amount is int && (int)amount <= 0)
        {
            return;
        }
        if (builder.Length > 0)
        {
            // Two spaces separate entries, with none before the first.
            builder.Append("  ");
        }
        builder.AppendFormat("{0}: {1}", name, amount);
    }
}
