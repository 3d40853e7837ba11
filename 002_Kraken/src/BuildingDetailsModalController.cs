/*
 * Shows a modal describing one building at one level. Setup stores the building id and level, and
 * OnShow resolves them against the tech tree before filling the header, description and attribute
 * list. OnShow also requests a 3D model, which arrives later through OnBuildingPrefabLoaded. Setup
 * must run before OnShow, because OnShow reads the cached id and level and hides the modal when
 * either lookup fails. On hide, Clean destroys the model instance and clears this modal's queried
 * assets, so each showing starts empty.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JALMELIO.Utility;
using JALMELIO.Extension;

// This class establishes communication between the controls in the building details modal view and the data it is supposed to describe.
public class BuildingDetailsModalController : KrakenModalController
{
    #region Header Components

    [Header("Header Components")]
    public Text header = null;
    public Text description = null;

    #endregion

    #region 3D Building
    [Header("3D Building")]
    public RectTransform clipRectTransform = null;
    public Transform buildingPerspectiveTarget = null;
    public Transform buildingLocation = null;

    #endregion

    #region Details Components

    [Header("Details Components")]
    public GameObject detailsList = null;
    public ScrollRect detailsScrollRect = null;
    public Scrollbar detailsScrollBar = null;
    public AttributeDisplay detailsAttributeDisplay = null;
    
    #endregion

    // Cached values to help set up this building details view
    private Building building = null;
    private BuildingStats buildingStats = null;
    private BuildingController buildingController = null;
    /// <summary>
    /// These stay -1 until a Setup call succeeds. A Setup call with the wrong argument count keeps
    /// whatever values were stored before, and OnShow then looks those up.
    /// </summary>
    private int buildingId = -1;
    private int buildingLevel = -1;

    #region KrakenModal lifecycle

    public override void Setup(params object[] args)
    {
        if (args.Length != 2)                                                                           // Validate the appropriate number of parameters was received
        {
            Logging.LogError("{0}: 2 parameters expected [(int) buildingId, (int) buildingLevel], got {1}", Logging.GetLogPrefix(this), args.Length);
            return;
        }

        // Convert.ToInt32 accepts any convertible boxed value, such as a long or a numeric string.
        // It turns null into 0 and throws when the value cannot be converted.
        this.buildingId = System.Convert.ToInt32(args[0]);                                              // First parameter is building's id
        this.buildingLevel = System.Convert.ToInt32(args[1]);                                           // Second parameter is building's level
    }

    public override void OnShow()
    {
        detailsScrollRect.verticalNormalizedPosition = 0;                                               // Set to the top so that it is always at top when showing building details.
        
        if (!Singleton<TechTreeStore>.Instance.techTree.buildings.TryGetValue(this.buildingId, out this.building))
        {                                                                                               // Re-fetch building since this view could possibly have new building.
            Logging.LogError("{0}: building with id {1} does not exist.", Logging.GetLogPrefix(this), this.buildingId);
            KrakenScreenController.Instance.HideModal<BuildingDetailsModalController>();
            // Returning here skips both PopulateView and base.OnShow, so a failed lookup never
            // fills the view.
            return;
        }

        if (!this.building.stats.TryGetValue(this.buildingLevel, out this.buildingStats))               // Get the stats information for appropriate level
        {
            Logging.LogError("{0}: building stats with id {1} level {2} do not exist.", Logging.GetLogPrefix(this), this.buildingId, this.buildingLevel);
            KrakenScreenController.Instance.HideModal<BuildingDetailsModalController>();
            return;
        }
        
        this.PopulateView();
        base.OnShow();
    }

    public override void OnHide()
    {
        // Clean destroys the 3D instance and clears this modal's queried assets. The attribute
        // display is cleared separately because Clean does not touch it.
        Clean();
        this.detailsAttributeDisplay.Clean();
        base.OnHide();
    }

    #endregion
    
    public void Clean()
    {
        if (this.buildingController != null)
        {
            GameObject.Destroy(this.buildingController.gameObject);
            this.buildingController = null;
        }
        this.assetStore.ClearQueriedAssets(this);
    }

    #region Callbacks

    /// <summary>
    /// Callback for GetCityBuildingPrefabAsync. A null prefab is ignored and leaves any model
    /// already shown in place. Otherwise the previous instance is destroyed first, so only one
    /// model sits under buildingLocation.
    /// </summary>
    public void OnBuildingPrefabLoaded(GameObject loadedBuilding)
    {
        // Show exact building sprite
        if(loadedBuilding != null)
        {
            // Destroy old buildingController
            if (this.buildingController != null)
            {
                GameObject.Destroy(this.buildingController.gameObject);
                this.buildingController = null;
            }

            // Instantiate new building controller
            this.buildingController = GameObject.Instantiate(loadedBuilding).GetComponent<BuildingController>();
            // The model is set up with the perspective target's world position and white. It is
            // then parented with worldPositionStays false, so its local values, not its world
            // placement, carry over under buildingLocation.
            this.buildingController.SetupForUI(this.buildingPerspectiveTarget.position, Color.white);
            Transform buildingTranform = this.buildingController.transform;
            buildingTranform.SetParent(this.buildingLocation, false);
            buildingTranform.SetToIndentity();
        }
    }

    #endregion

    #region View Logic

    protected void PopulateView()
    {
        // For example, level 3 of a building named Farm gives "LV 3 Farm".
        this.header.text = string.Format("LV {0} {1}", this.buildingLevel, this.building.name);
        this.assetStore.ClearQueriedAssets(this);
        // The model may arrive after this method returns. The header and text are filled
        // regardless of whether it ever loads.
        this.assetStore.GetCityBuildingPrefabAsync(this, this.buildingId, this.buildingLevel, OnBuildingPrefabLoaded, true);

        this.description.text = (this.buildingStats.descriptionText != null ? this.buildingStats.descriptionText : "Some awesome building just sitting around!");

        this.detailsAttributeDisplay.SetStyle(AttributeDisplay.DisplayStyle.DISPLAY);

        // Attribute names come from the keys of this level's stats. With no attributes the set
        // stays empty, and an empty list is passed to the display.
        HashSet<string> attributes = new HashSet<string>();
        if (this.buildingStats != null && this.buildingStats.attributes != null)
        {
            attributes.UnionWith(this.buildingStats.attributes.Keys);
        }

        var attributeDict = Singleton<LandStore>.Instance.GetAttributesFromBuildingStats(this.buildingStats, attributes);
        this.detailsAttributeDisplay.DisplayAttributes(null, attributeDict, new List<string>(attributes));

        StartCoroutine(this.UpdateScrollability());
    }

    IEnumerator UpdateScrollability()
    {
        // Waiting for the end of the frame lets layout size the details list first. Scrolling
        // turns on when the list is at least as tall as the viewport: a 900-high list in a
        // 600-high viewport scrolls, while a 400-high list does not and its scrollbar is hidden.
        yield return new WaitForEndOfFrame();
        bool scrolling = (this.detailsList.transform as RectTransform).rect.height >= (this.detailsScrollRect.transform as RectTransform).rect.height;
        this.detailsScrollRect.vertical = scrolling;
        this.detailsScrollBar.gameObject.SetActive(scrolling);
    }
    #endregion

    #region User Input

    public void OnClosePressed()
    {
        KrakenScreenController.Instance.HideModal<BuildingDetailsModalController>();
    }
    #endregion
}
