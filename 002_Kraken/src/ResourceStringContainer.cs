using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Names of the resources and of jewels.
/// </summary>
[Serializable]
public class ResourceStringContainer : ScriptableObject
{
	[Serializable]
	public class ResourceStrings
	{
		public ResourceType type;
		public string title;
	}

	public ResourceStrings jewel = new ResourceStrings { title = "Jewels" };

	public List<ResourceStrings> resources = new List<ResourceStrings>
	{
		new ResourceStrings { type = ResourceType.GOLD, title = "Gold" },
		new ResourceStrings { type = ResourceType.FOOD, title = "Food" },
		new ResourceStrings { type = ResourceType.STONE, title = "Stone" },
		new ResourceStrings { type = ResourceType.VILLAGER, title = "Villagers" },
	};

	/// <summary>
	/// The strings of the resource; one without its own entry is named after its type.
	/// </summary>
	public ResourceStrings AssetByType(ResourceType type)
	{
		if (resources != null)
		{
			foreach (var resource in resources)
			{
				if (resource != null && resource.type == type)
				{
					return resource;
				}
			}
		}
		string name = type.ToString();
		return new ResourceStrings { type = type, title = name.Substring(0, 1) + name.Substring(1).ToLowerInvariant() };
	}
}
