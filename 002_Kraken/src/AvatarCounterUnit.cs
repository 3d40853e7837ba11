using System;

/// <summary>
/// A picture the player can pick for the profile; a free one needs not be owned.
/// </summary>
[Serializable]
public class AvatarCounterUnit : CounterUnit
{
	public bool free;
}
