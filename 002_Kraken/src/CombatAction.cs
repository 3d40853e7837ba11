/// <summary>
/// What a participant did in a combat: started it or joined it.
/// </summary>
public enum CombatAction
{
	INITIATE = 0,
	REINFORCE = 1
}
