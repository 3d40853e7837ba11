using System;
using System.Collections.Generic;

/// <summary>
/// A dragon ability of the tech tree: the attributes it gives. Global abilities help whatever the
/// dragon is in; ability attributes are scaled by the dragon's ability multiplier.
/// </summary>
[Serializable]
public class HeroAbility
{
	public int id;
	public string name;
	public bool isGlobal;
	public bool isAbility;
	public Dictionary<string, float> attributes;
}
