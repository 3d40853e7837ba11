/*
 * Shows a tap-to-collect prompt for a resource-producing building on one land, labelled with the
 * amount gained per tap. Setup centres the city camera on the land's controller and, when the id
 * changes, moves the land observer and runs OnLandUpdate with the store's Land. OnLandUpdate hides
 * all screens when the land has no building or yields no resource. Otherwise it picks the resource
 * type, sets the icon, and re-keys the attribute observers so OnAttributeUpdate keeps the amount
 * text current. OnClick forwards to the land controller's CreateResource.
 */
using UnityEngine;
using JALMELIO.Utility;
using JALMELIO.Observation;
using UnityEngine.UI;

public class CityCreationControlController : JALMELIO.UI.AbstractViewController
{
	[Header("Components")]
	public Text actionText;
	public Image actionIcon;

	private int landId;
	/// <summary>
	/// Null whenever collecting isn't possible, which makes OnClick a no-op.
	/// </summary>
	private CityLayoutLandController landController;
	/// <summary>
	/// Starts at the enum default until OnLandUpdate resolves it. Every attribute key is built from
	/// it, so observers must be removed before it changes.
	/// </summary>
	private ResourceType resType;

	public void Setup(int landId){
		// The controller is null if the layout singleton is missing or has no controller for this
		// land, and then the camera is left alone.
		this.landController = SingletonBehaviour<CityLayoutController>.Instance != null ? SingletonBehaviour<CityLayoutController>.Instance.GetLandController (landId) : null;
		if (this.landController != null) {
			SingletonBehaviour<NavigationController>.Instance.cityCameraController.SetCameraTarget (this.landController.transform.position, new Vector2(0.5f, 0.4f), true, true);
		}

		if(this.landId != landId){
			ResetLandObserver(this.landId, landId);
			this.landId = landId;
			Land l = null;
			this.OnLandUpdate(null, Singleton<LandStore>.Instance.lands.TryGetValue(landId, out l) ? l : null);
		}
	}

	public override void OnBack()
	{
		SingletonBehaviour<CityLayoutController>.Instance.OnLandClicked(-1, true);
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();
		if(this.landId > 0){
			Singleton<LandStore>.Instance.lands.ObserveKey (this.landId, this.OnLandUpdate);
			// The addition and bonus keys are observed for the current resource type. OnLandUpdate
			// re-keys them when it resolves the resource type.
			Singleton<AttributeStore>.Instance.attributes.ObserveKey (Singleton<AttributeStore>.Instance.GetAttributeKey(string.Format("res{0}_per_tap_addition", (int)this.resType)), this.OnAttributeUpdate);
			Singleton<AttributeStore>.Instance.attributes.ObserveKey (Singleton<AttributeStore>.Instance.GetAttributeKey(string.Format("res{0}_per_tap_bonus", (int)this.resType)), this.OnAttributeUpdate);
		}
	}
	
	protected override void OnDisable ()
	{
		base.OnDisable ();
		
		Singleton<LandStore>.Instance.lands.RemoveObservationOnKey (this.landId, this.OnLandUpdate);
		Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey (Singleton<AttributeStore>.Instance.GetAttributeKey(string.Format("res{0}_per_tap_addition", (int)this.resType)), this.OnAttributeUpdate);
		Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey (Singleton<AttributeStore>.Instance.GetAttributeKey(string.Format("res{0}_per_tap_bonus", (int)this.resType)), this.OnAttributeUpdate);
	}

	/// <summary>
	/// Only the bonus-attribute observer moves here, under the current resType. OnLandUpdate later
	/// re-keys both attribute observers once resType is resolved.
	/// </summary>
	protected void ResetLandObserver(int oldLandId, int newLandId){
		Singleton<LandStore>.Instance.lands.RemoveObservationOnKey(oldLandId, this.OnLandUpdate);
		Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey (Singleton<AttributeStore>.Instance.GetAttributeKey(string.Format("res{0}_per_tap_bonus", (int)this.resType)), this.OnAttributeUpdate);
		
		if(this.gameObject.activeInHierarchy && newLandId > 0){
			Singleton<LandStore>.Instance.lands.ObserveKey (newLandId, this.OnLandUpdate);
			Singleton<AttributeStore>.Instance.attributes.ObserveKey (Singleton<AttributeStore>.Instance.GetAttributeKey(string.Format("res{0}_per_tap_bonus", (int)this.resType)), this.OnAttributeUpdate);
		}
	}

