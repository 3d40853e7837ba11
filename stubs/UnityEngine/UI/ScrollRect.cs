// Stand-in for Unity's ScrollRect: keeps the scroll position as normalized values; a change fires onValueChanged. No layout runs.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		// Top-left start, as a freshly laid-out Unity scroll view shows its content.
		Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
		Vector2 m_Velocity;

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public bool horizontal
		{
			get { return m_Horizontal; }
			set { m_Horizontal = value; }
		}

		public bool vertical
		{
			get { return m_Vertical; }
			set { m_Vertical = value; }
		}

		public ScrollRectEvent onValueChanged
		{
			get { return m_OnValueChanged ?? (m_OnValueChanged = new ScrollRectEvent()); }
			set { m_OnValueChanged = value; }
		}

		public Vector2 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}

		public Vector2 normalizedPosition
		{
			get { return m_NormalizedPosition; }
			set { SetNormalizedPosition(value); }
		}

		public float horizontalNormalizedPosition
		{
			get { return m_NormalizedPosition.x; }
			set { SetNormalizedPosition(new Vector2(value, m_NormalizedPosition.y)); }
		}

		public float verticalNormalizedPosition
		{
			get { return m_NormalizedPosition.y; }
			set { SetNormalizedPosition(new Vector2(m_NormalizedPosition.x, value)); }
		}

		void SetNormalizedPosition(Vector2 position)
		{
			// This fires onValueChanged at once, inside the setter, whereas Unity reports the
			// change from LateUpdate after the content has moved.
			if (m_NormalizedPosition == position) return;
			m_NormalizedPosition = position;
			onValueChanged.Invoke(m_NormalizedPosition);
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			m_Velocity = Vector2.zero;
		}

		/// <summary>Moves the position by the drag delta measured against the content size (dragging content left scrolls right).</summary>
		public virtual void OnDrag(PointerEventData eventData)
		{
			// The delta is divided by the whole content size, whereas Unity normalizes against
			// content size minus viewport size, so the same drag scrolls less here.
			Vector2 size = m_Content != null ? m_Content.rect.size : Vector2.zero;
			Vector2 position = m_NormalizedPosition;
			if (m_Horizontal && size.x > 0f) position.x = Mathf.Clamp01(position.x - eventData.delta.x / size.x);
			if (m_Vertical && size.y > 0f) position.y = Mathf.Clamp01(position.y - eventData.delta.y / size.y);
			SetNormalizedPosition(position);
		}

		/// <summary>
		/// Empty here, so no inertia follows a drag, unlike Unity's ScrollRect.
		/// </summary>
		public virtual void OnEndDrag(PointerEventData eventData)
		{
		}
	}
}
