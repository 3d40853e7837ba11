/*
 * Forwards Unity drop and hover events on this object to a component found on the assigned
 * acceptor object. That component decides, by drop type, whether to accept a drop, show a hint or
 * receive the dropped payload.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using JALMELIO.Utility;

public class DragonDropAcceptor : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
	private IDragonDropAcceptor _acceptor;

	public GameObject acceptor;
	
	void Awake()
	{
		// The lookup runs once here. If the acceptor object has no such component, every handler
		// below does nothing.
		_acceptor = acceptor.GetComponent(typeof(IDragonDropAcceptor)) as IDragonDropAcceptor;
		if (_acceptor == null)
		{
			Logging.LogError("DragonDropAcceptor requires a component implementing IDragonDropAcceptor.");
		}
	}
	
	public void OnDrop(PointerEventData eventData)
	{
		DragonDroppable droppable = eventData.pointerDrag.GetComponent<DragonDroppable>();
		if (_acceptor != null && _acceptor.AcceptsType(droppable.Dragging.DropType()))
		{
			_acceptor.OnDrop(droppable.Dragging.Drop());
			_acceptor.EndHint();
		}
	}
	
	public void OnPointerEnter(PointerEventData eventData)
	{
		if (eventData.dragging)
		{
			if (_acceptor != null)
			{
				DragonDroppable droppable = eventData.pointerDrag.GetComponent<DragonDroppable>();
				if(_acceptor.AcceptsType(droppable.Dragging.DropType()))
				{
					_acceptor.HintDrop();
				}
			}
		}
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
		if (_acceptor != null)
		{
			_acceptor.EndHint();
		}
	}
}
