/*
 * Shows one reward-tier marker on the competition progress bar: SetImage sets the tier icon and
 * swaps the background between the completed and incomplete sprites assigned in the inspector.
 */
using JALMELIO;
using UnityEngine;
using UnityEngine.UI;

public class CompetitionDetailProgressBarCalloutController : MonoBehaviour
{
    [SerializeField] public Image callout;
    [SerializeField] public Image icon;

    [Header("Background sprites")]
    [SerializeField] public Sprite completedSprite;
    [SerializeField] public Sprite incompleteSprite;

    public void SetImage(bool completed, Sprite iconSprite)
    {
        icon.sprite = iconSprite;

        if (completed)
        {
            callout.sprite = completedSprite;
        }
        else
        {
            callout.sprite = incompleteSprite;
        }
    }
}
