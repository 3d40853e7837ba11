using System;

/// <summary>
/// A land being cleared. Dates are server timestamps in seconds.
/// </summary>
[Serializable]
public class Exploration : IEquatable<Exploration>
{
	public int startDate;
	public int completionDate;

	public override bool Equals(object obj)
	{
		return Equals(obj as Exploration);
	}

	public bool Equals(Exploration other)
	{
		if (other == null)
			return false;
		return startDate == other.startDate && completionDate == other.completionDate;
	}

	public override int GetHashCode()
	{
		return startDate ^ completionDate;
	}
}
