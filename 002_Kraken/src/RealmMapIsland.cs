using System;

/// <summary>
/// A land mass of the realm map and the ids of the other islands that can be reached from it.
/// </summary>
[Serializable]
public struct RealmMapIsland
{
	public int id;
	public int[] destinations;

	/// <summary>
	/// True for the island itself and for every island listed in destinations.
	/// </summary>
	public bool CanReach(int islandId)
	{
		if (islandId == id)
		{
			return true;
		}
		if (destinations != null)
		{
			foreach (var destination in destinations)
			{
				if (destination == islandId)
				{
					return true;
				}
			}
		}
		return false;
	}
}
