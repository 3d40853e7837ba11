/*
 * Turns a building's stats into per-land resource output and shows it through per-resource
 * accumulation objects. SetupTracking reads the building's per-tap and production attributes,
 * stores base rates, creates or destroys accumulation controllers, and subscribes to
 * ResourceUpdateController for each resource with a positive rate; OnEnable and OnDisable repeat
 * that subscription from the stored lists and flags. Tap events arrive in OnResourcesCreated and
 * timed events in OnPassiveResourcesGenerated. Both floor the amount to whole units, carry the
 * fraction to the next event, and pass the whole part to the matching accumulation controller.
 * CreateResource cycles taps through the tappable resources.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CityLandResourceTracker : MonoBehaviour
{
	/// <summary>
	/// These flags gate OnEnable and OnDisable; they stay false until SetupTracking finds a per-tap
	/// or production attribute, so enabling before setup subscribes nothing.
	/// </summary>
	private bool trackingActive;
	private bool trackingPassive;

	private CityLayoutLandController landController;

	/// <summary>
	/// Kept so that accumulation controllers instantiated later by SetupTracking start in the same
	/// darkened state as the existing ones.
	/// </summary>
	private bool accumulationDarkened;

	// ---- Passive resources

	private Dictionary<ResourceType, float> undisplayedPassiveResources;
	/// <summary>
	/// Production per second for each resource, found by dividing the attribute points by 100;
	/// undisplayedPassiveResources holds the fractional remainder carried between ticks.
	/// </summary>
	private Dictionary<ResourceType, float> basePassiveResourceRate;
	/// <summary>
	/// Resources with a positive production rate; the same list drives both subscribing and
	/// unsubscribing, so it has to hold exactly what was registered.
	/// </summary>
	private List<ResourceType> validPassiveResources;

	// ---- Active resources

	private Dictionary<ResourceType, float> undisplayedActiveResources;
	/// <summary>
	/// Resources gained per tap for each resource, again attribute points divided by 100.
	/// </summary>
	private Dictionary<ResourceType, float> baseActiveResourceRate;
	private List<ResourceType> validResourceCreations; // this is a list to track the indicies that are set for the settlement
	/// <summary>
	/// Position in validResourceCreations of the last tapped resource; SetupTracking does not reset
	/// it, but the modulo in CreateResource keeps it in range.
	/// </summary>
	private int resourceCreationIndex;

	/// <summary>
	/// At most one accumulation object per resource, parented under the land's building location.
	/// </summary>
	private Dictionary<ResourceType, AccumulationController> accumulationControllers;

	void Awake()
	{
		landController = GetComponent<CityLayoutLandController>();

		accumulationDarkened = false;

		undisplayedPassiveResources = new Dictionary<ResourceType, float>(new ResourceTypeEqualityComparer());
		basePassiveResourceRate = new Dictionary<ResourceType, float>(new ResourceTypeEqualityComparer());
		validPassiveResources = new List<ResourceType>();

		undisplayedActiveResources = new Dictionary<ResourceType, float>(new ResourceTypeEqualityComparer());
		baseActiveResourceRate = new Dictionary<ResourceType, float>(new ResourceTypeEqualityComparer());
		validResourceCreations = new List<ResourceType>();

		// Every enum value gets a zero remainder up front, so the callbacks can read and add to
		// the entry without checking that it exists.
		foreach (ResourceType resource in Enum.GetValues(typeof(ResourceType))) {
			undisplayedPassiveResources[resource] = 0;
			undisplayedActiveResources[resource] = 0;
		}

		accumulationControllers = new Dictionary<ResourceType, AccumulationController> ();
	}

	void OnEnable()
	{
        if(trackingActive)
        {
            foreach (ResourceType resource in validResourceCreations)
            {
                ResourceUpdateController.Instance.ObserveResourceCreations(resource, OnResourcesCreated);
            }
        }
        if(trackingPassive)
        {
            foreach(ResourceType resource in validPassiveResources)
            {
                ResourceUpdateController.Instance.ObservePassiveResources(resource, OnPassiveResourcesGenerated);
            }
        }
	}

	void OnDisable()
	{
        if(trackingActive)
        {
            foreach (ResourceType resource in validResourceCreations)
            {
                ResourceUpdateController.Instance.RemoveResourceCreationObservation(resource, OnResourcesCreated);
            }
        }
        if(trackingPassive)
        {
            foreach(ResourceType resource in validPassiveResources)
            {
                ResourceUpdateController.Instance.RemovePassiveResourceObservation(resource, OnPassiveResourcesGenerated);
            }
        }
	}

	public void SetupTracking(UserLandState landState)
	{
		trackingActive = false;
		trackingPassive = false;

		// Unsubscribes using the previous lists before they are cleared, because after the Clear
		// calls the old registrations could no longer be found.
		foreach (ResourceType resource in validResourceCreations)
		{
			ResourceUpdateController.Instance.RemoveResourceCreationObservation(resource, OnResourcesCreated);
		}

		foreach (ResourceType resource in validPassiveResources)
		{
			ResourceUpdateController.Instance.RemovePassiveResourceObservation(resource, OnPassiveResourcesGenerated);
		}

		basePassiveResourceRate.Clear ();
		baseActiveResourceRate.Clear ();

		validResourceCreations.Clear();
		validPassiveResources.Clear();

		Building building = null;
		BuildingStats buildingStats = null;
		// With no land state or no building id, buildingStats stays null: every rate becomes 0,
		// both flags stay false and every existing accumulation controller is destroyed.
		if (landState != null && landState.buildingId != null)
		{
			if (!TechTreeStore.Instance.techTree.buildings.TryGetValue (landState.buildingId.Value, out building)) {
				JALMELIO.Utility.Logging.LogError ("CityLandResourceTracker: Building id {0} doesn't exist", landState.buildingId.Value);
				// Returning here leaves the flags false and the lists empty, so nothing is
				// subscribed, while the accumulation controllers from the previous setup are kept.
				return;
			}

			if(!building.stats.TryGetValue(landState.buildingLevel.Value, out buildingStats)) {
				JALMELIO.Utility.Logging.LogError ("CityLandResourceTracker: Building id {0} doesn't have stats for level", landState.buildingId.Value, landState.buildingLevel.Value);
				return;
			}
		}

		foreach (ResourceType resource in Enum.GetValues(typeof(ResourceType)))
		{
			bool validResource = false;
			float flatPoints = 0;
			// The attribute key embeds the enum's integer value; a present attribute marks the
			// resource valid even when its value is zero.
			if (buildingStats != null && buildingStats.attributes != null && buildingStats.attributes.TryGetValue (string.Format("res{0}_production_addition", (int)resource), out flatPoints)) {
				validResource = true;
				trackingPassive = true;
			}

			// 100 points of defined building resources adds pointsPerSecond resources per second in the land
			basePassiveResourceRate[resource] = (float)flatPoints / 100.0f;

			// ---- Active resources 

			flatPoints = 0;
			if (buildingStats != null && buildingStats.attributes != null && buildingStats.attributes.TryGetValue (string.Format("res{0}_per_tap_addition", (int)resource), out flatPoints)) {
				validResource = true;
				trackingActive = true;
			}

			// 100 points of defined building resources adds pointsPerSecond resources per click in the land
			baseActiveResourceRate [resource] = (float)flatPoints / 100.0f;

			// ---- Accumulations

			AccumulationController accumController;
			// A resource that found no attribute loses its accumulation object; a valid one
			// without an object gets one, unless the layout returns no prefab, in which case its
			// output is still tracked but not shown.
			if (accumulationControllers.TryGetValue (resource, out accumController) && !validResource) {
				UnityEngine.Object.Destroy (accumController.gameObject);
				accumulationControllers.Remove (resource);
			} else if(validResource && !accumulationControllers.TryGetValue (resource, out accumController)) {
				AccumulationController prefab = CityLayoutController.Instance.GetResourceAccumulationPrefab (resource);
				if (prefab != null) {
					accumController = UnityEngine.Object.Instantiate (prefab, Vector3.zero, Quaternion.identity) as AccumulationController;
					accumController.transform.SetParent (landController.buildingLocation, false);
					accumController.SetDarkened (this.accumulationDarkened);
					accumulationControllers[resource] = accumController;
				}
			}
		}

		// Only positive rates are subscribed, so a resource whose attribute is 0 can own an
		// accumulation object yet never receive events.
		if (trackingActive) {
			foreach (var pair in baseActiveResourceRate) {
				if (pair.Value > 0) {
					validResourceCreations.Add (pair.Key);
					ResourceUpdateController.Instance.ObserveResourceCreations (pair.Key, OnResourcesCreated);
				}
			}
		}

		if (trackingPassive) {
			foreach (var pair in basePassiveResourceRate) {
				// at this point we've got a list of the resources we
				// need to manage callbacks
				if (pair.Value > 0) {
					validPassiveResources.Add (pair.Key);
					ResourceUpdateController.Instance.ObservePassiveResources (pair.Key, OnPassiveResourcesGenerated);
				}
			}
		}

		// Calling OnEnable here registers each resource that the loops above have collected.
		OnEnable (); // add callbacks to passive resources
	}

	public bool CreateResource()
	{
      	if (validResourceCreations.Count > 0) {
			// The index advances before use: with three tappable resources and index 0, the next
			// taps go to index 1, then 2, then wrap to 0.
			resourceCreationIndex = (resourceCreationIndex + 1) % validResourceCreations.Count;

			ResourceUpdateController.Instance.CreateResource (validResourceCreations [resourceCreationIndex]);
			return true;
		}
		// False tells the caller that this land has no tappable resource.
		return false;
    }
	
	public void OnResourcesCreated(ResourceType resourceType) 
	{
		AttributeStore attrStore = AttributeStore.Instance;
		// The per-tap amount comes from an AttributeStore query on RES{N}_PER_TAP, given the base
		// rate for that resource.
		float resourcesPerTap = attrStore.Query(attrStore.ParseAttributeType("RES{0}_PER_TAP", (int)resourceType), baseActiveResourceRate[resourceType]);

		// grab any undisplayed resources from last tap so we don't lose any floats by floor
		resourcesPerTap += undisplayedActiveResources[resourceType];

		// floor & recalc
		int wholeResourcesPerTap = Mathf.FloorToInt (resourcesPerTap);
		// Worked example, assuming the query returns 0.4: taps yield 0.4, 0.8 and 1.2, so the
		// first two accumulate 0, the third accumulates 1 and 0.2 stays carried.
		undisplayedActiveResources [resourceType] = resourcesPerTap - wholeResourcesPerTap;

		AccumulationController accumulationController;
		if (accumulationControllers.TryGetValue (resourceType, out accumulationController)) {
			accumulationController.Accumulate (wholeResourcesPerTap, true);
		}
    }

	public void OnPassiveResourcesGenerated(ResourceType resourceType, float deltaTime)
	{
		AttributeStore attrStore = AttributeStore.Instance;
		// The base rate is scaled by elapsed time before the query; a rate of 2.5 with deltaTime
		// 0.5 gives 1.25, of which 1 is shown and 0.25 carried if the query returns it unchanged.
		float resources = attrStore.Query(attrStore.ParseAttributeType("RES{0}_PRODUCTION", (int)resourceType), basePassiveResourceRate[resourceType] * deltaTime);

		// grab any undisplayed resources from last tap
		resources += undisplayedPassiveResources[resourceType];

		// floor & recalc
		int wholeResourcesPerTime = Mathf.FloorToInt (resources);
		undisplayedPassiveResources[resourceType] = resources - wholeResourcesPerTime;

		AccumulationController accumulationController;
		if (accumulationControllers.TryGetValue (resourceType, out accumulationController)) {
			// The false flag marks timed production, while tap-driven accumulation passes true.
			accumulationController.Accumulate (wholeResourcesPerTime, false);
		}
	}

	public void SetAccumulationDarkened(bool darkened)
	{
		// Skips the loop entirely when the requested state matches the current one.
		if (accumulationDarkened != darkened) {
			foreach (AccumulationController accumController in accumulationControllers.Values) {
				accumController.SetDarkened (darkened);
			}
			accumulationDarkened = darkened;
		}
	}
}
