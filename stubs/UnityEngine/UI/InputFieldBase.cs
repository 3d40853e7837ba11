// Stand-in for what Unity's InputField and TextMesh Pro's TMP_InputField share: setting text (as typing does) fires onValueChanged and updates the label; the Player invokes onEndEdit when it ends typing.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public abstract class InputFieldBase<TChangeEvent, TSubmitEvent> : Selectable
		where TChangeEvent : UnityEvent<string>, new()
		where TSubmitEvent : UnityEvent<string>, new()
	{
		[SerializeField] protected Graphic m_Placeholder;
		[SerializeField] protected int m_CharacterLimit;
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] TChangeEvent m_OnValueChanged = new TChangeEvent();
		[SerializeField] TSubmitEvent m_OnEndEdit = new TSubmitEvent();

		public Graphic placeholder
		{
			get { return m_Placeholder; }
			set { m_Placeholder = value; UpdateLabel(); }
		}

		public TChangeEvent onValueChanged
		{
			get { return m_OnValueChanged ?? (m_OnValueChanged = new TChangeEvent()); }
			set { m_OnValueChanged = value; }
		}

		public TSubmitEvent onEndEdit
		{
			get { return m_OnEndEdit ?? (m_OnEndEdit = new TSubmitEvent()); }
			set { m_OnEndEdit = value; }
		}

		public string text
		{
			get { return m_Text; }
			set
			{
				string newText = value ?? string.Empty;
				if (m_CharacterLimit > 0 && newText.Length > m_CharacterLimit) newText = newText.Substring(0, m_CharacterLimit);
				if (m_Text == newText) return;
				m_Text = newText;
				UpdateLabel();
				onValueChanged.Invoke(m_Text);
			}
		}

		/// <summary>No on-screen keyboard: the Player types by setting text.</summary>
		public void ActivateInputField()
		{
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			UpdateLabel();
		}

		/// <summary>Shows the text in the field's own label component.</summary>
		protected abstract void SetLabelText(string value);

		/// <summary>The label shows the text; the placeholder shows only while the text is empty.</summary>
		protected void UpdateLabel()
		{
			SetLabelText(m_Text);
			if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
		}
	}
}
