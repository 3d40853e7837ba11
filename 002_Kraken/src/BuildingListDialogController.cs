/*
 * Shows the buildings that can be placed on one land plot as a scrolling list, built from pooled
 * row and divider objects. Setup stores the land id. OnShow subscribes to land and requirement
 * changes, and OnHide removes the same callbacks. OnPop resets both pools. RefreshContent sorts
 * each constructable building into a build, locked or max row and places build rows first. It then
 * starts a coroutine that, after layout, decides whether the list can scroll. Only the first show
 * also runs the speed-up flow for a construction already in progress.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class BuildingListDialogController : KrakenDialogController
{
    /// <summary>
    /// perspectiveTarget's position is read by each row when it sets up its 3D building model.
    /// </summary>
    [Header("3D Settings")]
    public Transform perspectiveTarget;
    public RectTransform clipRectTransform;

    public Color ambientLight = Color.white;
    
    [Header("Object Pools")]
    public ObjectPool itemPool;
    public ObjectPool dividerPool;

    [Header("List Objects")]
    public RectTransform scrollView;
    public RectTransform listView;
    public Scrollbar scrollBar;

    /// <summary>
    /// Set by Setup from args[0], which must be a boxed int, because the unboxing cast throws for
    /// any other type.
    /// </summary>
    public int buildingLandId { get; private set; }

    /// <summary>
    /// False until the first OnShow. That first show resets the scroll position and may open the
    /// speed-up flow, while later shows keep the current scroll position.
    /// </summary>
    private bool firstTimeDisplayFlag = false;
    
    public override void Setup(params object[] args)
    {
        buildingLandId = (int)args[0];	
    }

    /// <summary>
    /// When GetConstructionLand reports a land, this looks up that land's construction timer
    /// tracker and hands it to InventoryService.ConstructionSpeedupLink. It then hides the back
    /// button of the dialog that is on top afterwards.
    /// </summary>
    private void ShowSpeedUpInventoryDialogIfNeed()
    {
        Land constructionLand;
        int constructionLandId;
        LandStore.Instance.GetConstructionLand(out constructionLand, out constructionLandId);
        if (constructionLand != null)
        {
            var timer = (ConstructionTimerTracker)TimerTrackingController.Instance.GetTracker(TimerType.CONSTRUCTION, constructionLandId);

                InventoryService.ConstructionSpeedupLink(timer);

                // TopDialog is read after the link call, so the back button hidden belongs to
                // whichever dialog is on top at that moment.
                var ditaliog = (KrakenDialogController)KrakenScreenController.Instance.TopDialog;
                ditaliog.dialogBackButton.SetActive(false);

        }
    }

	public override void OnShow()
	{
        // These subscriptions must stay paired with the RemoveObservation calls in OnHide, or
        // callbacks would keep firing on a hidden dialog.
        LandStore.Instance.lands.Observe(OnMapUpdate);
	    RequirementStore.Instance.userRequirements.Observe(OnRequirementsUpdate);

	    if (!firstTimeDisplayFlag)
        {
            RefreshContent(true);
            ShowSpeedUpInventoryDialogIfNeed();
            firstTimeDisplayFlag = true;
        }
        else
        {
            RefreshContent(false);
        }

        // Pending construction-complete toasts are dismissed whenever the list opens.
        KrakenScreenController.Instance.toastOverlay.DismissCategory(ToastType.ConstructionComplete);

        base.OnShow();
	}

	public override void OnHide()
	{
        LandStore.Instance.lands.RemoveObservation(OnMapUpdate);
	    RequirementStore.Instance.userRequirements.RemoveObservation(OnRequirementsUpdate);

        base.OnHide();
	}

	public override void OnPop()
	{
        itemPool.Reset();
        dividerPool.Reset();

        base.OnPop();
	}
    
    public void OnMapUpdate()
    {
        Land land = null;
        // The dialog closes when the land disappears from the store or already has a building.
        // Otherwise the list is rebuilt with the scroll position reset.
        if (!LandStore.Instance.lands.TryGetValue(buildingLandId, out land) || land.userBuilding != null)
        {
            OnCloseButtonClicked();
        }
        else
        {
            RefreshContent(true);
        }
    }
    
    public void OnRequirementsUpdate()
    {
        RefreshContent(true);
    }

    /// <summary>
    /// With the default false, the divider is appended after the rows already parented, so dividers
    /// interleave in call order. true moves it to the top instead.
    /// </summary>
    void AddDivider(bool firstSibling = false)
    {
        GameObject divider = this.dividerPool.GetObject();
        divider.transform.SetParent(listView, false);
		if(firstSibling) { divider.transform.SetAsFirstSibling(); }
    }

    void RefreshContent(bool resetScrollViewNormalizedPosition = true)
    {
        Land landForUpgrade = null;
        int landRegenUnitId = -1;
        LandStore.Instance.GetConstructionLand(out landForUpgrade, out landRegenUnitId);
        
        List<Building> constructableBuildings = TechTreeStore.Instance.ConstructableBuildingsForLand(buildingLandId);
        List<BuildingListDialogItemController> lockedBuildings = new List<BuildingListDialogItemController>();
        // Both pools are reset before any row is requested, so each refresh builds the list again
        // from the start.
        this.itemPool.Reset();
	    this.dividerPool.Reset();

	    // If there is only one candidate and it is unavailable, no list is shown. The dialog hides
	    // and an alert lists the missing requirement. Dismissing the alert calls OnLandClicked(-1,
	    // false) and hides all dialogs. The early return skips the row building below.
	    if (constructableBuildings.Count == 1)
        {
            Building buildingToBuild = constructableBuildings[0];
		    BuildingConstructability currentBuidlingBuildable = buildingToBuild.GetConstructability(this.buildingLandId, 1);
		    if (!currentBuidlingBuildable.available)
            {    
				KrakenScreenController.Instance.HideDialog<BuildingListDialogController>();
                KrakenScreenController.Instance.ShowAlertModalAsync(buildingToBuild.name, "You can't build that yet!" + "\n\nFirst you'll need:" + "\n\t" + currentBuidlingBuildable.countFailureMessage, delegate(object caller, System.Action<Sprite> OnIconUpdate) {
					this.assetStore.GetCityBuildingSpriteAsync(caller, buildingToBuild.id, 1, OnIconUpdate);
				}, delegate(){
					CityLayoutController.Instance.OnLandClicked (-1, false);
					KrakenScreenController.Instance.HideDialogs();
				});
			return;
            }
        }

		// Counts rows parented so far, locked and max rows included, despite the name. It is only
		// tested for > 0, so a divider goes before every row except the first.
		int validBuildableCount = 0;
        foreach (Building building in constructableBuildings)
        {
			// A per-iteration local, so each row's delegate links to its own building's id.
			int largestBuildingId = building.id;
            BuildingConstructability buildingConstructability = building.GetConstructability(this.buildingLandId, 1);
			// There are three cases. Visible but unavailable gives a locked row. Available with
			// current count below max gives a build row. A count equal to max gives a max row, but
			// only if the building is visible or at least one is built. Any other combination gets
			// no row. For example, unavailable, invisible, 0/0 reaches the third branch and is
			// skipped because it is invisible with none built.
			if (!buildingConstructability.available && buildingConstructability.visible)
            {
                BuildingListDialogItemController buildingItem = itemPool.GetObject<BuildingListDialogItemController>();
                buildingItem.SetupLocked(this, building, buildingConstructability,
                    delegate()
                    {
                        LandService.BuildingUpgradeLink(this.buildingLandId, largestBuildingId);
                    });
                // Locked rows are held back here and parented after all build rows.
                lockedBuildings.Add(buildingItem);
            }
			else if (buildingConstructability.available && buildingConstructability.currentBuiltCount < buildingConstructability.maxBuiltCount)
            {
				if (validBuildableCount > 0)
					this.AddDivider();
				
                BuildingListDialogItemController buildingItem = itemPool.GetObject<BuildingListDialogItemController>();
                buildingItem.SetupBuild(this, building, buildingConstructability, null,
                    delegate()
                    {
                        LandService.BuildingUpgradeLink(this.buildingLandId, largestBuildingId);
                    });
                buildingItem.transform.SetParent(listView, false);
                validBuildableCount++;
            }
            else if (buildingConstructability.currentBuiltCount == buildingConstructability.maxBuiltCount)
            {
                if (buildingConstructability.visible || buildingConstructability.currentBuiltCount > 0)
                {
					if (validBuildableCount > 0)
						this.AddDivider();
					
                    BuildingListDialogItemController buildingItem = itemPool.GetObject<BuildingListDialogItemController>();
                    buildingItem.SetupMax(this, building, buildingConstructability, 
                        delegate()
                        {
                            LandService.BuildingUpgradeLink(this.buildingLandId, largestBuildingId);
                        });
                    // Max rows are held back with the locked rows, in loop order.
                    lockedBuildings.Add(buildingItem);
                }
            }
        }

        // Held-back rows go after the build rows, with the same divider rule. Two build rows and
        // one locked row give: row, divider, row, divider, locked row.
        foreach (BuildingListDialogItemController item in lockedBuildings)
        {
            if (validBuildableCount > 0)
                this.AddDivider();

            item.transform.SetParent(listView, false);
            validBuildableCount++;
        }

        StartCoroutine(UpdateScrollability(resetScrollViewNormalizedPosition));
    }

    private IEnumerator UpdateScrollability(bool resetNormalizedPosition)
    {
        // Waiting for end of frame lets the layout size listView before heights are compared.
        yield return new WaitForEndOfFrame();

        // An equal height still counts as scrolling.
        bool scrolling = listView.transform.GetComponent<RectTransform>().rect.height >= scrollView.transform.GetComponent<RectTransform>().rect.height;

        if(resetNormalizedPosition)
        {
            // In a ScrollRect, normalizedPosition (0,1) is the top-left, so the list starts at its
            // first row.
            scrollView.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
        }
        scrollView.GetComponent<ScrollRect>().vertical = scrolling;
        scrollBar.gameObject.SetActive(scrolling);
    }
    
    public override void OnCloseButtonClicked()
    {
        // The city layout is told OnLandClicked(-1, true) before the base close runs.
        CityLayoutController.Instance.OnLandClicked(-1, true);
        base.OnCloseButtonClicked();
    }
}
