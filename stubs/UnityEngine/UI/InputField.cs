// Stand-in for Unity's InputField: the shared input field behaviour with a UI Text label.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : InputFieldBase<InputField.OnChangeEvent, InputField.SubmitEvent>
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] protected Text m_TextComponent;

		// The editor's input field holds a placeholder text.
		internal override void FillBlankParts()
		{
			if (m_Placeholder == null) m_Placeholder = BlankAssets.AddPart<Text>(transform, "Placeholder");
		}

		protected override void SetLabelText(string value)
		{
			if (m_TextComponent != null) m_TextComponent.text = value;
		}
	}
}
