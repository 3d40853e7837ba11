/*
 * On the first drag event, the view decides whether the whole drag is handled here or forwarded.
 * Once forwarded, the begin, drag and end events all go to the drag handlers of the parent object.
 * The decision is stored in routeToParent until the drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scroll view nested in another: a drag across its own scroll direction is handed to the parent
/// scroll view, so the outer list still scrolls when the drag starts on the inner one.
/// </summary>
public class ScrollRectEx : ScrollRect
{
    public GameObject parentScrollRectGameObject;

    private bool routeToParent;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        Vector2 delta = eventData.delta;
        // Example: in a vertical-only view, a delta of (10, 2) is mostly horizontal, so the drag
        // goes to the parent.
        routeToParent = (!horizontal && Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
            || (!vertical && Mathf.Abs(delta.y) > Mathf.Abs(delta.x));
        if (routeToParent)
        {
            ForParents<IBeginDragHandler>(handler => handler.OnBeginDrag(eventData));
        }
        else
        {
            base.OnBeginDrag(eventData);
        }
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (routeToParent)
        {
            ForParents<IDragHandler>(handler => handler.OnDrag(eventData));
        }
        else
        {
            base.OnDrag(eventData);
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (routeToParent)
        {
            ForParents<IEndDragHandler>(handler => handler.OnEndDrag(eventData));
        }
        else
        {
            base.OnEndDrag(eventData);
        }
        // The flag is cleared so the next drag decides anew.
        routeToParent = false;
    }

    private void ForParents<T>(System.Action<T> action) where T : class
    {
        // The parent object is the assigned one if set, otherwise the transform's parent.
        GameObject parent = parentScrollRectGameObject != null ? parentScrollRectGameObject : (transform.parent != null ? transform.parent.gameObject : null);
        if (parent == null)
        {
            return;
        }
        // Every component of that object that implements the handler gets the event, not only a
        // ScrollRect.
        foreach (Component component in parent.GetComponents<Component>())
        {
            T handler = component as T;
            if (handler != null)
            {
                action(handler);
            }
        }
    }
}
