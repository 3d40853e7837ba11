using System;

/// <summary>
/// The player's view of one land: its state, the building on it (id and level) and, while a
/// monster holds it, the land PvE index. LandStore keeps one per land and tells observers old and
/// new value, so equality covers every field.
/// </summary>
[Serializable]
public class UserLandState : IEquatable<UserLandState>
{
	public int landId;
	public LandState state;
	public int? buildingId;
	public int? buildingLevel;
	public int? landPveIndex;

	public override bool Equals(object obj)
	{
		return Equals(obj as UserLandState);
	}

	public bool Equals(UserLandState other)
	{
		if (other == null)
			return false;
		return landId == other.landId
			&& state == other.state
			&& buildingId == other.buildingId
			&& buildingLevel == other.buildingLevel
			&& landPveIndex == other.landPveIndex;
	}

	public override int GetHashCode()
	{
		return landId;
	}
}
