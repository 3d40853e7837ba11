/*
 * Holds the widget references of a quest info panel and resets them to an empty state through
 * Clean. Clean runs on Awake and is called by EventQuestHudController when there is nothing to
 * show or a driver is dismissed. The display methods there turn individual widgets back on.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestInfoViewController : MonoBehaviour
{
    [Header("Controller")]
    public EventQuestHudController controller;
    [Space]
    public ProgressBarStyleController progressBarStyle;
    public Image progressBarForeground;
    public Text progressBarText;
    [Space]
    public Image timerIcon;
    public TextTimerDriver timerDriver;
    [Space]
    public DummyBadgeDriver badgeDriver;
    [Space]
    public GameObject competitionRankContainer;
    public Image competitionTierImage;
    public Image competitionRankImage;
    public Text competitionRankText;
    public GameObject competitionExpiryTimerContainer;
    public TimerTextController competitionExpiryTimer;

    // Use this for initialization
    void Awake()
    {
        // Clean runs on wake so the panel never shows widgets from the prefab's saved state.
        Clean();
    }
    
    public void Clean()
    {
        // The progress bar is activated while its style is reset and deactivated at the end. Any
        // caller that wants a bar visible must reactivate it, as DisplayTimerState does.
        progressBarStyle.gameObject.SetActive(true);
        progressBarStyle.ClearTextOverride();
        progressBarStyle.SetDisplayStyle(ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_DECIMAL);
        progressBarText.gameObject.SetActive(true);
        
        timerIcon.gameObject.SetActive(false);
        // Passing null unbinds the timer from any tracker before it is hidden.
        timerDriver.Setup(null);
        timerDriver.gameObject.SetActive(false);
        
        badgeDriver.SetCount(0);
        
        competitionRankContainer.SetActive(false);
        competitionTierImage.gameObject.SetActive(false);
        competitionRankImage.gameObject.SetActive(false);
        competitionRankText.gameObject.SetActive(false);
        
        competitionExpiryTimerContainer.gameObject.SetActive(false);

        progressBarStyle.gameObject.SetActive(false);
    }
}
