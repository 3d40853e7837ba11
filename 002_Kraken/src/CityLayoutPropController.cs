/*
 * Holds the sprite and mesh renderers to darken; when no sprites are assigned it gathers every
 * SpriteRenderer in its children, and can set each sprite's sorting order from its transform at
 * start.
 */
using UnityEngine;

public class CityLayoutPropController : MonoBehaviour
{
	[Header("ColorableElements")]
	public SpriteRenderer[] darkenSprites;
	public MeshRenderer[] darkenMeshes;

	[Tooltip("When true, will calculate the sorting order of an attached sprite renderer based on y position at runtime.")]
	public bool calculateSortingOrder = false;

	void Awake()
	{
		// Gathering happens in Awake so the list exists before Start computes sorting orders.
		if (darkenSprites.Length == 0) darkenSprites = GetComponentsInChildren<SpriteRenderer>();
	}

	void Start()
	{
		if (calculateSortingOrder)
		{
			foreach (var renderer in darkenSprites)
			{
				renderer.sortingOrder = KrakenUtility.BuildingTransformToSortingOrder(renderer.transform);
			}
		}
	}
}
