/*
 * Setup records the category and the initial selection, and OnShow turns them into the tree and
 * the detail panel. BuildTree collects the category's active requirements from the tech tree and
 * sorts them; then it makes one node per requirement, keyed by requirement id, and clicking a node
 * calls Select. Changes to the player's requirement levels or to the running research re-set every
 * node and re-run Select on the current selection. The private lookups read levels and the running
 * research from RequirementStore, and read research timers from TimerTrackingController.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Research tree of one category: a node per active research of the category, in tree order, and
/// a detail panel for the selected node with its next level's description and the research button
/// (ResearchService.ResearchStart), or the speed-up of the research under way.
/// Args: the RequirementCategory, then either a Requirement to select, or (true, openSpeedup) to
/// select the ongoing research and, with openSpeedup, offer its speed-up at once.
/// </summary>
public class ResearchTreeDialogController : KrakenDialogController
{
    [Header("Tree")]
    public TMPro.TMP_Text categoryNameText;
    public Transform nodeParent;
    public ResearchIconWidget nodePrefab;

    [Header("Details")]
    public GameObject detailsPanel;
    public TMPro.TMP_Text nameText;
    public TMPro.TMP_Text levelText;
    public TMPro.TMP_Text descriptionText;
    public TMPro.TMP_Text requirementText;
    public ButtonStyleController researchButton;
    public Button speedupButton;

    private RequirementCategory category;
    private Requirement selected;
    private bool openSpeedup;
    private readonly List<Requirement> requirements = new List<Requirement>();
    private readonly Dictionary<int, ResearchIconWidget> nodes = new Dictionary<int, ResearchIconWidget>();

    public override void Setup(params object[] args)
    {
        // A first argument that is not a RequirementCategory leaves the category null, so
        // BuildTree makes no nodes and Select hides the details.
        category = args.Length > 0 ? args[0] as RequirementCategory : null;
        selected = null;
        openSpeedup = false;

        // A Requirement argument wins; a true bool selects the running research instead, and if
        // nothing is running selected stays null so Select falls back to the first node.
        if (args.Length > 1 && args[1] is Requirement)
        {
            selected = (Requirement)args[1];
        }
        else if (args.Length > 1 && args[1] is bool && (bool)args[1])
        {
            Research ongoing = GetOngoingResearch();
            if (ongoing != null)
            {
                selected = ongoing.Requirement;
            }
            // The speed-up flag is read only in the bool branch, so a Requirement argument never
            // opens the speed-up.
            openSpeedup = args.Length > 2 && args[2] is bool && (bool)args[2];
        }

        if (categoryNameText != null)
        {
            categoryNameText.text = category != null ? category.name : string.Empty;
        }
    }

    /// <summary>The tree is built once the dialog is shown, its nodes awake under it.</summary>
    public override void OnShow()
    {
        base.OnShow();
        // The tree must be built before Select, because Select only accepts requirements already
        // in the requirements list.
        BuildTree();
        Select(selected);
        if (openSpeedup)
        {
            // This runs from the dialog's own show, and it does nothing when no research is
            // running or no tracker exists for it.
            OnSpeedupButtonClicked();
        }
        // One handler serves both collections; OnHide removes both observations again.
        Singleton<RequirementStore>.Instance.userRequirements.Observe(OnResearchUpdate);
        Singleton<RequirementStore>.Instance.researches.Observe(OnResearchUpdate);
    }

    public override void OnHide()
    {
        // When the store instance is null, unsubscribing is skipped and the dialog still hides.
        if (Singleton<RequirementStore>.Instance != null)
        {
            Singleton<RequirementStore>.Instance.userRequirements.RemoveObservation(OnResearchUpdate);
            Singleton<RequirementStore>.Instance.researches.RemoveObservation(OnResearchUpdate);
        }
        base.OnHide();
    }

    private void OnResearchUpdate()
    {
        RefreshNodes();
        // Selecting the same requirement again redraws its level, description and buttons from the
        // updated store.
        Select(selected);
    }

    #region Tree

    private void BuildTree()
    {
        // Nodes from an earlier show are cleaned and destroyed first, so showing the dialog again
        // does not duplicate them.
        foreach (ResearchIconWidget node in nodes.Values)
        {
            if (node != null)
            {
                node.Clean();
                Destroy(node.gameObject);
            }
        }
        nodes.Clear();
        requirements.Clear();

        if (category == null)
        {
            return;
        }
        foreach (Requirement requirement in Singleton<TechTreeStore>.Instance.techTree.requirements.Values)
        {
            if (requirement != null && requirement.active && category.Equals(requirement.Category))
            {
                requirements.Add(requirement);
            }
        }
        // Nodes follow row order, then column order: (row 1, column 2) comes before (row 2, column
        // 0).
        requirements.Sort((a, b) => a.row != b.row ? a.row.CompareTo(b.row) : a.column.CompareTo(b.column));

        foreach (Requirement requirement in requirements)
        {
            // Without a nodeParent, nodes are placed directly under the dialog.
            ResearchIconWidget node = Instantiate(nodePrefab, nodeParent != null ? nodeParent : transform, false);
            node.name = "Research_" + requirement.id;
            node.gameObject.SetActive(true);
            // Each click listener captures its own local copy, so each node selects its own
            // requirement.
            Requirement nodeRequirement = requirement;
            Button nodeButton = node.GetComponent<Button>();
            if (nodeButton != null)
            {
                nodeButton.onClick.AddListener(() => Select(nodeRequirement));
            }
            // The id key lets RefreshNodes find each requirement's node again without rebuilding.
            nodes[requirement.id] = node;
        }
        RefreshNodes();
    }

    private void RefreshNodes()
    {
        foreach (Requirement requirement in requirements)
        {
            ResearchIconWidget node;
            if (nodes.TryGetValue(requirement.id, out node) && node != null)
            {
                // A node is LOCKED when the prerequisites of its next level are not met.
                node.Setup(requirement, GetUserRequirement(requirement), GetTracker(requirement), IsUnlocked(requirement) ? ResearchIconWidget.State.NORMAL : ResearchIconWidget.State.LOCKED);
            }
        }
    }

    /// <summary>
    /// Selects a research of the tree and shows its details; a null or foreign one selects the first.
    /// </summary>
    public void Select(Requirement requirement)
    {
        if (requirement == null || !requirements.Contains(requirement))
        {
            requirement = requirements.Count > 0 ? requirements[0] : null;
        }
        selected = requirement;
        if (detailsPanel != null)
        {
            detailsPanel.SetActive(selected != null);
        }
        if (selected == null)
        {
            return;
        }

        int level = GetLevel(selected);
        // Example: level 3 with maxLevel 3 is maxed, so no next level is looked up and the
        // research button is hidden.
        bool maxed = level >= selected.maxLevel;
        RequirementLevel nextLevel = null;
        if (!maxed && selected.levels != null)
        {
            // Levels are keyed by level number; when level + 1 has no entry, nextLevel stays null
            // and the description falls back to the requirement's own.
            selected.levels.TryGetValue(level + 1, out nextLevel);
        }
        bool researching = GetTracker(selected) != null;
        bool unlocked = IsUnlocked(selected);

        if (nameText != null)
        {
            nameText.text = selected.name;
        }
        if (levelText != null)
        {
            levelText.text = string.Format("Level {0}/{1}", level, selected.maxLevel);
        }
        if (descriptionText != null)
        {
            descriptionText.text = nextLevel != null && !string.IsNullOrEmpty(nextLevel.description) ? nextLevel.description : selected.description;
        }
        if (requirementText != null)
        {
            // The failure message is shown only while the next level is locked.
            requirementText.text = !unlocked && nextLevel != null && nextLevel.prerequisites != null ? nextLevel.prerequisites.failureMessage : string.Empty;
        }
        if (researchButton != null)
        {
            // The button is hidden while maxed or while this requirement is being researched, and
            // it is greyed out when locked.
            researchButton.gameObject.SetActive(!maxed && !researching);
            researchButton.Actionable = unlocked;
            // The alert reads requirementText when tapped, so it shows the failure message set
            // just above.
            researchButton.SetUnactionableAction(() => KrakenScreenController.Instance.ShowAlertModal("Research Required!", requirementText != null ? requirementText.text : selected.name));
        }
        if (speedupButton != null)
        {
            speedupButton.gameObject.SetActive(researching);
        }
    }

    #endregion

    #region Buttons

    public void OnResearchButtonClicked()
    {
        // The conditions Select used are checked again, so a click with a maxed or locked
        // selection sends nothing.
        if (selected == null || GetLevel(selected) >= selected.maxLevel || !IsUnlocked(selected))
        {
            return;
        }
        ResearchService.ResearchStart(gameObject, selected.id, GetLevel(selected) + 1);
    }

    public void OnSpeedupButtonClicked()
    {
        Research ongoing = GetOngoingResearch();
        if (ongoing == null)
        {
            return;
        }
        ResearchTimerTracker tracker = GetTracker(ongoing.Requirement);
        if (tracker != null)
        {
            // Two callbacks go along with the tracker: one opens the inventory speed-ups for it,
            // and the other asks ResearchService to speed up the research.
            StoreService.SpeedupStoreLink(
                tracker,
                true,
                delegate () { InventoryService.ResearchSpeedupLink(tracker); },
                delegate () { ResearchService.ResearchSpeedup(gameObject, tracker); }
            );
        }
    }

    #endregion

    #region Lookups

    private static Research GetOngoingResearch()
    {
        // The first entry of researches is taken as the running research; an empty collection
        // gives null.
        foreach (KeyValuePair<int, Research> pair in Singleton<RequirementStore>.Instance.researches)
        {
            return pair.Value;
        }
        return null;
    }

    private static UserRequirement GetUserRequirement(Requirement requirement)
    {
        UserRequirement userRequirement;
        Singleton<RequirementStore>.Instance.userRequirements.TryGetValue(requirement.id, out userRequirement);
        return userRequirement;
    }

    private static int GetLevel(Requirement requirement)
    {
        UserRequirement userRequirement = GetUserRequirement(requirement);
        // A requirement the player has no entry for counts as level 0.
        return userRequirement != null ? userRequirement.level : 0;
    }

    /// <summary>
    /// The tracker of the research under way on this requirement, null when it is not researched.
    /// </summary>
    private static ResearchTimerTracker GetTracker(Requirement requirement)
    {
        if (requirement == null)
        {
            return null;
        }
        Research ongoing = GetOngoingResearch();
        // Only the requirement that matches the running research gets a tracker.
        if (ongoing == null || ongoing.researchId != requirement.id)
        {
            return null;
        }
        // The cast gives null when the registered tracker is not a ResearchTimerTracker.
        return SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.RESEARCH, requirement.id) as ResearchTimerTracker;
    }

    /// <summary>
    /// Whether the next level's prerequisites are met (true at max level or without prerequisites).
    /// </summary>
    private static bool IsUnlocked(Requirement requirement)
    {
        int level = GetLevel(requirement);
        RequirementLevel nextLevel;
        // Example: at level 2 with no level 3 entry, the research counts as unlocked.
        if (requirement.levels == null || !requirement.levels.TryGetValue(level + 1, out nextLevel) || nextLevel.prerequisites == null)
        {
            return true;
        }
        return nextLevel.prerequisites.AreMet(true);
    }

    #endregion
}
