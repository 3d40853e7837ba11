/*
 * A singleton dialog that lists research. It shows one row per research still in progress, then a
 * separator if there is any, then one row per active research category in sortRank order. The list
 * is rebuilt from scratch when the dialog is enabled and whenever the observed research collection
 * reports a change. Observation is added in OnEnable and removed in OnDisable.
 * ClearSingletonInstance destroys the instance and resets the static reference.
 */
using UnityEngine;
using System.Collections.Generic;
using JALMELIO;
using UnityEngine.UI;
using JALMELIO.Extension;
using System.Linq;

public class ResearchMenuController : KrakenDialogController, IClearableSingleton {
  
    public static ResearchMenuController Instance { get; private set; }

    public ResearchMenuItemController researchCategoryItemController;

    public GameObject researchCategorySeparateLine;

    public RectTransform scrollView;
    public GameObject scrollContents;
    public GameObject listView;
    public GameObject footer;


    protected override void Awake() {
        base.Awake();
        // A duplicate is destroyed and leaves the existing Instance in place.
        if (Instance != null && Instance != this) {
            Destroy(this.gameObject);
            return;
        }

        Instance = this;
        SingletonUtility.RegisterSingleton<ResearchMenuController>(Instance);
    }


    protected override void OnEnable() {
        base.OnEnable();
        // Observation is removed again in OnDisable, so a hidden dialog does not rebuild.
        Singleton<RequirementStore>.Instance.researches.Observe(OnUserResearchUpdate);
        Refresh();
    }

    protected override void OnDisable() {
        base.OnDisable();
        Singleton<RequirementStore>.Instance.researches.RemoveObservation(OnUserResearchUpdate);
    }

    public void OnUserResearchUpdate() {
        Refresh();
    }


    private void ClearList() {
        foreach (Transform child in listView.transform) {
            // Unity's Destroy takes effect at the end of the frame, so the old rows still exist
            // while Refresh adds the new ones.
            Destroy(child.gameObject);
        }
    }

    private void Refresh() {
        ClearList();

        AccessibleTechTree tree = Singleton<TechTreeStore>.Instance.techTree;        

        List<Research> ongoingItems = new List<Research>();
        foreach (Research research in Singleton<RequirementStore>.Instance.researches.Values) {
            // A research counts as ongoing when the user has no requirement record for it, or has
            // one below the research's level. For example, user level 2 against research level 3
            // is ongoing.
            UserRequirement userRequirement = Singleton<RequirementStore>.Instance.userRequirements.GetValueOrDefault(research.researchId);
            if (userRequirement == null || userRequirement.level < research.level) {
                ongoingItems.Add(research);
            }
        }
        foreach (Research research in ongoingItems) {
            ResearchMenuItemController researchCategory = Instantiate<ResearchMenuItemController>(researchCategoryItemController);
            researchCategory.transform.SetParent(listView.transform, false);
            researchCategory.Setup(research);
        }
        if (ongoingItems.Count > 0) {
            GameObject separateLine = Instantiate(researchCategorySeparateLine);
            separateLine.transform.SetParent(listView.transform, false);
        }

        // Sorted ascending by sortRank; only categories that are both RESEARCH and active get a
        // row.
        foreach (RequirementCategory requirementCategory in tree.requirementCategories.OrderBy((RequirementCategory oItem) => oItem.sortRank)) {
            if (requirementCategory.type == RequirementType.RESEARCH && requirementCategory.active) {
                ResearchMenuItemController newCategory = Instantiate<ResearchMenuItemController>(researchCategoryItemController);
                newCategory.transform.SetParent(listView.transform, false);
                newCategory.Setup(requirementCategory);
            }
        }

        // Vertical scrolling is switched on again after every rebuild.
        scrollView.GetComponent<ScrollRect>().vertical = true;
    }


    public override void OnBackButtonClicked() {
        KrakenScreenController.Instance.HideDialog<ResearchMenuController>();
    }

    public void ClearSingletonInstance()
    {
        if (Instance != null)
        {
            Destroy(Instance.gameObject);
            Instance = null;
        }
    }
}
