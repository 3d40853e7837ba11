using TMPro;
using UnityEngine;

/// <summary>
/// Line of a competition's "how to score" list: an action and the points it earns.
/// </summary>
public class CompetitionDetailInfoActionItem : MonoBehaviour
{
    public TMP_Text descriptionText;
    public TMP_Text pointsText;

    public void UpdateWithInfo(string description, string points)
    {
        if (descriptionText != null)
        {
            descriptionText.text = description;
        }
        if (pointsText != null)
        {
            pointsText.text = points;
        }
    }
}
