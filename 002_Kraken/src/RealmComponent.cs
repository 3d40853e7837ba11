/*
 * Holds one component of a realm object, a typed id with a level and a size, and converts it into
 * the matching UI item. Each As... method returns null unless componentType is the kind that
 * method converts.
 */
using UnityEngine;
using System;

[System.Serializable]
public class RealmComponent
{
	/// <summary>
	/// The shifts by 3 give the values 0, 8, 16 and 24.
	/// </summary>
	public const int DRAGON_BODY_MASK = (0 << 3);
	public const int DRAGON_HORNS_MASK = (1 << 3);
	public const int DRAGON_TAIL_MASK = (2 << 3);
	public const int DRAGON_HUE_MASK = (3 << 3);
	
	public RealmComponentModelType modelType;
	public RealmComponentType componentType;
	public int componentId;
	public int level;
	public ulong size;

	public TroopItem AsTroopItem()
	{
		if (componentType == RealmComponentType.TROOP)
		{
			return new TroopItem(componentId, level, size);
		}
		return null;
	}

	public TroopItem AsInjuredTroopItem()
	{
		if (componentType == RealmComponentType.INJURED_TROOP)
		{
			return new TroopItem(componentId, level, size);
		}
		return null;
	}

	public HeroItem AsHeroItem()
	{
		if (componentType == RealmComponentType.DRAGON)
		{
			return new HeroItem(level, componentId);
		}
		return null;
	}

	public ResourceRowItem AsResourceItem()
	{
		if (componentType == RealmComponentType.RESOURCE)
		{
			return new ResourceRowItem((ResourceType)componentId, size);
		}
		return null;
	}
}
