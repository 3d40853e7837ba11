/*
 * Passes pointer drag events to a sibling IDragonDroppable component. Starting a drag asks it for
 * the object that will follow the pointer. Later moves and the release go to that object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using JALMELIO.Utility;

public class DragonDroppable : MonoBehaviour, IBeginDragHandler,IDragHandler, IEndDragHandler {
	public IDragonDroppable Droppable { get; private set; }
	public IDragonDroppable Dragging { get; private set; }

	void Awake() {
		// Finds the drag behavior on the same GameObject; without one, an error is logged.
		Droppable = GetComponent(typeof (IDragonDroppable)) as IDragonDroppable;
		if (Droppable == null) {
			Logging.LogError("DragonDroppable requires a component implementing IDragonDroppable.");
			return;
		}
	}

	public void OnBeginDrag(PointerEventData eventData) {
		// Dragging holds what Drag returns, and only that object gets later position updates and
		// the release.
		Dragging = Droppable.Drag(transform.position, eventData.position);
	}

	public void OnDrag(PointerEventData eventData) {
		if (Dragging != null) {
			Dragging.UpdatePosition(eventData.position);
		}
	}

	public void OnEndDrag(PointerEventData eventData) {
		if (Dragging != null) {
			Dragging.Release();
		}
	}
}
