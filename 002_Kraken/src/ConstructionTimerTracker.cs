/// <summary>
/// Times the building, enhancing or knocking down of a city building, and loads that building's
/// icon and prefab for the speedup display. UpdateModel takes the building id from the model. It
/// takes the level from the model when that level is above zero; otherwise it uses the level of the
/// building already standing on the land at this tracker's ID. It sets the default sprite and
/// prefab, clears earlier queries, and then starts async loads that report to OnIconUpdate and
/// OnPrefabUpdate. Speedup tokens are allowed.
/// </summary>
public class ConstructionTimerTracker : AbstractTimerTracker 
{
	private Construction model;

	public ConstructionTimerTracker(int id, Construction model)
		: base(id, TimerType.CONSTRUCTION, true, true, false, true)
	{
		UpdateModel(model);
	}

	public Construction Model {
		get {
			return model;
		}
	}

	public override bool UpdateModel(object model)
	{
		this.model = (Construction)model;

		//	Update icon
		if(this.model != null)
		{
			int?		regenId = null;
			int?		levelId = null;

			// A level of zero is the knock-down case, which takes its icon from the existing
			// building's current level.
			if(this.model.level > 0)
			{
				//	Build or enhance
				regenId = this.model.levelRegenUnitId;
				levelId = this.model.level;
			}
			else
			{
				//	Knock down
				Land	land = Singleton<LandStore>.Instance.lands[ID];
				if(land != null)
				{
					//	Should be safe to assume that a building is in there
					if(land.userBuilding != null)
					{
						regenId = this.model.levelRegenUnitId;
						levelId = land.userBuilding.level;
					}
				}
			}
			
			// If the land or its building is missing, both stay null and the icon is left as it
			// was.
			if(regenId != null && levelId != null)
			{
				//	Icon
				SpeedupIcon = assetStore.GetDefaultCityBuildingSprite(this);
				SpeedupPrefab = assetStore.GetDefaultCityBuildingPrefab(this);
				assetStore.ClearQueriedAssets(this);
				assetStore.GetCityBuildingSpriteAsync(this, regenId.Value, levelId.Value, OnIconUpdate);
				assetStore.GetCityBuildingPrefabAsync(this, regenId.Value, levelId.Value, OnPrefabUpdate);
			}
		}

		return base.UpdateModel(model);
	}

	public override object[] GetSpeedupFormatParameters()
	{
		if(model != null)
		{
			Building	target = null;
			
			Singleton<TechTreeStore>.Instance.techTree.buildings.TryGetValue(model.levelRegenUnitId, out target);

			// A level above zero gives the name and "lvN", e.g. "lv3"; level 0 gives "destruction
			// of" followed by the name.
			return model.level > 0 ?
			new object[] {
				target != null ? target.name : "Unknown",
				string.Format("lv{0}", model.level)
			} :
			new object[] {
				"destruction of",
				target != null ? target.name : "Unknown"
			};
		}
		return new object[] {
			"Working on",
			"Unknown",
			"0"
		};
	}
	
	public override int GetDuration()
	{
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

	public override int FreeStateTime()
	{
		// The free state begins one free-speedup period before completion, e.g. completionDate
		// 5000 with a period of 300 gives 4700.
		return model.completionDate - (int)Singleton<AttributeStore>.Instance.Query(AttributeType.FREE_SPEEDUP_PERIOD, 0, AttributeContext.NONE, AttributeTarget.GENERAL);
	}

	public override int FinishTime()
	{
		return model.completionDate;
	}

	public override bool CanUseSpeedupTokens()
	{
		return true;
	}
}
