/*
 * Lays footprint sprites along a march path, in a window around the march's current position.
 * Setup must run first: it places this object at the march source and turns its local x-axis
 * toward the march direction. Each frame, prints behind the window go to the reusables pool, and
 * new prints, taken from the pool before any are created, are laid ahead.
 */
using UnityEngine;

public class FootprintController : MonoBehaviour 
{
	public Sprite footprint;
	public Transform components;
	public Transform reusables;

	public static float FOOTPRINT_UNIT_LENGTH = 0.384f;
	public static float FOOTPRINT_FRONT_LENGTH = 2.0f;
	public static float FOOTPRINT_BACK_LENGTH = 1.6f;

	private float distance
	{
		get
		{
			// Distance covered so far, since Setup puts localPosition at the march source.
			return (march.CurrentPosition - (Vector2)transform.localPosition).magnitude;
		}
	}

	private float maxDistance;
	private float headDistance;

	private March march;

	public void Setup(March march)
	{
		this.march = march;

		transform.localPosition = march.SourcePosition; 
		maxDistance = (march.DestinationPosition - march.SourcePosition).magnitude;

		Vector2 u = march.direction;
		float angle = Mathf.Atan2(u.y, u.x) * Mathf.Rad2Deg;
		transform.rotation = Quaternion.Euler(0, 0, angle);

		headDistance = Mathf.Max(0, distance - FOOTPRINT_BACK_LENGTH);
	}

	void Update()
	{
		foreach (Transform child in components)
		{
			Vector3 v = child.localPosition;
			// Prints more than FOOTPRINT_BACK_LENGTH behind the current distance are parked and
			// hidden for reuse.
			if (v.magnitude < distance - FOOTPRINT_BACK_LENGTH)
			{
				child.SetParent(reusables);
				child.gameObject.SetActive(false);
			}
		}

		// Example: with distance 1.0 and maxDistance 10, headDistance starts at 0 and prints go at
		// 0, 0.384, up to 2.688, stopping before 3.072 exceeds 3.0.
		while (headDistance <= Mathf.Min(distance + FOOTPRINT_FRONT_LENGTH, maxDistance))
		{
			GameObject obj = null;
			if (reusables.childCount > 0)
			{
				obj = reusables.GetChild(0).gameObject;
				obj.SetActive(true);
			}
			else
			{
				obj = new GameObject();
				SpriteRenderer spriteRenderer = obj.AddComponent<SpriteRenderer>();
				spriteRenderer.sprite = footprint;
				spriteRenderer.color = new Color(1f, 1f, 1f, 200f/255f);
				spriteRenderer.sortingOrder = RealmHelper.GetTerrainSortingOrder(RealmMapBiome.Unknown) + 1;
			}
			obj.transform.SetParent(components);
			obj.transform.localPosition = new Vector3(headDistance, 0, 0);
			obj.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
			obj.transform.localRotation = Quaternion.Euler(0, 0, 0);

			headDistance += FOOTPRINT_UNIT_LENGTH;
		}

	}
}
