/// <summary>
/// Kind of character drawn on the realm map.
/// </summary>
public enum RealmCharacterType
{
	Troop,
	Dragon,
	Scout,
	Medic,
	Trader,
	Wizard
}