	/// <summary>
	/// A landId of 0 or below simply deactivates the object. A missing land or a land without a
	/// building closes all screens through HideAll.
	/// </summary>
	public void OnLandUpdate(Land oldLand, Land newLand){
		bool visible = this.landId > 0;
		this.gameObject.SetActive(visible);
		
		if (!visible) {
			this.landController = null;
			return;
		} 
		if(newLand == null){
			this.landController = null;
			KrakenScreenController.Instance.HideAll();
			return;
		}
		if (newLand.userBuilding == null) {
			this.landController = null;
			KrakenScreenController.Instance.HideAll();
			return;
		}

		Building building = Singleton<TechTreeStore>.Instance.techTree.buildings[newLand.userBuilding.levelRegenUnitId];
		BuildingStats stats = building.stats[newLand.userBuilding.level];
		
		// These removals must come before the loop below, because it may change resType and
		// therefore the keys.
		Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey (Singleton<AttributeStore>.Instance.GetAttributeKey(string.Format("res{0}_per_tap_addition", (int)this.resType)), this.OnAttributeUpdate);
		Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey (Singleton<AttributeStore>.Instance.GetAttributeKey(string.Format("res{0}_per_tap_bonus", (int)this.resType)), this.OnAttributeUpdate);

		bool isErrored = true;
		// Takes the first resource type in enum order with a positive res{n}_per_tap_addition in
		// the building's stats.
		foreach(ResourceType t in System.Enum.GetValues(typeof(ResourceType)))
		{
			float value = 0;
			if(stats != null && stats.attributes.TryGetValue(string.Format("res{0}_per_tap_addition", (int)t), out value) && value > 0)
			{
				this.resType = t;
				isErrored = false;
				break;
			}
		}

		if(isErrored){
			this.landController = null;
			Logging.LogError ("{0}: land Id: {1} does not generate resources.", Logging.GetLogPrefix(this), this.landId);
			KrakenScreenController.Instance.HideAll();
			return;
		}
		
		switch(this.resType)
		{
			case ResourceType.GOLD:
				this.actionIcon.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.collectGold;
				break;
				
			case ResourceType.FOOD:
				this.actionIcon.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.collectFood;
				break;
			
			case ResourceType.STONE:
				this.actionIcon.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.collectGold;
				break;
				
			default:
				Logging.LogError ("{0}: Building Attempting to generate non-gold non-food resource!", Logging.GetLogPrefix(this), this.landId);
				break;
		}


		Singleton<AttributeStore>.Instance.attributes.ObserveKey (Singleton<AttributeStore>.Instance.GetAttributeKey(string.Format("res{0}_per_tap_addition", (int)this.resType)), this.OnAttributeUpdate);
		Singleton<AttributeStore>.Instance.attributes.ObserveKey (Singleton<AttributeStore>.Instance.GetAttributeKey(string.Format("res{0}_per_tap_bonus", (int)this.resType)), this.OnAttributeUpdate);
		// The arguments are ignored; the call just fills in the text straight away.
		OnAttributeUpdate(0f,0f);
	}

	public void OnAttributeUpdate(object oldObject, object newObject){
		AttributeStore attributeStore = Singleton<AttributeStore>.Instance;
		// The queried value is converted to float before dividing by 100. Example: a query result
		// of 250 gives 2.5, shown as "+" plus 2.5 formatted by FormatDouble and the resource
		// title.
		float value = (float)attributeStore.Query (attributeStore.ParseAttributeType ("RES{0}_PER_TAP", (int)this.resType)) / 100;

		actionText.text = string.Format ("+{0} {1}", KrakenUtility.FormatDouble (value), SingletonBehaviour<StringContainerController>.Instance.resourceStringContainer.AssetByType(this.resType).title);
	}

	public void OnClick(){
		if(this.landController != null){
			this.landController.CreateResource ();
		}
	}
}
