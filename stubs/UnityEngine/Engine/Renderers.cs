// Stand-in for Unity's renderers (Renderer, SpriteRenderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer): they keep what is set; nothing is drawn.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[NonSerialized] bool m_Enabled = true;
		Material[] m_Materials = new Material[0];
		bool m_OwnMaterials;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get { return SortingLayer.IDToName(sortingLayerID); } set { sortingLayerID = SortingLayer.NameToID(value); } }
		/// <summary>
		/// Here the base bounds is a zero-size box at the transform's position, and MeshRenderer
		/// and SkinnedMeshRenderer use it too, while Unity gives the world box around what the
		/// renderer draws.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		// Like a renderer in a prefab file, a renderer holds a (blank) material unless told otherwise.
		public Material sharedMaterial
		{
			get { if (m_Materials.Length == 0) m_Materials = new[] { new Material(Shader.Find("Sprites/Default")) }; return m_Materials[0]; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}
		public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_OwnMaterials = false; } }
		// As in Unity, reading material gives this renderer its own copies.
		public Material material
		{
			get { OwnMaterials(); return sharedMaterial; }
			set { sharedMaterial = value; }
		}
		public Material[] materials { get { OwnMaterials(); return (Material[])m_Materials.Clone(); } set { sharedMaterials = value; m_OwnMaterials = true; } }
		void OwnMaterials()
		{
			if (m_Materials.Length == 0) m_Materials = new[] { new Material(Shader.Find("Sprites/Default")) };
			if (m_OwnMaterials) return;
			for (int i = 0; i < m_Materials.Length; i++)
				if ((object)m_Materials[i] != null) { Material m = new Material(m_Materials[i]); m.name = m_Materials[i].name + " (Instance)"; m_Materials[i] = m; }
			m_OwnMaterials = true;
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public override Bounds bounds
		{
			get
			{
				if ((object)sprite == null) return new Bounds(transform.position, Vector3.zero);
				Bounds local = sprite.bounds;
				Bounds b = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				b.Encapsulate(transform.TransformPoint(local.max));
				b.Encapsulate(transform.TransformPoint(new Vector3(local.min.x, local.max.y, 0f)));
				b.Encapsulate(transform.TransformPoint(new Vector3(local.max.x, local.min.y, 0f)));
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Bounds localBounds { get; set; }
	}

	public sealed class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[2];
		public int positionCount { get { return m_Positions.Length; } set { Array.Resize(ref m_Positions, Math.Max(0, value)); } }
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public bool useWorldSpace { get; set; } = true;
		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
	}
}
