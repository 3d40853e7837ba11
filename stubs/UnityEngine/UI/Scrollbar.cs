// Stand-in for Unity's Scrollbar: a value kept within [0, 1]; a change fires onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class Scrollbar : Selectable
	{
		[Serializable]
		public class ScrollEvent : UnityEvent<float> { }

		[SerializeField] float m_Value;
		[SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

		public ScrollEvent onValueChanged
		{
			get { return m_OnValueChanged ?? (m_OnValueChanged = new ScrollEvent()); }
			set { m_OnValueChanged = value; }
		}

		public float value
		{
			get { return m_Value; }
			set
			{
				// Unity also snaps the value to numberOfSteps; this stub never rounds it.
				float newValue = Mathf.Clamp01(value);
				if (m_Value == newValue) return;
				m_Value = newValue;
				onValueChanged.Invoke(newValue);
			}
		}
	}
}
