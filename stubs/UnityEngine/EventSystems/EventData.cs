// Stand-in for Unity's event data (BaseEventData, PointerEventData): plain values handed to the event handlers.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		/// <summary>The object being dragged (the one that got OnBeginDrag).</summary>
		public GameObject pointerDrag { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public bool dragging { get; set; }
	}
}
