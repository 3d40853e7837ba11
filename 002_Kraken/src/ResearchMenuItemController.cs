/*
 * One row of the research list, working in one of two modes picked by the Setup overload called. A
 * category row shows an icon, a name and either the description with an arrow or the prerequisite
 * text with a lock. An in-progress research row shows the research name and level with
 * timer-driven progress. OnEnable observes user requirements and redraws for whichever mode is
 * set; OnDisable stops observing, releases queried assets and detaches the timer drivers. Clicking
 * opens the research tree dialog.
 */
using UnityEngine;
using JALMELIO;
using TMPro;
using UnityEngine.UI;

public class ResearchMenuItemController : MonoBehaviour {

    [Header("Components")]
    public Button viewButton;

    [Header("Category Content")]
    public Image categoryIcon;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI prerequisitesText;
    public TextMeshProUGUI speedupText;

    [Header("In Progress Content")]
    public GameObject progressContainer;
    public TextMeshProUGUI progressBarText;

    public ProgressBarTimerDriver progressBarDriver;
    public ImageTimerDriver imageTimerDriver;
    public GameObject ongoingResearchDisplay;
    public ResearchIconWidget researchIconWidget;

    [Header("Shared Content")]
    public GameObject indicatorContainer;
    public GameObject arrowIcon;
    public GameObject lockIcon;

    [Header("Tutorial")]
    public TutorialUIItem buttonItem;
    public TutorialUIItem highlightItem;
    
    /// <summary>
    /// Each Setup fills only its own field. The menu builds each row fresh and calls one Setup on
    /// it, so normally just one of these is non-null.
    /// </summary>
    private RequirementCategory requirementCategory;
    private Research            research;



    public void Setup(RequirementCategory requirementCategory) {
        this.requirementCategory = requirementCategory;
        // A null category is stored, but the row's text is left unchanged.
        if (requirementCategory != null) {
            nameText.text = requirementCategory.name;
            descriptionText.text = requirementCategory.description;
            RefreshPrerequisites(requirementCategory);
            // Tutorial names are set only while a tutorial runs, and they embed the category value
            // with an -Arrow variant for the highlight.
            if (TutorialController.RunningInstance != null && buttonItem != null) {
                buttonItem.SetTutorialItemName(string.Format("ResearchMenuItemController-Category-{0}", requirementCategory.category));
                highlightItem.SetTutorialItemName(string.Format("ResearchMenuItemController-Category-{0}-Arrow", requirementCategory.category));
            }
        }
    }

    public void Setup(Research research) {
        this.research = research;
        RefreshResearchSpeedUp();
        if (TutorialController.RunningInstance != null && buttonItem != null) {
            buttonItem.SetTutorialItemName(string.Format("ResearchMenuItemController-Research-{0}", research.researchId));
            highlightItem.SetTutorialItemName(string.Format("ResearchMenuItemController-Research-{0}-Arrow", research.researchId));
        }
    }

    private void RefreshResearchSpeedUp() {
        // Hides every category element and shows the progress elements, the reverse of what
        // RefreshPrerequisites does.
        nameText.gameObject.SetActive(false);
        descriptionText.gameObject.SetActive(false);
        prerequisitesText.gameObject.SetActive(false);
        indicatorContainer.SetActive(false);
        categoryIcon.gameObject.SetActive(false);

        progressBarDriver.gameObject.SetActive(true);
        progressBarText.gameObject.SetActive(true);
        progressContainer.gameObject.SetActive(true);
        speedupText.gameObject.SetActive(true);
        ongoingResearchDisplay.SetActive(true);

        // NameFormat is used as a format string, with the requirement name as {0} and the research
        // level as {1}.
        speedupText.text = string.Format(research.Requirement.NameFormat, research.Requirement.name, research.level);
        SetUpDrivers(research.researchId);
    }

