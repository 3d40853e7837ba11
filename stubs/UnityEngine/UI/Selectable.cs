// Stand-in for Unity's Selectable, ColorBlock and SpriteState: the interactable state shared by buttons, toggles and sliders.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[System.Serializable]
	public struct ColorBlock
	{
	}

	[System.Serializable]
	public struct SpriteState
	{
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;

		/// <summary>With no target graphic set, the control uses a Graphic on its own object, as the editor sets it up.</summary>
		protected override void Awake()
		{
			base.Awake();
			if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
		}

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		public Graphic targetGraphic
		{
			get { return m_TargetGraphic; }
			set { m_TargetGraphic = value; }
		}

		public Image image
		{
			get { return m_TargetGraphic as Image; }
			set { m_TargetGraphic = value; }
		}

		/// <summary>False when this control or an enclosing enabled CanvasGroup is not interactable (up to a group that ignores its parents).</summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
				{
					if (!group.enabled) continue;
					if (!group.interactable) return false;
					if (group.ignoreParentGroups) return true;
				}
			}
			return true;
		}

		public virtual void Select()
		{
			if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}
}
