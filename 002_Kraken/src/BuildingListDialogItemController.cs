/*
 * A pooled row of the building list that is configured in one of three modes: build, locked or
 * max. Each Setup method calls Clean, keeps the owning list controller, fills the name and count
 * texts, and asynchronously requests the building's 3D prefab. When the prefab arrives,
 * OnBuildingPrefabLoaded places a copy under thumbnailLocation. Info and Build play a sound and
 * invoke the callbacks stored by Setup. Destroy runs Clean, which drops the callbacks, the model
 * and this row's asset queries.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using JALMELIO.Observation;
using JALMELIO.Extension;

public class BuildingListDialogItemController : PoolableObject
{
    [Header("Building Details")]
    public Transform thumbnailLocation;
    public Text nameText;
    public Text benefitText;
    public Text countText;
    public Text restrictionText;

    [Header("Buttons")]
    public ButtonStyleController buildButton;
    public ButtonStyleController infoButton;

    [Header("Settings")]
    public Color enabledTimerColor;
    public Color disabledTimerColor;

    [Header("Tutorial")]
    public TutorialUIItem tutorialItem;
    public TutorialUIItem buttonTutorialItem;

    /// <summary>
    /// Set by the Setup methods and cleared by Clean. Info and Build do nothing while the matching
    /// callback is null.
    /// </summary>
    private ObserverCallback infoCallback;
    private ObserverCallback buildCallback;

    /// <summary>
    /// OnBuildingPrefabLoaded needs controller to reach perspectiveTarget, so a Setup method must
    /// run before a prefab load completes. Clean sets it to null.
    /// </summary>
    private BuildingListDialogController controller;
    /// <summary>
    /// The one model instance owned by this row. It is replaced on each load and destroyed in
    /// Clean.
    /// </summary>
    private BuildingController buildingController;

    private AssetStore assetStore
    {
        get { return AssetStore.Instance; }
    }

    /// <summary>
    /// Every caller here uses level 1, so the count reads "current/max". For example, 2 built of 3
    /// gives "2/3". Any other level shows "Level N".
    /// </summary>
    private void UpdateVisuals(Building building, BuildingConstructability buildingConstructability, int level = 1)
    {
       nameText.text = building.name;

        // The row itself is passed as caller, the same key Clean later gives to
        // ClearQueriedAssets.
        this.assetStore.GetCityBuildingPrefabAsync(this, building.id, level, OnBuildingPrefabLoaded);

        if(level == 1)
            countText.text = string.Format("{0}/{1}", buildingConstructability.currentBuiltCount, buildingConstructability.maxBuiltCount);
        else
            countText.text = string.Format("Level {0}", level);
    
    }

    public void OnBuildingPrefabLoaded(GameObject loadedBuilding)
    {
        // A null result leaves the current model as it is.
        if(loadedBuilding != null)
        {
            // Any earlier model is destroyed first, so the thumbnail never holds two buildings.
            if(buildingController != null)
            {
                UnityEngine.Object.Destroy(buildingController.gameObject);
                buildingController = null;
            }

            // In Unity, instantiating an inactive object gives an inactive copy, so the clone is
            // set up for the UI before it activates. The prefab is then reactivated immediately.
            loadedBuilding.SetActive(false);

            buildingController = ((GameObject)Instantiate (loadedBuilding)).GetComponent<BuildingController>();

            loadedBuilding.SetActive(true);

            buildingController.SetupForUI(controller.perspectiveTarget.position, Color.white);

            Transform buildingTransform = buildingController.transform;

            buildingTransform.SetParent(thumbnailLocation, false);
            // Parenting uses worldPositionStays false before SetToIndentity is applied to the
            // transform.
            buildingTransform.SetToIndentity();

            buildingController.gameObject.SetActive(true);
        }    
    }

    public void SetupBuild(BuildingListDialogController controller, Building building, BuildingConstructability buildingConstructability, ObserverCallback infoCallback = null, ObserverCallback buildCallback = null)
    {
        // Rows are reused from a pool, so all state from their last use is cleared first.
        this.Clean();

        this.controller = controller;

        this.UpdateVisuals(building, buildingConstructability);

        this.infoCallback = infoCallback;
        this.buildCallback = buildCallback;

        this.buildButton.gameObject.SetActive(true);
        this.infoButton.gameObject.SetActive(false);

        // The build button is always shown in this mode, but it is only pressable when a
        // construction spot is available.
        this.buildButton.interactable = buildingConstructability.constructionSpotAvailable;

        benefitText.text = building.description;

        benefitText.gameObject.SetActive(true);
        restrictionText.gameObject.SetActive(false);

        // Tutorial names are only assigned while a tutorial runs. For building id 12 they are
        // "BuildingListDialogItemController-12" and "BuildingListDialogItemController-12-Button".
        if(TutorialController.RunningInstance != null)
        {
            if (tutorialItem != null)
            {
                tutorialItem.SetTutorialItemName(String.Format("BuildingListDialogItemController-{0}",building.id));
            }

            if (buttonTutorialItem != null)
            {
                buttonTutorialItem.SetTutorialItemName(String.Format("BuildingListDialogItemController-{0}-Button",building.id));
            }
        }
    }

    public void SetupLocked(BuildingListDialogController controller, Building building, BuildingConstructability buildingConstructability, ObserverCallback infoCallback = null)
    {
        this.Clean();

        this.controller = controller;

        this.UpdateVisuals(building, buildingConstructability);

        this.infoCallback = infoCallback;
        // buildCallback is explicitly nulled, so Build is a no-op for locked rows.
        this.buildCallback = null;

        this.buildButton.gameObject.SetActive(false);
        this.infoButton.gameObject.SetActive(true);
        // Locked rows keep a pressable info button and show the constructability failure message
        // instead of the description.
        this.infoButton.interactable = true;

        restrictionText.text = buildingConstructability.countFailureMessage;

        benefitText.gameObject.SetActive(false);
        restrictionText.gameObject.SetActive(true);


        if(TutorialController.RunningInstance != null)
        {
            if (tutorialItem != null)
            {
                // The "Locked" suffix has no separating dash, for example
                // "BuildingListDialogItemController-12Locked".
                tutorialItem.SetTutorialItemName(String.Format("BuildingListDialogItemController-{0}Locked",building.id));
            }

            if (buttonTutorialItem != null)
            {
                buttonTutorialItem.SetTutorialItemName(String.Format("BuildingListDialogItemController-{0}Locked-Button",building.id));
            }
        }
    }

    public void SetupMax(BuildingListDialogController controller, Building building, BuildingConstructability buildingConstructability, ObserverCallback infoCallback = null)
    {
        this.Clean();

        this.controller = controller;

        this.UpdateVisuals(building, buildingConstructability);

        this.infoCallback = infoCallback;
        this.buildCallback = null;

        this.buildButton.gameObject.SetActive(false);
        this.infoButton.gameObject.SetActive(true);
        // Max rows show the info button but disable it, so the stored info callback is not
        // reachable through it.
        this.infoButton.interactable = false;

        restrictionText.text = "Cannot build more of this building";

        restrictionText.gameObject.SetActive(true);
        benefitText.gameObject.SetActive(false);


        if(TutorialController.RunningInstance != null)
        {
            if (tutorialItem != null)
            {
                tutorialItem.SetTutorialItemName(String.Format("BuildingListDialogItemController-{0}Max",building.id));
            }

            if (buttonTutorialItem != null)
            {
                buttonTutorialItem.SetTutorialItemName(String.Format("BuildingListDialogItemController-{0}Max-Button",building.id));
            }
        }
    }
    
    /// <summary>
    /// Clean runs before the base Destroy, so the row's model and asset queries are released along
    /// with it.
    /// </summary>
    public override bool Destroy()
    {
        this.Clean();

        return base.Destroy();
    }

    public void Clean()
    {
        this.infoCallback = null;
        this.buildCallback = null;
        this.controller = null;

        if (buildingController != null)
        {
            UnityEngine.Object.Destroy(buildingController.gameObject);
            buildingController = null;
        }

        this.assetStore.ClearQueriedAssets(this);
    }

    /// <summary>
    /// The sound plays only when a callback will actually run.
    /// </summary>
    public void Info()
    {
        if (this.infoCallback != null)
        {
            AudioController.Instance.PlayInterfaceGenericInfoButton();
            this.infoCallback();
        }
    }

    public void Build()
    {
        if (this.buildCallback != null)
        {
            AudioController.Instance.PlayInterfaceGenericForward();
            this.buildCallback();
        }
    }
}
