/*
 * Re-raises the start and end of a drag on this object as two UnityEvents set in the inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SliderDragEventController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
  [Serializable]
  public class OnDragStateChanged : UnityEvent { }

  public OnDragStateChanged beginDragEvent;
  public OnDragStateChanged endDragEvent;

  void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
  {
    if (beginDragEvent != null)
    {
      beginDragEvent.Invoke();
    }
  }

  /// <summary>
  /// Left empty, but Unity's event system picks the drag target by looking for an IDragHandler, so
  /// the begin and end callbacks depend on this method being present.
  /// </summary>
  void IDragHandler.OnDrag(PointerEventData eventData)
  {
  }

  void IEndDragHandler.OnEndDrag(PointerEventData eventData)
  {
    if (endDragEvent != null)
    {
      endDragEvent.Invoke();
    }
  }
}
