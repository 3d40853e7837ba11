using System;
using System.Collections.Generic;

/// <summary>
/// One land of the player's city as the server sends it: the building standing on it, the
/// construction, clearing or fight going on, the monster holding it, whether it is still
/// unexplored, and the rewards waiting to be collected after clearing.
/// </summary>
[Serializable]
public class Land
{
	public UserBuilding userBuilding;
	public Construction construction;
	public Exploration exploration;
	public CityCombat landCombat;
	public UserLandPve landPve;
	public bool unexplored;
	public List<Reward> drops;
}