    private void SetUpDrivers(int researchId) {
        // One tracker drives the bar, the image and the icon; the icon widget needs it cast to
        // ResearchTimerTracker.
        AbstractTimerTracker tracker = TimerTrackingController.Instance.GetTracker(TimerType.RESEARCH, researchId);
        progressBarDriver.Setup(tracker);
        imageTimerDriver.Setup(tracker);
        researchIconWidget.Setup(research.Requirement, research.UserRequirement, (ResearchTimerTracker)tracker, ResearchIconWidget.State.NORMAL);
    }

    private void OnEnable() {
        // On the first enable, which comes right after Instantiate and before Setup when the
        // prefab is active, both fields are null and nothing is drawn; later enables redraw the
        // row.
        Singleton<RequirementStore>.Instance.userRequirements.Observe(OnUserRequirementsUpdate);

        if (requirementCategory != null) {
            RefreshPrerequisites(requirementCategory);
        } else if (research != null) {
            RefreshResearchSpeedUp();
        }
    }

    private void OnDisable() {
        Singleton<RequirementStore>.Instance.userRequirements.RemoveObservation(OnUserRequirementsUpdate);
        // Releases assets queried with this row as their owner, including sprites requested by
        // RefreshPrerequisites.
        AssetStore.Instance.ClearQueriedAssets(this);
        researchIconWidget.Clean();
        if (research != null) {
            // Only research rows set up the timer drivers, so only they detach them.
            progressBarDriver.Setup(null);
            imageTimerDriver.Setup(null);
        }
    }

    /// <summary>
    /// Only category rows react to requirement changes; research rows are updated through their
    /// timer drivers.
    /// </summary>
    public void OnUserRequirementsUpdate() {
        if (requirementCategory != null) {
            RefreshPrerequisites(requirementCategory);
        }
    }

    private void RefreshPrerequisites(RequirementCategory requirementCategory) {
        string assetName = requirementCategory.asset_name;
        // Met prerequisites load the Unlocked sprite variant and show the description and arrow.
        // Unmet ones load the Locked variant and show the lock and the text "Unlocked at " +
        // failureMessage + "!".
        if (requirementCategory.prerequisites.AreMet(true)) {
            if (!string.IsNullOrEmpty(assetName)) {
                // The sprite arrives asynchronously, and the icon turns white only once it has
                // arrived.
                AssetStore.Instance.GetResearchSpriteAsync(this, assetName, sprite => {
                    categoryIcon.sprite = sprite;
                    categoryIcon.color = Color.white;
                }, "Unlocked");
            }
            nameText.gameObject.SetActive(true);
            descriptionText.gameObject.SetActive(true);
            prerequisitesText.gameObject.SetActive(false);
            
            indicatorContainer.SetActive(true);
            arrowIcon.SetActive(true);
            lockIcon.SetActive(false);
        } else {
            if (!string.IsNullOrEmpty(assetName)) {
                AssetStore.Instance.GetResearchSpriteAsync(this, assetName, sprite => {
                    categoryIcon.sprite = sprite;
                    categoryIcon.color = Color.white;
                }, "Locked");
            }
            nameText.gameObject.SetActive(true);
            descriptionText.gameObject.SetActive(false);            
            prerequisitesText.gameObject.SetActive(true);
            
            indicatorContainer.SetActive(true);
            arrowIcon.SetActive(false);
            lockIcon.SetActive(true);
            prerequisitesText.text = "Unlocked at " + requirementCategory.prerequisites.failureMessage + "!";
        }
        categoryIcon.gameObject.SetActive(true);

        // Progress elements are hidden in both branches, the reverse of RefreshResearchSpeedUp.
        ongoingResearchDisplay.SetActive(false);
        progressBarDriver.gameObject.SetActive(false);
        progressBarText.gameObject.SetActive(false);
        progressContainer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Research rows open the tree at the research's category with two true flags; category rows
    /// open it for that category. A row with neither set does nothing.
    /// </summary>
    public void DisplayResearchTreeMenuOrSpeedUp() {
        if (research != null) {
            KrakenScreenController.Instance.ShowDialog<ResearchTreeDialogController>( research.Requirement.Category, true, true );
        } else if (requirementCategory != null) {
            KrakenScreenController.Instance.ShowDialog<ResearchTreeDialogController>( requirementCategory );
        }
    }
}
