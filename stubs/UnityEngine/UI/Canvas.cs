// Stand-in for Unity's Canvas: keeps its camera and sorting; nothing is drawn.
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		[SerializeField] Camera m_Camera;
		[SerializeField] int m_SortingOrder;
		[SerializeField] string m_SortingLayerName = "Default";

		public Camera worldCamera
		{
			get { return m_Camera; }
			set { m_Camera = value; }
		}

		public int sortingOrder
		{
			get { return m_SortingOrder; }
			set { m_SortingOrder = value; }
		}

		public string sortingLayerName
		{
			get { return m_SortingLayerName; }
			set { m_SortingLayerName = value; }
		}

		/// <summary>The screen area the canvas covers: its camera's pixel rect, or the whole screen.</summary>
		public Rect pixelRect
		{
			get { return m_Camera != null ? m_Camera.pixelRect : new Rect(0f, 0f, Screen.width, Screen.height); }
		}
	}
}
