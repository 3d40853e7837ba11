/// <summary>
/// Times the crafting of a piece of equipment and shows that equipment's icon in the speedup
/// display. UpdateModel reloads the icon only when the first model arrives or when the equipment id
/// or level changes. It compares against the old model before it replaces it, so the stored model
/// must be assigned last. Speedup text uses the user equipment's name and the crafting level.
/// </summary>
public class CraftingTimerTracker : AbstractTimerTracker {
	protected Crafting model;

	public CraftingTimerTracker(int id, Crafting model)
		: base(id, TimerType.CRAFTING, true, true, false, false)
	{
		UpdateModel(model);
	}

	public Crafting Model { get { return model; } }
	
	public override bool UpdateModel(object model)
	{
		Crafting	crafting = (Crafting)model;

		// A null model skips all icon work but is still stored below.
		if(crafting != null)
		{
			//	Check for model change
			if(this.model == null || crafting.equipmentId != this.model.equipmentId || crafting.equipmentLevel != this.model.equipmentLevel)
			{
				UserExperienceUnit	userEquipment;
				// An id that is missing from userEquipment leaves it null, so no icon request is
				// made.
				Singleton<EquipmentStore>.Instance.userEquipment.TryGetValue(crafting.equipmentId, out userEquipment);

				if(userEquipment != null)
				{
					//	If either assets fail to mach, set the defaults
					SpeedupIcon = assetStore.GetDefaultEquipmentIcon(this, userEquipment.ExperienceUnit.GetValidSlot());
					
					//	Load the equipment's icon (if any - otherwise it will set the default icon).
					assetStore.ClearQueriedAssets(this);
					assetStore.GetEquipmentAssetAsync(this, userEquipment.ExperienceUnit, userEquipment.ExperienceUnit.GetValidSlot(), OnIconUpdate);
				}
			}
		}

		this.model = crafting;

		return base.UpdateModel(model);
	}
	
	public override object[] GetSpeedupFormatParameters()
	{
		if(model != null)
		{
			UserExperienceUnit		userEquipment;

			Singleton<EquipmentStore>.Instance.userEquipment.TryGetValue(model.equipmentId, out userEquipment);

			return new object[] {
				userEquipment != null ? userEquipment.ExperienceUnit.name : "Unknown",
				model.equipmentLevel
			};
		}
		return new object[] {
			"Unknown",
			"1"
		};
	}
	
	public override int GetDuration()
	{
		// E.g. startDate 300 and completionDate 900 give 600; with no model, 1.
		return model != null ? (model.completionDate - model.startDate) : 1;
	}
	
	public override bool IsStarted()
	{
		return model != null;
	}
	
	public override bool CanBeHelped()
	{
		return false;
	}

	public override int FreeStateTime() {
		// The free state begins one free-speedup period before completion, e.g. completionDate 900
		// with a period of 120 gives 780.
		return model.completionDate - (int)Singleton<AttributeStore>.Instance.Query(AttributeType.FREE_SPEEDUP_PERIOD, 0, AttributeContext.NONE, AttributeTarget.GENERAL);
	}

	public override int FinishTime() {
		return model.completionDate;
	}
}
