using Tacticsoft;
using UnityEngine.UI;

/// <summary>
/// A cell used with <see cref="TroopsDialogController"/> which displays
/// information about cumulative troop count.
/// </summary>
public class TroopRowHeaderController : TableViewCell
{
    /// <summary>
    /// The text to use for setting the title.
    /// </summary>
    public Text title;

    /// <summary>
    /// Configures this cell for display.
    /// </summary>
    /// <param name="prefix">The text to use before the count. (ie: "Attack total" in "Attack total: 513")</param>
    /// <param name="totalTroopCount">The total troop count</param>
    public void Setup(string prefix, ulong totalTroopCount)
    {
        // n0 adds group separators with no decimals: a prefix of "Attack total" and a count of
        // 513000 gives "Attack total: 513,000" under an English culture.
        title.text = string.Format("{0}: {1:n0}", prefix, totalTroopCount);
    }
}
