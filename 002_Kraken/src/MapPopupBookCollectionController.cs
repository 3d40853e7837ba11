/*
 * Tilts a set of transforms by the map camera angle each time the object is enabled. Targets are
 * the direct children of each parent plus the individual targets, collected with their local
 * rotations on the first enable; later enables reapply the tilt from those stored rotations, so it
 * never stacks.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapPopupBookCollectionController : MonoBehaviour 
{
	private struct ManagedItem
	{
		public Transform transform;
		public Quaternion originalRotation;
		public ManagedItem(Transform transform)
		{
			this.transform = transform;
			this.originalRotation = transform.localRotation;
		}
	}

	private List<ManagedItem> items;
	public List<Transform> parents = new List<Transform>();
	public List<Transform> individualTargets = new List<Transform>();

	void OnEnable()
	{
		// Targets are collected only once, so children added after the first enable are not
		// tilted.
		if (items == null)
		{
			items = new List<ManagedItem>();
			AddChildrenOfParents();
			AddIndividuals();
		}
		PerformPopup();
	}

	private void AddChildrenOfParents()
	{
		foreach (var parent in parents)
		{
			foreach (Transform target in parent)
			{
				AddItem(target);
			}
		}
	}

	private void AddIndividuals()
	{
		foreach (var target in individualTargets)
		{
			AddItem(target);
		}
	}

	private void AddItem(Transform target)
	{
		var item = new ManagedItem(target);
		items.Add(item);
	}

	private void PerformPopup()
	{
		foreach (var item in items)
		{
			// Targets destroyed since collection are skipped.
			if (item.transform != null)
			{

				item.transform.localRotation = item.originalRotation * Quaternion.Euler(VerticalSwipeController.CAMERA_ANGLE, 0f, 0f);
			}
		}
	}
}
