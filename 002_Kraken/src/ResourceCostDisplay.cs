/*
 * Lists up to four resource costs (gold, food, stone, villagers) as pooled rows under this
 * transform. Each row is marked met or not against the amounts the resource store currently shows.
 * DisplayAttributes first clears earlier rows, then adds one row per positive amount in that fixed
 * order and records it so Clean can release it later. An optional spacer created in Awake is kept
 * below the rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JALMELIO;
using JALMELIO.Utility;

public class ResourceCostDisplay : MonoBehaviour
{
	[Header("Display Style")]
	public int padding;
	RectTransform paddingRect;

	[Header("Optional")]
	public ObjectPool customCategoryTitlePool;
	public ObjectPool customObjectPool;

	List<ResourceCostDisplayItem> resourceCostDisplays;

	private void Awake()
	{
		resourceCostDisplays = new List<ResourceCostDisplayItem>();

		if (padding > 0)
		{
			// The spacer is a bare RectTransform whose LayoutElement reserves padding units of
			// height at the bottom of the layout.
			GameObject padObj = new GameObject("Padding", typeof(RectTransform));
			padObj.AddComponent<LayoutElement>().minHeight = padding;

			paddingRect = padObj.transform as RectTransform;
			paddingRect.SetParent(transform);
			paddingRect.SetAsLastSibling();
		}
	}

	#region view logic

	/// <summary>
	/// Just display the attributes.
	/// </summary>
	public void DisplayAttributes(float res1Amount, float res2Amount, float res3Amount, float res4Amount)
	{
		// Removes the rows from any previous call, so repeated calls replace the list rather than
		// append to it.
		Clean();

		// Amounts of zero or less add no row.
		if (res1Amount > 0)
		{
			ResourceCostDisplayItem gold = GetDisplayItem();

			Resource current;
			// Store keys 1 to 4 line up with gold, food, stone and villager in this method.
			if (!Singleton<ResourceStore>.Instance.displayedResources.TryGetValue(1, out current))
			{
				Logging.LogError("Error getting resource store displayed resources for resource 1", Logging.GetLogPrefix(this));
			}

			// Met when the held amount reaches the cost: a cost of 500 with 300 held shows unmet,
			// and with 500 held shows met.
			gold.SetResource(ResourceType.GOLD, res1Amount, current.amount >= res1Amount);
			gold.transform.SetParent(transform, false);
			resourceCostDisplays.Add(gold);
		}

		if (res2Amount > 0)
		{
			ResourceCostDisplayItem food = GetDisplayItem();

			Resource current;
			if (!Singleton<ResourceStore>.Instance.displayedResources.TryGetValue(2, out current))
			{
				Logging.LogError("Error getting resource store displayed resources for resource 2", Logging.GetLogPrefix(this));
			}

			food.SetResource(ResourceType.FOOD, res2Amount, current.amount >= res2Amount);
			food.transform.SetParent(transform, false);
			resourceCostDisplays.Add(food);
		}

		if (res3Amount > 0)
		{
			ResourceCostDisplayItem stone = GetDisplayItem();

			Resource current;
			if (!Singleton<ResourceStore>.Instance.displayedResources.TryGetValue(3, out current))
			{
				Logging.LogError("Error getting resource store displayed resources for resource 3", Logging.GetLogPrefix(this));
			}

			stone.SetResource(ResourceType.STONE, res3Amount, current.amount >= res3Amount);
			stone.transform.SetParent(transform, false);
			resourceCostDisplays.Add(stone);
		}

		if (res4Amount > 0)
		{
			ResourceCostDisplayItem villager = GetDisplayItem();

			Resource current;
			if (!Singleton<ResourceStore>.Instance.displayedResources.TryGetValue(4, out current))
			{
				Logging.LogError("Error getting resource store displayed resources for resource 4", Logging.GetLogPrefix(this));
			}

			villager.SetResource(ResourceType.VILLAGER, res4Amount, current.amount >= res4Amount);
			villager.transform.SetParent(transform, false);
			resourceCostDisplays.Add(villager);
		}

		if (padding > 0)
		{
			// Rows were appended after the spacer, so it is moved back to the end to stay at the
			// bottom.
			paddingRect.SetAsLastSibling();
		}
	}

	private ResourceCostDisplayItem GetDisplayItem()
	{
		ResourceCostDisplayItem displayItem = null;
		// A custom pool, when assigned, takes precedence over the shared UI pool.
		if (customObjectPool != null)
		{
			displayItem = customObjectPool.GetObject<ResourceCostDisplayItem>();
		}
		else
		{
			displayItem = SingletonBehaviour<SharedUIPoolSingleton>.Instance.resourceCostDisplayPool.GetObject<ResourceCostDisplayItem>();
		}

		return displayItem;
	}

	#endregion

	#region clearers

	/// <summary>
	/// Clean up the items and reusable pooled components.
	/// </summary>
	public void Clean()
	{
		foreach(var item in resourceCostDisplays)
		{
			// Each row is handed back through its PoolableObject component before the list is
			// emptied.
			item.GetComponent<PoolableObject>().Destroy();
		}
		resourceCostDisplays.Clear();
	}

	#endregion
}
