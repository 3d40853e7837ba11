using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The art of one structure standing on a city land: knows its renderers, colliders and particle
/// systems (as set in the prefab, else found among its children), sorts its sprites by depth, tints them for the vignette, and swaps in the highlight material while the
/// land is selected. The pivot marks the structure's foot; the context bubble attaches to
/// contextBubbleAttachPoint when one is set.
/// </summary>
public class CityStructureController : MonoBehaviour
{
	[Header("Anchors")]
	public Transform pivot;
	public Transform contextBubbleAttachPoint;

	[Header("Construction")]
	[SerializeField]
	private MeshRenderer constructionMesh;

	[Header("Parts (found among the children when left empty)")]
	[SerializeField]
	private MeshRenderer[] meshRenderers;
	[SerializeField]
	private SpriteRenderer[] spriteRenderers;
	[SerializeField]
	private Collider2D[] colliders;
	[SerializeField]
	private ParticleSystem[] particleSystems;

	protected MeshRenderer[] MeshRenderers
	{
		get { return Found(ref meshRenderers); }
	}

	protected SpriteRenderer[] SpriteRenderers
	{
		get { return Found(ref spriteRenderers); }
	}

	protected Collider2D[] Colliders
	{
		get { return Found(ref colliders); }
	}

	protected ParticleSystem[] ParticleSystems
	{
		get { return Found(ref particleSystems); }
	}

	/// <summary>
	/// The parts set in the prefab, else (once) those among the children.
	/// </summary>
	private T[] Found<T>(ref T[] parts) where T : Component
	{
		if (parts == null || parts.Length == 0)
		{
			parts = GetComponentsInChildren<T>(true);
		}
		return parts;
	}

	private Material highlightMaterial;
	private readonly Dictionary<SpriteRenderer, Material> originalMaterials = new Dictionary<SpriteRenderer, Material>();
	private bool selected;

	/// <summary>
	/// The mesh the construction particles are shaped on: the one set in the prefab, otherwise the
	/// first mesh of the structure.
	/// </summary>
	public MeshRenderer ConstructionMesh
	{
		get
		{
			if (constructionMesh == null && MeshRenderers.Length > 0)
			{
				return MeshRenderers[0];
			}
			return constructionMesh;
		}
	}

	/// <summary>
	/// Collects the structure's renderers and colliders and orders its sprites from the pivot's
	/// depth, which it returns so attachments can sort above it.
	/// </summary>
	public virtual int Setup()
	{
		if (pivot == null)
		{
			pivot = transform;
		}
		int baseSortingOrder = KrakenUtility.CityOverlayTransformToSortingOrder(pivot);
		foreach (var spriteRenderer in SpriteRenderers)
		{
			spriteRenderer.sortingOrder += baseSortingOrder;
		}
		originalMaterials.Clear();
		return baseSortingOrder;
	}

	/// <summary>
	/// Tints every sprite of the structure.
	/// </summary>
	public virtual void SetColor(Color color)
	{
		foreach (var spriteRenderer in SpriteRenderers)
		{
			if (spriteRenderer != null)
			{
				spriteRenderer.color = color;
			}
		}
	}

	/// <summary>
	/// The material shown on the sprites while selected.
	/// </summary>
	public void FixHighlightMaterials(Material highlight)
	{
		highlightMaterial = highlight;
		if (selected)
		{
			ApplySelection();
		}
	}

	public virtual void OnSelected(bool isSelected)
	{
		if (selected == isSelected)
		{
			return;
		}
		selected = isSelected;
		ApplySelection();
	}

	private void ApplySelection()
	{
		if (highlightMaterial == null)
		{
			return;
		}
		foreach (var spriteRenderer in SpriteRenderers)
		{
			if (spriteRenderer == null)
			{
				continue;
			}
			if (selected)
			{
				if (!originalMaterials.ContainsKey(spriteRenderer))
				{
					originalMaterials[spriteRenderer] = spriteRenderer.sharedMaterial;
				}
				spriteRenderer.sharedMaterial = highlightMaterial;
			}
			else
			{
				Material original;
				if (originalMaterials.TryGetValue(spriteRenderer, out original))
				{
					spriteRenderer.sharedMaterial = original;
				}
			}
		}
		if (!selected)
		{
			originalMaterials.Clear();
		}
	}
}
