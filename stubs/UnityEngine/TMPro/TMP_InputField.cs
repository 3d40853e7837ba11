// Stand-in for TextMesh Pro's TMP_InputField: the shared input field behaviour with a TMP_Text label.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : InputFieldBase<TMP_InputField.OnChangeEvent, TMP_InputField.SubmitEvent>
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] protected TMP_Text m_TextComponent;

		protected override void SetLabelText(string value)
		{
			if (m_TextComponent != null) m_TextComponent.text = value;
		}
	}
}
