// Stand-in for Unity's CanvasGroup: alpha and the interactable/raycast flags that Selectable honours; a change is sent to the UI below it.
namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] bool m_BlocksRaycasts = true;
		[SerializeField] bool m_IgnoreParentGroups;

		public float alpha
		{
			get { return m_Alpha; }
			set
			{
				float alpha = Mathf.Clamp01(value);
				if (m_Alpha == alpha) return;
				m_Alpha = alpha;
				NotifyChanged();
			}
		}

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value) return;
				m_Interactable = value;
				NotifyChanged();
			}
		}

		public bool blocksRaycasts
		{
			get { return m_BlocksRaycasts; }
			set
			{
				if (m_BlocksRaycasts == value) return;
				m_BlocksRaycasts = value;
				NotifyChanged();
			}
		}

		public bool ignoreParentGroups
		{
			get { return m_IgnoreParentGroups; }
			set
			{
				if (m_IgnoreParentGroups == value) return;
				m_IgnoreParentGroups = value;
				NotifyChanged();
			}
		}

		/// <summary>Active UI components on this object and below get OnCanvasGroupChanged, as in Unity.</summary>
		void NotifyChanged()
		{
			foreach (EventSystems.UIBehaviour behaviour in GetComponentsInChildren<EventSystems.UIBehaviour>())
			{
				behaviour.SendCanvasGroupChanged();
			}
		}
	}
}
