/// <summary>
/// Kinds of item (counter unit). The tech tree sends the kind with each item, and it picks the
/// item's class (CounterUnitConverter).
/// </summary>
public enum CounterUnitType
{
	SpeedupToken = 1,
	ResourceToken = 2,
	PointsToken = 3,
	PveEnergy = 4,
	Shield = 5,
	DragonFood = 6,
	Relic = 7,
	Avatar = 8,
	Teleport = 9,
}
